using Prism.Events;

namespace IxdaBex.Core.Events
{
    /// <summary>
    /// Prism event carrying one string, the chosen profile, to its subscribers.
    /// </summary>
    public class SelectProfile : PubSubEvent<string>
    {
    }
}
