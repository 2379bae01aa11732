// Stand-in for Prism (not served by the package registry here): the commands this program calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Prism
{
    public interface IActiveAware
    {
        bool IsActive { get; set; }
        event EventHandler IsActiveChanged;
    }
}

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand, IActiveAware
    {
        private bool _isActive;
        public event EventHandler CanExecuteChanged;
        public event EventHandler IsActiveChanged;

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive == value) return;
                _isActive = value;
                IsActiveChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        protected abstract void Execute(object parameter);
        protected abstract bool CanExecute(object parameter);
        void ICommand.Execute(object parameter) => Execute(parameter);
        bool ICommand.CanExecute(object parameter) => CanExecute(parameter);

        /// <summary>Raises CanExecuteChanged whenever the named property of the expression's owner changes.</summary>
        protected void Observe(LambdaExpression propertyExpression)
        {
            var member = (MemberExpression)propertyExpression.Body;
            object owner = member.Expression is ConstantExpression c ? c.Value
                : Expression.Lambda(member.Expression).Compile().DynamicInvoke();
            if (owner is INotifyPropertyChanged npc)
                npc.PropertyChanged += (s, e) => { if (e.PropertyName == member.Member.Name) RaiseCanExecuteChanged(); };
        }
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public DelegateCommand(Action execute) : this(execute, () => true) { }
        public DelegateCommand(Action execute, Func<bool> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute));
        }

        public void Execute() => _execute();
        public bool CanExecute() => _canExecute();
        protected override void Execute(object parameter) => Execute();
        protected override bool CanExecute(object parameter) => CanExecute();

        public DelegateCommand ObservesProperty<T>(Expression<Func<T>> propertyExpression)
        {
            Observe(propertyExpression);
            return this;
        }
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> execute) : this(execute, _ => true) { }
        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute));
        }

        public void Execute(T parameter) => _execute(parameter);
        public bool CanExecute(T parameter) => _canExecute(parameter);
        protected override void Execute(object parameter) => Execute((T)parameter);
        protected override bool CanExecute(object parameter) => CanExecute((T)parameter);

        public DelegateCommand<T> ObservesProperty<TP>(Expression<Func<TP>> propertyExpression)
        {
            Observe(propertyExpression);
            return this;
        }
    }

    /// <summary>Runs its registered commands together; with monitorCommandActivity only the active ones.</summary>
    public class CompositeCommand : ICommand
    {
        private readonly List<ICommand> _commands = new List<ICommand>();
        private readonly bool _monitorCommandActivity;
        public event EventHandler CanExecuteChanged;

        public CompositeCommand() : this(false) { }
        public CompositeCommand(bool monitorCommandActivity) { _monitorCommandActivity = monitorCommandActivity; }

        public IList<ICommand> RegisteredCommands => _commands.ToList();

        public void RegisterCommand(ICommand command)
        {
            if (command == this) throw new ArgumentException("A composite command cannot register itself.");
            _commands.Add(command);
            command.CanExecuteChanged += OnChildChanged;
            if (_monitorCommandActivity && command is IActiveAware aware) aware.IsActiveChanged += OnChildChanged;
            OnChildChanged(this, EventArgs.Empty);
        }

        public void UnregisterCommand(ICommand command)
        {
            if (!_commands.Remove(command)) return;
            command.CanExecuteChanged -= OnChildChanged;
            if (command is IActiveAware aware) aware.IsActiveChanged -= OnChildChanged;
            OnChildChanged(this, EventArgs.Empty);
        }

        private void OnChildChanged(object sender, EventArgs e) => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        private bool ShouldExecute(ICommand command) => !_monitorCommandActivity || !(command is IActiveAware aware) || aware.IsActive;

        public virtual bool CanExecute(object parameter)
        {
            bool hasCommand = false;
            foreach (ICommand command in _commands.Where(ShouldExecute).ToList())
            {
                if (!command.CanExecute(parameter)) return false;
                hasCommand = true;
            }
            return hasCommand;
        }

        public virtual void Execute(object parameter)
        {
            foreach (ICommand command in _commands.Where(ShouldExecute).ToList())
                command.Execute(parameter);
        }
    }
}
