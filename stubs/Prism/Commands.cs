// Stand-in for Prism 6 (not served by NuGet here): only the members this program calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// Common part of the delegate commands. CanExecuteChanged is raised on the
    /// SynchronizationContext the command was created on (posted when raised from another thread).
    /// </summary>
    public abstract class DelegateCommandBase : ICommand
    {
        readonly SynchronizationContext _context = SynchronizationContext.Current;

        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged() => OnCanExecuteChanged();

        protected virtual void OnCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler == null) return;
            if (_context != null && _context != SynchronizationContext.Current)
                _context.Post(_ => handler(this, EventArgs.Empty), null);
            else
                handler(this, EventArgs.Empty);
        }

        protected abstract void ExecuteCore(object parameter);

        protected abstract bool CanExecuteCore(object parameter);

        void ICommand.Execute(object parameter) => ExecuteCore(parameter);

        bool ICommand.CanExecute(object parameter) => CanExecuteCore(parameter);
    }

    public class DelegateCommand : DelegateCommandBase
    {
        readonly Action _execute;
        readonly Func<bool> _canExecute;

        public DelegateCommand(Action executeMethod) : this(executeMethod, () => true) { }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecute = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public virtual void Execute() => _execute();

        public virtual bool CanExecute() => _canExecute();

        protected override void ExecuteCore(object parameter) => Execute();

        protected override bool CanExecuteCore(object parameter) => CanExecute();
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        readonly Action<T> _execute;
        readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, _ => true) { }

        /// <summary>
        /// Prism's DelegateCommand&lt;T&gt; constructor throws InvalidCastException when T is a
        /// value type other than Nullable&lt;&gt;. This stub has no such check, so a command over
        /// int is accepted, and a null parameter reaches Execute and CanExecute as default(T), that
        /// is 0.
        /// </summary>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecute = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public virtual void Execute(T parameter) => _execute(parameter);

        public virtual bool CanExecute(T parameter) => _canExecute(parameter);

        protected override void ExecuteCore(object parameter) => Execute(parameter == null ? default(T) : (T)parameter);

        protected override bool CanExecuteCore(object parameter) => CanExecute(parameter == null ? default(T) : (T)parameter);
    }

    /// <summary>
    /// Runs every registered command. It can execute when at least one command is registered and
    /// all of them can execute.
    /// </summary>
    public class CompositeCommand : ICommand
    {
        readonly List<ICommand> _commands = new List<ICommand>();

        public event EventHandler CanExecuteChanged;

        public IList<ICommand> RegisteredCommands
        {
            get { lock (_commands) return _commands.ToList(); }
        }

        public virtual void RegisterCommand(ICommand command)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            if (command == this) throw new ArgumentException("A composite command cannot be registered with itself.");
            lock (_commands)
            {
                if (_commands.Contains(command)) throw new InvalidOperationException("The command is already registered.");
                _commands.Add(command);
            }
            command.CanExecuteChanged += OnRegisteredCanExecuteChanged;
            OnCanExecuteChanged();
        }

        public virtual void UnregisterCommand(ICommand command)
        {
            bool removed;
            lock (_commands) removed = _commands.Remove(command);
            if (!removed) return;
            command.CanExecuteChanged -= OnRegisteredCanExecuteChanged;
            OnCanExecuteChanged();
        }

        public virtual bool CanExecute(object parameter)
        {
            var commands = RegisteredCommands;
            return commands.Count > 0 && commands.All(c => c.CanExecute(parameter));
        }

        public virtual void Execute(object parameter)
        {
            foreach (var command in RegisteredCommands)
                command.Execute(parameter);
        }

        protected virtual void OnCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        void OnRegisteredCanExecuteChanged(object sender, EventArgs e) => OnCanExecuteChanged();
    }
}
