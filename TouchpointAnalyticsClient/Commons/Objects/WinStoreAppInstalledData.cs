/*
 * Process categories and platform types, each numbered 0 and 1 by declaration order.
 */
namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    public enum ProcessTypes
    {
        BACKGROUND,
        APP
    }

    public enum ProductTypes
    {
        X86,
        X64
    }
}
