/*
 * Prism aggregator event with no payload; handlers take no arguments when it is published.
 */
using Prism.Events;

namespace UnleashRGB.Core.Events
{
    public class Z5RGB_Initialized : PubSubEvent
    {

    }
}
