/*
 * Prism aggregator event with no payload: subscribers receive the notification and no data.
 */
using Prism.Events;

namespace UnleashRGB.Core.Events
{
    public class StopTimer : PubSubEvent
    {

    }
}
