/*
 * Parameterless Prism event that subscribers receive when an application restart is requested.
 */
using Prism.Events;

namespace IxdaBex.Core.Events
{
    public class RestartApplication : PubSubEvent
    {
    }
}
