/*
 * Prism aggregator event delivering a single byte payload to each subscribed handler.
 */
using Prism.Events;

namespace UnleashRGB.Core.Events
{
    public class VKVisibilityChanged : PubSubEvent<byte>
    {

    }
}
