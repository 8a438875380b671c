// Stand-in for the CDS shared library's performance counter setup: the counter categories of the
// CDS and its federation, created through System.Diagnostics.
using System.Diagnostics;

namespace SWConfigDataSharedLib
{
    public static class SPerformanceCounterManager
    {
        public enum PerformanceCounterCategory
        {
            CDS,
            Federation
        }

        private static string CategoryName(PerformanceCounterCategory category)
        {
            return "IpPbx " + category;
        }

        private static readonly string[] Counters = { "Requests", "Requests/sec", "Errors" };

        public static bool NeedsUpdate(PerformanceCounterCategory category)
        {
            var name = CategoryName(category);
            if (!System.Diagnostics.PerformanceCounterCategory.Exists(name))
            {
                return true;
            }
            foreach (var counter in Counters)
            {
                if (!System.Diagnostics.PerformanceCounterCategory.CounterExists(counter, name))
                {
                    return true;
                }
            }
            return false;
        }

        public static void Remove(PerformanceCounterCategory category)
        {
            if (System.Diagnostics.PerformanceCounterCategory.Exists(CategoryName(category)))
            {
                System.Diagnostics.PerformanceCounterCategory.Delete(CategoryName(category));
            }
        }

        public static void Setup(PerformanceCounterCategory category)
        {
            var data = new CounterCreationDataCollection
            {
                new CounterCreationData(Counters[0], "Number of requests", PerformanceCounterType.NumberOfItems64),
                new CounterCreationData(Counters[1], "Requests per second", PerformanceCounterType.RateOfCountsPerSecond32),
                new CounterCreationData(Counters[2], "Number of failed requests", PerformanceCounterType.NumberOfItems64)
            };
            System.Diagnostics.PerformanceCounterCategory.Create(CategoryName(category), category + " counters",
                PerformanceCounterCategoryType.SingleInstance, data);
        }
    }
}
