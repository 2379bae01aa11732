/*
 * Prism event whose bool payload tells subscribers about a window drag move.
 */
using Prism.Events;

namespace IxdaBex.Core.Events
{
    /// <summary>
    /// The bool payload's meaning is set by publishers and subscribers alike.
    /// </summary>
    public class WindowDragMove : PubSubEvent<bool>
    {
    }
}
