/*
 * One S.M.A.R.T. attribute of a drive as the SMART tool reports it: its id (194 = temperature) and
 * the high part of its raw value.
 */
namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    public class SmartDiskAttributes
    {
        public int AttributeID { get; set; }

        public long AttributeRawHi { get; set; }
    }
}
