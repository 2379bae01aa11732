/*
 * Prism event asking subscribers to delete settings, with an untyped object payload.
 */
using Prism.Events;

namespace IxdaBex.Core.Events
{
    public class DeleteSettingsFile : PubSubEvent<object>
    {
    }
}
