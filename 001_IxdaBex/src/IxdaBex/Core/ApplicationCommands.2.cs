using Prism.Commands;

namespace IxdaBex.Core
{
    public class ApplicationCommands : IApplicationCommands
    {
        /// <summary>
        /// Passing true makes the composite track IsActive, so only active child commands gate
        /// CanExecute and run on Execute.
        /// </summary>
        private CompositeCommand _loadCommand = new CompositeCommand(true);
        public CompositeCommand LoadCommand { get { return _loadCommand; } }

        private CompositeCommand _defaultCommand = new CompositeCommand(true);
        public CompositeCommand DefaultCommand { get { return _defaultCommand; } }

        private CompositeCommand _applyCommand = new CompositeCommand(true);
        public CompositeCommand ApplyCommand { get { return _applyCommand; } }

        private CompositeCommand _saveCommand = new CompositeCommand(true);
        public CompositeCommand SaveCommand { get { return _saveCommand; } }
    }
}
