// Stand-in for the CDS shared service library's performance counters of the presence manager.
using System.Diagnostics;

namespace IpPbxCDSSharedServiceLib.Config
{
    public static class SPerformanceCounterManager
    {
        public const string CategoryName = "IpPbx PresMgr";

        /// <summary>
        /// Creates the category; when recreate, an existing one is replaced.
        /// </summary>
        public static void Setup(bool recreate)
        {
            if (PerformanceCounterCategory.Exists(CategoryName))
            {
                if (!recreate)
                {
                    return;
                }
                PerformanceCounterCategory.Delete(CategoryName);
            }
            PerformanceCounterCategory.Create(CategoryName, "Presence manager counters", PerformanceCounterCategoryType.SingleInstance,
                new CounterCreationDataCollection { new CounterCreationData("Presence updates", "Number of presence updates", PerformanceCounterType.NumberOfItems64) });
        }
    }
}
