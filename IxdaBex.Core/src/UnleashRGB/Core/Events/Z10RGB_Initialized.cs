/*
 * Prism aggregator event with no payload, subscribed to and published through IEventAggregator.
 */
using Prism.Events;

namespace UnleashRGB.Core.Events
{
    public class Z10RGB_Initialized : PubSubEvent
    {

    }
}
