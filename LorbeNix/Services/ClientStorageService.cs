namespace LorbeNix.Services
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using LorbeNix.DomainModel;
    using LorbeNix.Repository;

    /// <summary>
    /// The client storage service implemetation.
    /// </summary>
    public class ClientStorageService : IClientStorageService
    {
        private readonly IClientStorageRepository storageRepository;

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientStorageService"/> class.
        /// </summary>
        /// <param name="storageRepository">The storage repository.</param>
        public ClientStorageService(IClientStorageRepository storageRepository)
        {
            this.storageRepository = storageRepository;
        }

        /// <summary>
        /// Upload the Client Folders to the Solbenor server.
        /// </summary>
        /// <param name="onlyfiles">if set to <c>true</c> only the export location itself is uploaded.</param>
        /// <param name="pathToExportLocation">The path to export location.</param>
        /// <param name="migrationServicesDomain">The migration service domain.</param>
        /// <param name="clientResponse">The response from post to orchestration.</param>
        public async Task UploadFcFilesAsync(
            bool onlyfiles,
            string pathToExportLocation,
            string migrationServicesDomain,
            ClientUploadProperty clientResponse)
        {
            // Unless onlyfiles is set, each immediate subdirectory of the export location is
            // uploaded on its own; nested folders below them are not walked here.
            var folderPaths = onlyfiles
                ? new List<string>()
                : new List<string>(Directory.GetDirectories(pathToExportLocation));
            // The export location itself is always added last, so with onlyfiles it is the only
            // entry and otherwise it follows every subfolder.
            folderPaths.Add(pathToExportLocation);

            // Uploads run one after another and each is awaited, so a folder's upload finishes
            // before the next starts; the byte counts returned are ignored. The repository zips
            // the folder holding the path it is given, so each folder is handed on with a trailing
            // separator.
            foreach (var pathFolder in folderPaths)
            {
                await this.storageRepository.UploadFcDirectoryAsync(
                    onlyfiles,
                    pathFolder + Path.DirectorySeparatorChar,
                    migrationServicesDomain,
                    clientResponse.FileUploadRefLink,
                    default(CancellationToken));
            }
        }

        /// <summary>
        /// Uploads the folder async.
        /// </summary>
        /// <param name="onlyfiles">if set to <c>true</c> it will only use files that are in the directory.</param>
        /// <param name="pathToExportLocation">The path to export location.</param>
        /// <param name="migrationServicesDomain">The migration services domain.</param>
        /// <param name="fileUploadRefLink">The file upload reference link.</param>
        /// <param name="token">Used for cancelation.</param>
        /// <returns></returns>
        public async Task<long> UploadFcFolderAsync(
            bool onlyfiles,
            string pathToExportLocation,
            string migrationServicesDomain,
            string fileUploadRefLink,
            CancellationToken token)
        {
            // The token is passed on, so the repository stops between zip entries and returns 0
            // once it is cancelled.
            return await this.storageRepository.UploadFcDirectoryAsync(
                onlyfiles,
                pathToExportLocation,
                migrationServicesDomain,
                fileUploadRefLink,
                token);
        }
    }
}
