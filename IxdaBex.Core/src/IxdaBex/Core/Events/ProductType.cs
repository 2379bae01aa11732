/*
 * Device categories for ProductInfo, numbered zero to three in declared order.
 */
namespace IxdaBex.Core.Events
{
    public enum ProductType
    {
        Keyboard,
        Mouse,
        Mainboard,
        Capture,
    }
}
