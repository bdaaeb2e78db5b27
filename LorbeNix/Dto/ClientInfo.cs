/*
 * Carries one client's id, name and source entity id, as listed in a migration payload.
 */
namespace LorbeNix.Dto
{
    public class ClientInfo
    {
        public string ClientId { get; set; }

        public string ClientName { get; set; }

        public string SourceEntityId { get; set; }
    }
}
