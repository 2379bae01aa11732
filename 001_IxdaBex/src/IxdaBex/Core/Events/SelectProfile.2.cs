using Prism.Events;

namespace IxdaBex.Core.Events
{
    /// <summary>
    /// Carries the profile as a string; the value may be null or empty.
    /// </summary>
    public class SelectProfile : PubSubEvent<string>
    { }
}
