namespace LorbeNix.Services
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using FcsMT.Extension;
    using log4net;
    using LorbeNix.Common;
    using LorbeNix.DomainModel;
    using LorbeNix.Dto;
    using LorbeNix.Dto.Authorization;
    using LorbeNix.Repository;

    /// <summary>
    /// The Solbenor Tax Client upload services.
    /// </summary>
    /// <seealso cref="LorbeNix.Services.IUploadService" />
    public class TaxClientUploadService : IUploadService
    {
        /// <summary>
        /// The logger is named after the declaring type, so these messages can be filtered by
        /// class.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private ITaxClientUploadRepository taxClientUploadRepository;
        private ITaxSessionBindingsDomainService taxSessionBindingsDomainService;
        private IClientStorageService storageService;

        /// <summary>
        /// Initializes a new instance of the <see cref="TaxClientUploadService" /> class.
        /// </summary>
        /// <param name="taxSessionBindingsDomainService">The tax session bindings domain service.</param>
        /// <param name="taxClientUploadRepository">The tax client upload repository.</param>
        /// <param name="storageService">The storage service.</param>
        public TaxClientUploadService(
            ITaxSessionBindingsDomainService taxSessionBindingsDomainService,
            ITaxClientUploadRepository taxClientUploadRepository,
            IClientStorageService storageService)
        {
            this.taxSessionBindingsDomainService = taxSessionBindingsDomainService;
            this.taxClientUploadRepository = taxClientUploadRepository;
            this.storageService = storageService;
        }

        ///  <inheritdoc />
        public void ClearSourceFolder(string pathToExportLocation)
        {
            var numberOfLoops = 0;
            // The folder is deleted only when this log file exists; without it, the method does
            // nothing.
            var logfile = pathToExportLocation + "\\fcabexport.log";
            if (File.Exists(logfile))
            {
                // Up to five checks two seconds apart, about ten seconds in all; if the file is
                // still locked after that, the folder stays and no error is raised.
                while (numberOfLoops < 5)
                {
                    if (new FileInfo(logfile).IsFileLocked())
                    {
                        numberOfLoops++;
                        Log.Info("Try delete:" + pathToExportLocation);
                        Thread.Sleep(2000);
                    }
                    else
                    {
                        // The recursive delete runs after the last check has found the file
                        // unlocked; an IO error here, for example from another file still in use,
                        // is not caught.
                        Directory.Delete(pathToExportLocation, true);
                        Log.Info("Folder deleted : " + pathToExportLocation);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the constraints for the Documents Microservice.
        /// </summary>
        /// <returns>The Document contstraints V1.</returns>
        public async Task<DocumentsConstraintsV1Dto> GetConstraints()
        {
            // The endpoint may be null if the routing table has no documents entry; this method
            // does not check for that.
            var servicesDomain = await this.taxSessionBindingsDomainService.GetServicesFromBindingsDomainAsync(ServiceDomainConstants.DocumentServices);

            return await this.taxClientUploadRepository.GetConstraintsAsync(servicesDomain);
        }

        /// <summary>
        /// Creates the fc migration.
        /// </summary>
        /// <param name="clients">The clients.</param>
        /// <param name="authResponse">The authorization response.</param>
        /// <param name="migrationOptions">The migration options.</param>
        /// <returns>The client response.</returns>
        public async Task<ClientUploadProperty> CreateFcMigrationAsync(
            IEnumerable<ClientInfo> clients,
            AuthResponse authResponse,
            MigrationOptions migrationOptions)
        {
            // Every call resolves the orchestrator endpoint through the bindings service, which
            // serves it from its cache after the first lookup.
            var migrationServicesDomain = await this.taxSessionBindingsDomainService.GetServicesFromBindingsDomainAsync(ServiceDomainConstants.MigrationOrchestratorServices);

            return await this.taxClientUploadRepository.CreateFcMigrationAsync(
                authResponse,
                migrationServicesDomain,
                clients,
                migrationOptions);
        }

        /// <inheritdoc />
        public async Task SetStatusFcMigration(string migrationId, string status)
        {
            try
            {
                var migrationServicesDomain = await this.taxSessionBindingsDomainService.GetServicesFromBindingsDomainAsync(ServiceDomainConstants.MigrationOrchestratorServices);

                await this.taxClientUploadRepository.UpdateMigrationStatusAsync(migrationId, migrationServicesDomain, status);

                Log.Info("MigrationId:" + migrationId + " - status " + status);
            }
            catch (Exception ex)
            {
                Log.Error("a problem occured during set status", ex);
                // The failure is logged and then rethrown, so callers still see it.
                throw;
            }
        }

        /// <inheritdoc />
        public async Task<long> UploadFolderAsync(
            bool onlyfiles,
            string pathToExportLocation,
            string fileUploadRefLink,
            CancellationToken token)
        {
            // The orchestrator domain is used as the upload base; the reference link supplies the
            // path.
            var migrationServicesDomain = await this.taxSessionBindingsDomainService.GetServicesFromBindingsDomainAsync(ServiceDomainConstants.MigrationOrchestratorServices);

            return await this.storageService.UploadFcFolderAsync(
                        onlyfiles,
                        pathToExportLocation,
                        migrationServicesDomain,
                        fileUploadRefLink,
                        token);
        }
    }
}
