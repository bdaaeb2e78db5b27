/*
 * Repository contract for client upload. It fetches document constraints from a services domain,
 * creates a migration for clients using an auth response and options, and updates a migration's
 * status by id.
 */
using LorbeNix.DomainModel;
using LorbeNix.Dto;
using LorbeNix.Dto.Authorization;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LorbeNix.Repository
{
    public interface ITaxClientUploadRepository
    {
        Task<DocumentsConstraintsV1Dto> GetConstraintsAsync(string servicesDomain);
        Task<ClientUploadProperty> CreateFcMigrationAsync(AuthResponse auth, string migrationServicesDomain, IEnumerable<ClientInfo> clients, MigrationOptions migrationOptions);
        Task UpdateMigrationStatusAsync(string migrationId, string migrationServicesDomain, string migrationStatus);
    }
}
