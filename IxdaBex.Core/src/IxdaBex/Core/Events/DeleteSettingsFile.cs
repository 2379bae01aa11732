/*
 * Prism event asking subscribers to delete settings, with an untyped object payload.
 */
using Prism.Events;

namespace IxdaBex.Core.Events
{
    /// <summary>
    /// Payload is an untyped object, so subscribers must cast it to the agreed type.
    /// </summary>
    public class DeleteSettingsFile : PubSubEvent<object>
    {
    }
}
