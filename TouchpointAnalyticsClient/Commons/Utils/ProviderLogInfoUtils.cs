/*
 * Base of every provider for what is logged about it: its name and how many records it collected.
 * Each provider made is remembered, so ProvidersResultInfo can report all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    public abstract class ProviderLogInfoUtils
    {
        private static readonly List<ProviderLogInfoUtils> Providers = new List<ProviderLogInfoUtils>();

        protected ProviderLogInfoUtils()
        {
            lock (Providers)
            {
                Providers.Add(this);
            }
        }

        public abstract string Name { get; }

        public abstract int DataClassCollected { get; set; }

        /// <summary>
        /// One line "Name: N record(s)" per provider made so far; empty when there is none.
        /// </summary>
        public static string ProvidersResultInfo()
        {
            lock (Providers)
            {
                return string.Join(Environment.NewLine, Providers.Select(provider => $"{provider.Name}: {provider.DataClassCollected} record(s)"));
            }
        }
    }
}
