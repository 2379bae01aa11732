/*
 * Parameterless Prism event that subscribers receive when an application restart is requested.
 */
using Prism.Events;

namespace IxdaBex.Core.Events
{
    /// <summary>
    /// Payload-free signal, so subscribers get no detail about the request.
    /// </summary>
    public class RestartApplication : PubSubEvent
    {
    }
}
