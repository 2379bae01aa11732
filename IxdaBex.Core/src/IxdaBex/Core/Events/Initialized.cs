/*
 * Prism event that hands a ProductInfo device description to its subscribers.
 */
using Prism.Events;

namespace IxdaBex.Core.Events
{
    public class Initialized : PubSubEvent<ProductInfo>
    {
    }
}
