/*
 * Contract exposing the four shared composite commands as read-only properties for injection.
 */
using Prism.Commands;

namespace IxdaBex.Core
{
    /// <summary>
    /// Lets modules register child commands on shared composites without depending on the concrete
    /// class.
    /// </summary>
    public interface IApplicationCommands
    {
        CompositeCommand LoadCommand { get; }
        CompositeCommand DefaultCommand { get; }
        CompositeCommand ApplyCommand { get; }
        CompositeCommand SaveCommand { get; }
    }
}
