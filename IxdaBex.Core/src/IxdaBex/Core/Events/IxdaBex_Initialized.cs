/*
 * Prism event-aggregator message with a bool payload, published and subscribed through
 * IEventAggregator.
 */
using Prism.Events;

namespace IxdaBex.Core.Events
{
    public class IxdaBex_Initialized : PubSubEvent<bool>
    { }
}
