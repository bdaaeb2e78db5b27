/*
 * Fetches SessionBindings from an endpoint, using an HttpClient and location supplied by the
 * caller.
 */
using LorbeNix.Dto;
using System.Net.Http;
using System.Threading.Tasks;

namespace LorbeNix.Repository
{
    public interface ITaxSessionBindingsRepository
    {
        Task<SessionBindings> GetSessionBindingsData(HttpClient httpClient, string endpoint, string location);
    }
}
