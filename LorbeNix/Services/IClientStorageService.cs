/*
 * Contract for uploading exported client files. UploadFcFilesAsync takes the ClientUploadProperty
 * from migration creation. UploadFcFolderAsync takes the reference link directly, with a
 * cancellation token that has no default, and returns a long.
 */
using LorbeNix.DomainModel;
using System.Threading;
using System.Threading.Tasks;

namespace LorbeNix.Services
{
    /// <summary>
    /// File storage service for Client
    /// </summary>
    public interface IClientStorageService
    {
        Task UploadFcFilesAsync(bool onlyfiles, string pathToExportLocation,
            string migrationServicesDomain, ClientUploadProperty clientResponse);
        Task<long> UploadFcFolderAsync(bool onlyfiles, string pathToExportLocation, string migrationServicesDomain,
            string fileUploadRefLink, CancellationToken token);
    }
}
