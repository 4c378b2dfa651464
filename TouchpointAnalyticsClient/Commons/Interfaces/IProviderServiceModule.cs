/*
 * A module a provider may hand to the client service to run beside its collection passes
 * (Provider.ServiceModule); null when the provider has none.
 */
namespace IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces
{
    public interface IProviderServiceModule
    {
    }
}
