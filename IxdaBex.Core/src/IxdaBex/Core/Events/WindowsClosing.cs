/*
 * Parameterless Prism event telling subscribers that the windows are closing.
 */
using Prism.Events;

namespace IxdaBex.Core.Events
{
    /// <summary>
    /// Payload-free signal, so subscribers get no window identity or cancel option.
    /// </summary>
    public class WindowsClosing : PubSubEvent
    {
    }
}
