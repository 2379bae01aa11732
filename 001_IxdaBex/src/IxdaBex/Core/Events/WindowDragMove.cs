/*
 * Prism event whose bool payload tells subscribers about a window drag move.
 */
using Prism.Events;

namespace IxdaBex.Core.Events
{
    public class WindowDragMove : PubSubEvent<bool>
    {
    }
}
