/*
 * Prism event carrying the new start-minimized setting as a bool to subscribers.
 */
using Prism.Events;

namespace IxdaBex.Core.Events
{
    public class StartMinimized_Changed : PubSubEvent<bool>
    {
    }
}
