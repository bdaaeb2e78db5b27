/*
 * Looks up a service domain by name, defaulting to TaxServices.
 */
using System.Threading.Tasks;

namespace LorbeNix.Services
{
    public interface ITaxSessionBindingsDomainService
    {
        Task<string> GetServicesFromBindingsDomainAsync(string serviceDomainToFind = "TaxServices");
    }
}
