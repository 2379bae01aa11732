/*
 * Prism aggregator event with no payload; published via GetEvent of IEventAggregator, then
 * Publish.
 */
using Prism.Events;

namespace UnleashRGB.Core.Events
{
    public class Z7RGB_Initialized : PubSubEvent
    {

    }
}
