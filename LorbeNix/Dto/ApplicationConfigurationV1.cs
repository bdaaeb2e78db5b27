/*
 * Holds application configuration values as plain strings: license data, test firm, firm, contact
 * and company ids, and a services route map.
 */
using LorbeNix.Extension;

namespace LorbeNix.Dto
{
    public class ApplicationConfigurationV1
    {
        public string Licenses { get; set; }

        public string TestFirm { get; set; }

        public string EmsFirmId {get;set;}

        public string ContactId { get; set; }

        public string CompanyId { get; set; }

        public string CobaltServicesRouteMap {get;set;}
    }
}
