using Prism.Events;

namespace IxdaBex.Core.Events
{
    /// <summary>
    /// Prism event carrying one string, the chosen profile, to its subscribers.
    /// Carries the profile as a string; the value may be null or empty.
    /// </summary>
    public class SelectProfile : PubSubEvent<string>
    {
    }
}
