using Prism.Events;

namespace IxdaBex.Core
{
    /// <summary>
    /// Static settings shared across the process; there is no instance state here.
    /// </summary>
    public class AppProperties
    {
        public static bool IsStartMinimized { get; set; }
        public static bool IsStartWithOS { get; set; }
        /// <summary>
        /// Stays null until assigned at startup; readers must handle that case.
        /// </summary>
        public static IEventAggregator MainIEventAggregator { get; set; }

    }
}
