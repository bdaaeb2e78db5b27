// Stand-in for the sign-in services and the Solbenor services, for running and testing on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;

namespace SolbenorServer
{
    /// <summary>
    /// The Solbenor services that LorbeNix calls: sign-in by password, linked account or
    /// impersonation, profiles, provisioning lookups, session bindings, documents constraints,
    /// migrations and their uploads.
    /// </summary>
    public partial class Server
    {
        private readonly Dictionary<string, JObject> migrations = new Dictionary<string, JObject>();

        private Reply SignIn(JObject body)
        {
            var user = data.UserByEmail((string)body["username"]);
            if (user == null || user.Password != (string)body["password"])
            {
                return Json(401, new { ErrorMsg = "The email address or password is not correct." });
            }

            var account = user.Accounts.FirstOrDefault(a => a.Home) ?? user.Accounts.First();
            return Json(201, new { NewSession(user, account).LongToken });
        }

        private Reply SwitchAccount(HttpListenerRequest request, string linkedAccountId)
        {
            var session = SessionOf(request);
            if (session == null)
            {
                return Json(401, new { ErrorMsg = "The session is not live" });
            }

            var account = session.User.Accounts.FirstOrDefault(a => a.LinkedAccountId == linkedAccountId);
            if (account == null)
            {
                return Json(403, new { ErrorMsg = $"Account {linkedAccountId} is not linked to this user" });
            }

            return Json(201, new { NewSession(session.User, account).LongToken, SelectedAccountId = linkedAccountId });
        }

        /// <summary>
        /// Signs in as a user in one of their companies, without a password (internal hosts only).
        /// </summary>
        private Reply Impersonate(JObject body)
        {
            var userId = (string)body["userId"];
            var companyId = (string)body["companyId"];
            var contactId = (string)body["id"];
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(companyId) || string.IsNullOrEmpty(contactId))
            {
                return Json(400, new { Message = "The request is invalid.", MessageDetail = "userId, companyId and id are required" });
            }

            var user = data.UserById(userId);
            if (user == null)
            {
                return Json(401, new { Message = "Authorization has been denied for this request.", MessageDetail = $"User {userId} is not known" });
            }

            var account = user.Accounts.FirstOrDefault(a => a.ContactId == contactId && data.FirmOf(a)?.CompanyId == companyId);
            if (account == null)
            {
                return Json(403, new { Message = "Forbidden.", MessageDetail = $"User {userId} has no contact {contactId} in company {companyId}" });
            }

            return Json(201, new { NewSession(user, account).LongToken });
        }

        private Reply LinkedAccounts(HttpListenerRequest request)
        {
            var session = SessionOf(request);
            if (session == null)
            {
                return Json(401, new { Message = "The session is not live" });
            }

            return Json(200, session.User.Accounts.Select(a => new
            {
                linkedAccountId = a.LinkedAccountId,
                displayedNickname = a.Nickname,
                companyId = data.FirmOf(a)?.CompanyId,
                companyName = data.FirmOf(a)?.CompanyName,
                contactId = a.ContactId,
                accountName = a.AccountName,
                home = a.Home,
                active = !a.Inactive,
            }));
        }

        private Reply CompanyOfFirm(string firmId)
        {
            var firm = data.FirmById(firmId);
            return firm == null ? Json(404, new { Message = $"Firm {firmId} is not known" }) : Json(200, new { companyId = firm.CompanyId });
        }

        private Reply FirmAdmin(string companyId)
        {
            var firm = data.Firms.FirstOrDefault(f => f.CompanyId == companyId);
            var admin = firm == null ? null : data.UserByEmail(firm.AdminEmail);
            var account = admin?.Accounts.FirstOrDefault(a => a.FirmId == firm.FirmId);
            if (account == null)
            {
                return Json(404, new { Message = $"Company {companyId} has no admin" });
            }

            return Json(200, new { id = account.ContactId, userId = admin.UserId, companyId, firm.ConversionId, firm.FirmId, companyName = firm.CompanyName, fullName = admin.Name });
        }

        /// <summary>
        /// The routing table names this server for every service the code looks up.
        /// </summary>
        private Reply SessionBindings(HttpListenerRequest request)
        {
            var session = SessionOf(request);
            if (session == null)
            {
                return Json(401, new { Message = "The session is not live" });
            }

            var self = BaseUrl.TrimEnd('/');
            return Json(200, new
            {
                type = "SessionBindings",
                ApplicationConfiguration = new { CompanyId = session.Firm?.CompanyId, session.Account.ContactId },
                RoutingTable = new Dictionary<string, string> { ["MigrationOrchestratorServices"] = self, ["DocumentServices"] = self },
            });
        }

        private Reply Constraints(HttpListenerRequest request)
        {
            var session = SessionOf(request);
            if (session == null)
            {
                return Json(401, new { Message = "The session is not live" });
            }

            return Json(200, new { Data = session.Firm?.Constraints });
        }

        /// <summary>
        /// Stores the posted migration, as sent, with its new id, status and upload link.
        /// </summary>
        private Reply CreateMigration(HttpListenerRequest request, JObject body)
        {
            var session = SessionOf(request);
            if (session == null)
            {
                return Json(401, new { Message = "The session is not live" });
            }

            if ((string)body["companyId"] != session.Firm?.CompanyId)
            {
                return Json(403, new { Message = "The migration's company is not the session's company" });
            }

            if (!(body.SelectToken("payload.clientsInfo") is JArray clients) || clients.Count == 0)
            {
                return Json(400, new { Message = "payload.clientsInfo must name at least one client" });
            }

            var id = Guid.NewGuid().ToString();
            body["migrationId"] = id;
            body["migrationStatus"] = "Created";
            body["migrationStatusMessage"] = string.Empty;
            body["migrationStartDate"] = DateTime.UtcNow;
            body["fileUploadRefLink"] = $"/v1/migrations/{id}/files";
            lock (sync)
            {
                migrations[id] = body;
            }

            return Json(201, body);
        }

        /// <summary>
        /// Applies a JSON patch of "replace" and "add" operations to a migration of the session's
        /// company; the migration is changed only when every operation applies.
        /// </summary>
        private Reply PatchMigration(HttpListenerRequest request, string migrationId, string body)
        {
            var session = SessionOf(request);
            if (session == null)
            {
                return Json(401, new { Message = "The session is not live" });
            }

            var migration = Migration(migrationId, session);
            if (migration == null)
            {
                return Json(404, new { Message = $"Migration {migrationId} is not known" });
            }

            var patched = (JObject)migration.DeepClone();
            try
            {
                foreach (JObject operation in JArray.Parse(body))
                {
                    // Path segments are used as written, so the ~0 and ~1 escapes that a JSON
                    // Pointer in a JSON patch uses for "~" and "/" are not decoded here.
                    var names = ((string)operation["path"] ?? string.Empty).Trim('/').Split('/');
                    var target = names.Take(names.Length - 1).Aggregate((JToken)patched, (node, name) => node?[name]) as JObject;
                    var op = (string)operation["op"];
                    if (target == null || names[0].Length == 0 || (op != "add" && (op != "replace" || target[names.Last()] == null)))
                    {
                        return Json(400, new { Message = $"Cannot {op} {operation["path"]}" });
                    }

                    target[names.Last()] = operation["value"];
                }
            }
            catch (Exception ex) when (ex is Newtonsoft.Json.JsonException || ex is InvalidCastException || ex is InvalidOperationException)
            {
                return Json(400, new { Message = "The body is not a JSON patch" });
            }

            lock (sync)
            {
                migrations[migrationId] = patched;
            }

            return Json(200, patched);
        }

        /// <summary>
        /// Keeps an uploaded zip as &lt;UploadFolder&gt;/&lt;migration id&gt;/&lt;filename&gt;.zip and
        /// unpacks it beside, into a folder of the same name.
        /// </summary>
        private Reply Upload(HttpListenerRequest request, string migrationId)
        {
            var session = SessionOf(request);
            if (session == null)
            {
                return Json(401, new { Message = "The session is not live" });
            }

            if (Migration(migrationId, session) == null)
            {
                return Json(404, new { Message = $"Migration {migrationId} is not known" });
            }

            var content = new StreamContent(request.InputStream);
            content.Headers.ContentType = MediaTypeHeaderValue.Parse(request.ContentType ?? "application/octet-stream");
            if (!content.IsMimeMultipartContent("form-data"))
            {
                return Json(400, new { Message = "A multipart form is required" });
            }

            byte[] zip = null;
            string name = null;
            foreach (var part in content.ReadAsMultipartAsync().Result.Contents)
            {
                var partName = part.Headers.ContentDisposition?.Name?.Trim('"');
                if (partName == "file")
                {
                    zip = part.ReadAsByteArrayAsync().Result;
                }
                else if (partName == "filename")
                {
                    name = part.ReadAsStringAsync().Result;
                }
            }

            if (zip == null || string.IsNullOrWhiteSpace(name) || name != Path.GetFileName(name) || name.StartsWith("."))
            {
                return Json(400, new { Message = "The form needs a file and a plain filename" });
            }

            var folder = Path.Combine(UploadFolder, migrationId);
            var zipPath = Path.Combine(folder, name + ".zip");
            var unpacked = Path.Combine(folder, name);
            lock (sync)
            {
                Directory.CreateDirectory(folder);
                File.WriteAllBytes(zipPath, zip);
                if (Directory.Exists(unpacked))
                {
                    Directory.Delete(unpacked, true);
                }

                try
                {
                    ZipFile.ExtractToDirectory(zipPath, unpacked);
                }
                catch (InvalidDataException)
                {
                    File.Delete(zipPath);
                    return Json(400, new { Message = "The file is not a zip archive" });
                }
            }

            return Json(201, new { fileName = name, size = zip.Length });
        }

        /// <summary>
        /// A copy of a stored migration as last patched, or null, so what arrived can be read back.
        /// </summary>
        public JObject StoredMigration(string migrationId)
        {
            lock (sync)
            {
                return migrations.TryGetValue(migrationId, out var migration) ? (JObject)migration.DeepClone() : null;
            }
        }

        private JObject Migration(string migrationId, Session session)
        {
            lock (sync)
            {
                return migrations.TryGetValue(migrationId, out var migration) && (string)migration["companyId"] == session.Firm?.CompanyId ? migration : null;
            }
        }
    }
}
