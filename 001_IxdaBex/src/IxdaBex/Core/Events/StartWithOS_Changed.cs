/*
 * Prism event carrying the new start-with-OS setting as a bool to subscribers.
 */
using Prism.Events;

namespace IxdaBex.Core.Events
{
    public class StartWithOS_Changed : PubSubEvent<bool>
    {
    }
}
