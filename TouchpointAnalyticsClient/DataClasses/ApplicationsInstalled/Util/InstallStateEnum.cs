/*
 * Install states, each with a readable Description; the negative values are error states.
 */
using System.ComponentModel;

namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.ApplicationsInstalled.Util
{
    /// <summary>
    /// Values are explicit and not contiguous.
    /// </summary>
    enum InstallStateEnum
    { 
        [Description("Bad Configuration")]
        Bad_Configuration = -6,
        [Description("Invalid Argument")]
        Invalid_Argument = -2,
        [Description("Unknown Package")]
        Unknown_Package = -1,
        [Description("Advertised")]
        Advertised = 1,
        [Description("Absent")]
        Absent = 2,
        [Description("Installed")]
        Installed = 5
        
        
    }
}
