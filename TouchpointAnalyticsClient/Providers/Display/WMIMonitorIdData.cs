/*
 * Holds one WMIMonitorID row, with its character-array fields converted to strings and the
 * instance name trimmed and upper-cased.
 */
namespace IXVEVO.TouchpointAnalyticsClient.Providers.Display
{
    class WMIMonitorIdData
    {
        public bool Active { set; get; }
        public string InstanceName { set; get; }
        public string ManufactureName { set; get; }
        public string ProductCodeId { set; get; }
        public string SerialNumberId { set; get; }
        public string WeekOfManufacture { set; get; }
        public string YearOfManufacture { set; get; }
    }
}
