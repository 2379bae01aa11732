/*
 * Holds one shared composite command each for load, default, apply and save, so each view can
 * register its own commands and one call runs them together.
 */
using Prism.Commands;

namespace IxdaBex.Core
{
    public class ApplicationCommands : IApplicationCommands
    {
        /// <summary>
        /// Passing true makes the composite watch IActiveAware children, so such a child is counted
        /// and executed only while its IsActive is true.
        /// Passing true makes the composite track IsActive, so only active child commands gate
        /// CanExecute and run on Execute.
        /// </summary>
        private CompositeCommand _loadCommand = new CompositeCommand(true);
        private CompositeCommand _defaultCommand = new CompositeCommand(true);
        private CompositeCommand _applyCommand = new CompositeCommand(true);
        private CompositeCommand _saveCommand = new CompositeCommand(true);


        //复合命令 Load
        public CompositeCommand LoadCommand
        {
            get { return _loadCommand; }
        }
        //复合命令 Default
        public CompositeCommand DefaultCommand
        {
            get { return _defaultCommand; }
        }
        //复合命令 Apply
        public CompositeCommand ApplyCommand
        {
            get { return _applyCommand; }
        }
        //复合命令 Save
        public CompositeCommand SaveCommand
        {
            get { return _saveCommand; }
        }

    }
}
