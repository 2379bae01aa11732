/*
 * Prism aggregator event with an object payload that subscribers cast to the published type.
 */
using Prism.Events;

namespace UnleashRGB.Core.Events
{
    public class TriggerPressed : PubSubEvent<object>
    {

    }
}
