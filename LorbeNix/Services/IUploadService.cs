/*
 * Upload workflow contract: clear the local export folder, get constraints, create a migration for
 * clients, set a migration's status by id, and upload a folder under a reference link with
 * cancellation. Unlike the repository contracts, its methods take no domain arguments.
 */
using LorbeNix.DomainModel;
using LorbeNix.Dto;
using LorbeNix.Dto.Authorization;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace LorbeNix.Services
{
    public interface IUploadService
    {
        void ClearSourceFolder(string pathToExportLocation);
        Task<DocumentsConstraintsV1Dto> GetConstraints();
        Task<ClientUploadProperty> CreateFcMigrationAsync(IEnumerable<ClientInfo> clients, AuthResponse authResponse, MigrationOptions migrationOptions);
        Task SetStatusFcMigration(string migrationId, string status);
        Task<long> UploadFolderAsync(bool onlyfiles, string pathToExportLocation, string fileUploadRefLink, CancellationToken token);
    }
}
