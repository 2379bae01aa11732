/*
 * Prism aggregator event whose payload is typed object, so subscribers must cast it.
 */
using Prism.Events;

namespace UnleashRGB.Core.Events
{
    public class KeyPressed : PubSubEvent<object>
    {

    }
}
