/*
 * Plain data holder for one access profile and its access entries.
 */
using System.Collections.Generic;
using SWConfigDataClientLib.Proxies.AccessProfiles;

namespace ConfigurationTasks
{
    internal class AccessProfileDefinition
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string GlobalConfigName { get; set; }
        /// <summary>
        /// The property cannot be reassigned, but the list starts empty and callers fill it by
        /// adding entries.
        /// </summary>
        public IList<AccessProfileItemEntry> Access { get; } = new List<AccessProfileItemEntry>();
    }
}
