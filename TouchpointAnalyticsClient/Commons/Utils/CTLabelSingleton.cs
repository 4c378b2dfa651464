/*
 * The fields a CT label number (the baseboard serial) carries: assembly, revision, supplier and
 * week of manufacture. The client gives no layout for them, so none is decoded and every field of
 * the info stays unset (null, and DateTime.MinValue for the week).
 */
using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    public class CTLabelSingleton
    {
        public static CTLabelSingleton Instance { get; } = new CTLabelSingleton();

        public class CTLabelInfo
        {
            public string AssemblyCode { get; }
            public string RevisionLevel { get; }
            public string SupplierCode { get; }
            public DateTime ManufactureWeek { get; }
        }

        public CTLabelInfo GetCTLabelInfo(string ctNumber)
        {
            return new CTLabelInfo();
        }
    }
}
