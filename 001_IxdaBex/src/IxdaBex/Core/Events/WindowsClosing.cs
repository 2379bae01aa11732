/*
 * Parameterless Prism event telling subscribers that the windows are closing.
 */
using Prism.Events;

namespace IxdaBex.Core.Events
{
    public class WindowsClosing : PubSubEvent
    {
    }
}
