/*
 * Prism event carrying the new start-with-OS setting as a bool to subscribers.
 */
using Prism.Events;

namespace IxdaBex.Core.Events
{
    /// <summary>
    /// Carries the new start-with-OS flag, which mirrors AppProperties.IsStartWithOS.
    /// </summary>
    public class StartWithOS_Changed : PubSubEvent<bool>
    {
    }
}
