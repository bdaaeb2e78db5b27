namespace LorbeNix.Repository
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Net.Http;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using log4net;
    using LorbeNix.Factory;

    /// <summary>
    /// The Client Storage Repository.
    /// </summary>
    /// <seealso cref="LorbeNix.Repository.IClientStorageRepository" />
    public class ClientStorageRepository : IClientStorageRepository
    {
        private static readonly ILog Log = LogManager.GetLogger(
            MethodBase.GetCurrentMethod().DeclaringType);

        private readonly HttpClient httpClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientStorageRepository"/> class.
        /// </summary>
        /// <param name="httpClientFactory">The custom http client factory.</param>
        public ClientStorageRepository(ICustomHttpClientFactory httpClientFactory)
        {
            // Uploads share a client with a ten minute timeout, and the 5 is handed to the
            // factory's semaphore.
            this.httpClient = httpClientFactory.CreateSemaphoreHttp(TimeSpan.FromMinutes(10), 5);
        }

        /// <summary>
        /// A directory is uploaded to hte Solbenor Cloud service. This is part of the migration process. You can not
        /// upload individual files.
        /// </summary>
        /// <param name="onlyfiles">If true, only the files in the directory, ignore all the sub-folder. Format stays the same.</param>
        /// <param name="pathToExportDirectory">The path to export location, this is just the Fc client folder.</param>
        /// <param name="migrationServicesDomain">The migration services domain.</param>
        /// <param name="fileUploadRefLink">The file upload reference link.</param>
        /// <param name="token">Token used for canceling.</param>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Reviewed. Suppression is OK here.")]
        public async Task<long> UploadFcDirectoryAsync(
            bool onlyfiles,
            string pathToExportDirectory,
            string migrationServicesDomain,
            string fileUploadRefLink,
            CancellationToken token = default)
        {
            // Plain concatenation, so the domain must not end with "/" when the link begins with
            // one.
            var uploadUrl = new Uri(migrationServicesDomain + fileUploadRefLink);
            var uriWithParams = new UriBuilder(uploadUrl);

            var fileInfo = new FileInfo(pathToExportDirectory);
            // DirectoryName is the parent of the given path, so the files zipped come from that
            // parent, not from the path itself.
            var directoryInformation = new DirectoryInfo(fileInfo.DirectoryName);

            // Get paths to all files
            var files = Directory.GetFiles(fileInfo.DirectoryName);

            // Get totalsize
            long totalsize = directoryInformation.EnumerateFiles().Sum(file => file.Length);

            // Create final compress file name
            var parentFolderName = directoryInformation.Parent.Name;

            // Get filename
            var generatedFileName = string.Empty;
            if (onlyfiles)
            {
                // With onlyfiles the archive is named after the folder alone; otherwise the
                // parent's name is prefixed, as in "Parent_Client".
                generatedFileName = directoryInformation.Name;
            }
            else
            {
                generatedFileName = parentFolderName + "_" + directoryInformation.Name;
            }

            // Braces are removed from the name, so "{abc}" becomes "abc".
            generatedFileName = generatedFileName.Replace("{", string.Empty).Replace("}", string.Empty);

            // With no files, nothing is sent and 0 is returned; 0 also marks a cancelled or failed
            // upload.
            if (files.Length != 0)
            {
                var retryCount = 0;
                // Up to five attempts; the zip is rebuilt from disk on each one.
                while (retryCount < 5)
                {
                    retryCount++;
                    try
                    {
                        using (var multipartContent = new MultipartFormDataContent())
                        {
                            using (var memory = new MemoryStream())
                            {
                                // leaveOpen keeps the memory stream usable, and disposing the
                                // archive before ToArray writes the central directory.
                                using (var zip = new ZipArchive(memory, ZipArchiveMode.Create, true))
                                {
                                    foreach (string file in files)
                                    {
                                        if (token.IsCancellationRequested)
                                        {
                                            // A cancellation is noticed only between entries and
                                            // returns 0 without logging.
                                            return 0;
                                        }

                                        zip.CreateEntryFromFile(file, new FileInfo(file).Name);
                                    }
                                }

                                var buffer = memory.ToArray();
                                using (var byteContent = new ByteArrayContent(buffer, 0, buffer.Length))
                                {
                                    multipartContent.Add(byteContent, "file");

                                    using (var filename = new StringContent(generatedFileName))
                                    {
                                        multipartContent.Add(filename, "filename");
                                        using (var request = new HttpRequestMessage(HttpMethod.Post, uriWithParams.Uri))
                                        {
                                            request.Content = multipartContent;

                                            var response = await this.httpClient.SendAsync(request, token);

                                            if (response.IsSuccessStatusCode)
                                            {
                                                // On success the sum of the directory's file sizes
                                                // is returned, not the size of the zip that was
                                                // sent.
                                                return totalsize;
                                            }
                                            else
                                            {
                                                var messageresult = await response.Content.ReadAsStringAsync();
                                                Log.Error($"Error upload {pathToExportDirectory} StatusCode:{response.StatusCode} res{messageresult}");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (OperationCanceledException ex)
                    {
                        Log.Error($"Canceled upload to storage: {pathToExportDirectory}", ex);
                        // On failure or cancellation the wait adds to the pause below, so a failed
                        // attempt waits two seconds before the next.
                        await Task.Delay(1000);
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Could not upload to storage: {pathToExportDirectory}", ex);
                        await Task.Delay(1000);
                    }

                    await Task.Delay(1000);
                }
            }
            else
            {
                Log.Error($"Could not upload file, length of file == 0: {pathToExportDirectory}");
            }

            return 0;
        }
    }
}
