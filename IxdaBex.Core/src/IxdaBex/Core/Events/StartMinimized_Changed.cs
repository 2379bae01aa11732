/*
 * Prism event carrying the new start-minimized setting as a bool to subscribers.
 */
using Prism.Events;

namespace IxdaBex.Core.Events
{
    /// <summary>
    /// Carries the new start-minimized flag, which mirrors AppProperties.IsStartMinimized.
    /// </summary>
    public class StartMinimized_Changed : PubSubEvent<bool>
    {
    }
}
