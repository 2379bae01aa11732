/*
 * Keeps process-wide static startup flags and a shared event aggregator; these static setters
 * raise no change notification, so readers must fetch current values themselves.
 */
using Prism.Events;

namespace IxdaBex.Core
{
    /// <summary>
    /// Static settings shared across the process; there is no instance state here.
    /// </summary>
    public class AppProperties
    {
        /// <summary>
        /// 最小化启动
        /// </summary>
        public static bool IsStartMinimized { get; set; }

        /// <summary>
        /// 开机启动
        /// </summary>
        public static bool IsStartWithOS { get; set; }

        /// <summary>
        /// Stays null until assigned at startup; readers must handle that case.
        /// </summary>
        public static IEventAggregator MainIEventAggregator { get; set; }

        public static bool IsAppRunAlready { get; set; }
    }
}
