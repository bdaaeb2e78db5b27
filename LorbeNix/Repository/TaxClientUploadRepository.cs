/*
 * Calls the document and migration services through one HttpClient from CreateAuthHttp, so every
 * request carries the long token and is retried once after a token refresh. It reads document
 * constraints, creates a migration for a set of clients with batch and machine metadata, and
 * patches a migration's status. Each of these calls makes up to three attempts.
 * TaxSessionBindingsRepository fetches session bindings once and serves later calls from its
 * cache.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LorbeNix.DomainModel;
using LorbeNix.Dto;
using LorbeNix.Dto.Authorization;
using LorbeNix.Extension;
using LorbeNix.Factory;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace LorbeNix.Repository
{
    public class TaxClientUploadRepository : ITaxClientUploadRepository
    {
        /// <summary>
        /// Sent as the migration source, and also passed to InitMetaData as the vendor code for the
        /// competitor lookup.
        /// </summary>
        private const string MigrationSource = "FILECABINET";

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly HttpClient httpClient;

        /// <summary>
        /// Maps three-letter vendor codes to display names for the metadata. A code that is not a
        /// key leaves the competitor fields unset.
        /// </summary>
        private readonly Dictionary<string, string> competitorCodeValues = new Dictionary<string, string>
        {
            {"DRK", "DRAKE"},
            {"GOS", "GoSystem"},
            {"LAC", "Lacerte"},
            {"PFW", "CCH ProSystem Fx"},
            {"SAB", "ATX"},
            {"TRB", "ProSeries"},
            {"TXW", "TaxWise"}
        };

        public TaxClientUploadRepository(ICustomHttpClientFactory httpClientFactory)
        {
            // One client serves the repository's whole lifetime, with a 15-minute timeout per
            // request.
            this.httpClient = httpClientFactory.CreateAuthHttp(TimeSpan.FromMinutes(15));
        }

        public async Task<DocumentsConstraintsV1Dto> GetConstraintsAsync(string servicesDomain)
        {
            var initialEndpoint = new Uri(servicesDomain + "/v1/documents/constraints");
            HttpResponseMessage response = null;
            var retryCount = 0;
            // Tries up to three times with no pause between attempts, logging each failure. On
            // success, only the Data part of the response envelope is returned.
            while (retryCount < 3)
            {
                response = await httpClient.GetAsync(initialEndpoint);
                if (response.IsSuccessStatusCode)
                {
                    return (await response.Content.ReadAsAsync<MelvaBex.Net.Http.DataEnvelope.Response<DocumentsConstraintsV1Dto>>()).Data;
                }

                Log.Error($"{nameof(GetConstraintsAsync)} endpoint call failed with response status code {(int)response.StatusCode}:{response.StatusCode}, endpoint: {initialEndpoint}");
                retryCount++;
            }

            // The loop always runs at least once, so here response holds the third failure, whose
            // status is logged again before the exception.
            var code = response?.StatusCode ?? default(HttpStatusCode);
            Log.Error($"{nameof(GetConstraintsAsync)} endpoint call failed with response status code {(int)code}:{code}, endpoint: {initialEndpoint}");
            throw new InvalidOperationException($"Failure in server call for {nameof(GetConstraintsAsync)}");
        }

        public async Task<ClientUploadProperty> CreateFcMigrationAsync(AuthResponse auth, string migrationServicesDomain, IEnumerable<ClientInfo> clients, MigrationOptions migrationOptions)
        {
            // A null or empty domain throws at once, without any request.
            if (!string.IsNullOrEmpty(migrationServicesDomain))
            {
                var initialEndpoint = new Uri($"{migrationServicesDomain}/v2/migrations/");
                var uriWithParams = new UriBuilder(initialEndpoint);

                // The company and contact come from the sign-in response. The payload copies the
                // clients into a list, so the enumerable is walked once here.
                var migrationData = new MigrationUpload
                {
                    CompanyId = auth.CompanyId,
                    Payload = new Payload { ClientsInfo = clients.ToList() },
                    Description = "File cabinet Migration Service Test",
                    MigrationSource = MigrationSource,
                    NotificationRecipients = new List<string>{ "FC test" },
                    InitiatorContactId = auth.ContactId,
                    Metadata = new ProcessorMetaData()
                };

                // Must run after Metadata is created above, since InitMetaData writes into that
                // object rather than replacing it.
                InitMetaData(migrationData, auth, MigrationSource, migrationOptions);

                LogMigrationMetadata(migrationData);

                var retryCount = 0;
                while (retryCount < 3)
                {
                    // Any exception in an attempt is rethrown as InvalidOperationException
                    // carrying only the original message, which also ends the retries. This
                    // includes network failures and the auth-error exception thrown below.
                    try
                    {
                        // The body is serialized again on each attempt, and the content is
                        // disposed at the end of each pass.
                        using (var content = new StringContent(JsonConvert.SerializeObject(migrationData), Encoding.UTF8, "application/json"))
                        {
                            var response = await httpClient.PostAsync(uriWithParams.Uri, content);
                            if (response.IsSuccessStatusCode)
                            {
                                var migration = await response.Content.ReadAsAsync<ClientUploadProperty>();
                                Log.Info("File storage created MigrationId: " + migration.MigrationId);
                                return migration;
                            }

                            // A failed status combined with an auth error on the sign-in response
                            // stops retrying at once. Otherwise the body is logged and the call
                            // waits 2 seconds before the next of three attempts.
                            var message = await response.Content.ReadAsStringAsync();
                            var authError = auth.ErrorMsg;
                            if (!string.IsNullOrEmpty(authError))
                            {
                                message += ". Authentication error: " + authError;
                                throw new InvalidOperationException(message);
                            }

                            Log.Info("Could not create Migration: " + message);
                            retryCount++;
                            await Task.Delay(2000);
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new InvalidOperationException("Migration failed.  Error Message: " + ex.Message);
                    }
                }
                // Reached only after three non-success responses with no auth error.
                throw new InvalidOperationException($"Failure in server call for {nameof(CreateFcMigrationAsync)}");
            }
            throw new InvalidOperationException("Failed to gather the MigrationOrchestratorServices domain from session-bindings");
        }

        /// <summary>
        /// Sets a migration's status with a JSON Patch request holding one replace operation on
        /// /migrationStatus. For example, status "Completed" gives [{"op": "replace", "path":
        /// "/migrationStatus", "value": "Completed"}]. Retries follow CreateFcMigrationAsync: three
        /// attempts 2 seconds apart, with any exception rewrapped.
        /// </summary>
        public async Task UpdateMigrationStatusAsync(string migrationId, string migrationServicesDomain, string migrationStatus)
        {
            if (!string.IsNullOrEmpty(migrationServicesDomain))
            {
                var initialEndpoint = new Uri($"{migrationServicesDomain}/v1/migrations/" + migrationId + "/");
                var uriWithParams = new UriBuilder(initialEndpoint);

                var retryCount = 0;
                while (retryCount < 3)
                {
                    try
                    {
                        using (var content = new StringContent(migrationId, Encoding.UTF8, "application/json"))
                        {
                            using (var request = new HttpRequestMessage(new HttpMethod("PATCH"), uriWithParams.Uri))
                            {
                                request.Content = new StringContent("[{\"op\": \"replace\", \"path\": \"/migrationStatus\", \"value\": \"" + migrationStatus + "\"}]", Encoding.UTF8, "application/json-patch+json");
                                var response = await httpClient.SendAsync(request);
                                if (response.IsSuccessStatusCode) return;

                                var message = await response.Content.ReadAsStringAsync();
                                Log.Info("Could not update Migration: " + message);
                                retryCount++;
                                await Task.Delay(2000);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new InvalidOperationException("Migration updating failed. Error Message: " + ex.Message);
                    }
                }
                throw new InvalidOperationException($"Failure in server call for {nameof(UpdateMigrationStatusAsync)}");
            }
            throw new InvalidOperationException("Failed to gather the MigrationOrchestratorServices domain from session-bindings");
        }
        /// <summary>
        /// Fills the metadata from the sign-in response, the batch options and the machine: the
        /// entry assembly version and the OS product name read from the registry.
        /// </summary>
        private void InitMetaData(MigrationUpload migrationData, AuthResponse auth, string vendorCode, MigrationOptions migrationOptions)
        {
            var appVersion = Assembly.GetEntryAssembly().GetName().Version;

            // Needs the Windows NT CurrentVersion registry key with a ProductName value; if either
            // is missing, this line throws. It runs before the retry loop's try block, so such an
            // exception is not rewrapped.
            var productName = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion").GetValue("ProductName").ToString();
            var arch = Environment.Is64BitOperatingSystem ? "(64-bit)" : "(32-bit)";
            var osVersion = Environment.OSVersion.Version;

            migrationData.Metadata.MelvabexUserId = auth.UserId;
            migrationData.Metadata.FirmId = auth.FirmId;
            migrationData.Metadata.ConversionId = auth.ConversionId;

            migrationData.Metadata.DesktopAppVersion = appVersion.ToString();
            // With product name P on a 64-bit OS at version 10.0.19045.0, this gives "Microsoft P
            // (64-bit);10.0.19045.0".
            migrationData.Metadata.OSInfo = $"Microsoft {productName} {arch};{osVersion}";
            migrationData.Metadata.SendEmail = migrationOptions.SendEmail;
            migrationData.Metadata.BatchId = migrationOptions.BatchId;
            migrationData.Metadata.BatchSign = migrationOptions.BatchSign;

            var competitorDescription = string.Empty;
            // The dictionary uses the default ordinal comparer, so the lookup is case-sensitive:
            // "drk" would not match.
            if (vendorCode != null && competitorCodeValues.TryGetValue(vendorCode, out competitorDescription))
            {
                migrationData.Metadata.CompetitorCode = vendorCode;
                migrationData.Metadata.CompetitorDescription = competitorDescription;
            }
        }

        /// <summary>
        /// Logs only the email flag and the batch id, not the clients or the machine details.
        /// </summary>
        private void LogMigrationMetadata(MigrationUpload migrationData)
        {
            Log.Info($"SendEmail: {migrationData.Metadata.SendEmail}");
            Log.Info("Batch GUID: " + migrationData.Metadata.BatchId);
        }
    }

    public class TaxSessionBindingsRepository : ITaxSessionBindingsRepository
    {
        /// <summary>
        /// Holds the first successful result. After that, every call returns it without a request,
        /// whatever client or endpoint is passed.
        /// </summary>
        private SessionBindings cachedSessionBindings;

        public async Task<SessionBindings> GetSessionBindingsData(HttpClient httpClient, string endpoint, string location)
        {
            if (cachedSessionBindings != null)
            {
                return cachedSessionBindings;
            }

            var response = await httpClient.GetAsync(new Uri(endpoint));
            // A failed status leaves the cache null, so null is returned and the next call tries
            // again.
            if (response.IsSuccessStatusCode)
            {
                cachedSessionBindings = await response.Content.ReadAsAsync<SessionBindings>();
            }

            return cachedSessionBindings;
        }
    }
}
