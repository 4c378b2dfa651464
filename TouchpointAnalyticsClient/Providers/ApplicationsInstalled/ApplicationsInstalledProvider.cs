/*
 * Builds the installed-software inventory from three sources into one list, removes duplicates and
 * hands the result to the base provider's collector. CollectNewDataClasses calls
 * CollectApplicationsInstalled, which fills one shared list from Store, per-user and machine-wide
 * packages in that order. On failure it logs a warning and raises a Windows event, then
 * substitutes an empty list, so CollectCurrentAndMissingDataClasses runs on every call.
 */
using System;
using System.Collections.Generic;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.ApplicationsInstalled;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.ApplicationsInstalled.Util;
using log4net;
using System.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.ApplicationsInstalled
{
    public class ApplicationsInstalledProvider : Provider
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ApplicationsInstalledDataClass));
        /// <summary>
        /// Replaced with a new instance on each CollectApplicationsInstalled call.
        /// </summary>
        private SoftwarePackageManager _packageManager;

        public override string Name
        {
            get { return "InstalledApplications"; }
        }

        public override Type DataClassType
        {
            get { return typeof(ApplicationsInstalledDataClass); }
        }

        public override WindowsEventCodes DefaultErrorCode
        {
            get { return WindowsEventCodes.INVENTORY_COLLECTION_ERROR_GENERIC_PROVIDER; }
        }

        public override void CollectNewDataClasses(ProviderStateFile providerStateFile,
            IDataClassCollector dataClassCollector)
        {
            List<ApplicationsInstalledDataClass> installedApplications = null;
            try
            {
                // If this throws, installedApplications stays null, so even packages found before
                // the failure are dropped.
                installedApplications = CollectApplicationsInstalled();
            }
            catch (Exception ex)
            {
                var errorMessage = "Error while fetching values from Registry: " + ex.Message;
                LOG.Warn(errorMessage, ex);
                LogWindowsEventWarning(errorMessage + ex.Message, WindowsEventCodes.INVENTORY_COLLECTION_ERROR_APPLICATIONS_INSTALLED);
            }
            finally
            {
                if (installedApplications != null)
                {
                    // Keeps the first entry for each Name, Vendor and Version; GroupBy keeps
                    // source order, so a Store entry beats a per-user one, and a per-user one
                    // beats a machine-wide one with the same three values.
                    installedApplications=installedApplications.GroupBy(item => new { item.Name, item.Vendor, item.Version }).Select(item => item.First()).ToList();
                }
                else
                {
                    installedApplications = new List<ApplicationsInstalledDataClass>();
                }
               
                
            }
            CollectCurrentAndMissingDataClasses(installedApplications, providerStateFile, dataClassCollector);
        }

        /// <summary>
        /// Exceptions from any source propagate to the caller, which then discards the whole list.
        /// </summary>
        public virtual List<ApplicationsInstalledDataClass> CollectApplicationsInstalled()
        {
            var installedApplications = default(List<ApplicationsInstalledDataClass>);
            try
            {
                installedApplications = new List<ApplicationsInstalledDataClass>();
                _packageManager = new SoftwarePackageManager();
                _packageManager.FindStorePackages(installedApplications);
                _packageManager.FindCurrentUserWinInstalledPackages(installedApplications);
                _packageManager.FindWinInstalledPackages(installedApplications);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return installedApplications;
        }
    }
}
