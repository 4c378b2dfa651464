/*
 * Holds one firmware setting's name and its text value, as read from one query row.
 */
namespace IXVEVO.TouchpointAnalyticsClient.Providers.HPBios
{
    class BiosData
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
