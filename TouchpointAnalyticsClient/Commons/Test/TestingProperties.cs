/*
 * Test settings of the programs, from the configuration file: "TestMode" (default false) makes a
 * program log at debug level.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Test
{
    public class TestingProperties
    {
        public static TestingProperties Instance { get; } = new TestingProperties();

        public bool TestMode => TaConfigurationFile.Instance.ReadBool("TestMode") ?? false;
    }
}
