/*
 * Uploads an export directory to migration services under a file upload reference link and returns
 * a long. The cancellation token is optional.
 */
using System.Threading;
using System.Threading.Tasks;

namespace LorbeNix.Repository
{
    public interface IClientStorageRepository
    {
        Task<long> UploadFcDirectoryAsync(bool onlyfiles, string pathToExportDirectory, string migrationServicesDomain, string fileUploadRefLink, CancellationToken token = default(CancellationToken));
    }
}
