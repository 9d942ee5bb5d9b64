/*
 * An ICommand over a delegate and an optional condition. Execute checks the condition itself, so
 * it does nothing while CanExecute is false. DependsOn subscribes to each given object's
 * PropertyChanged, skipping nulls, and raises CanExecuteChanged on any change so bound controls
 * refresh. No handler is removed here, so the sources keep the command reachable.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Net.Shared.Property
{
    /// <summary>
    /// An ICommand whose CanExecute is asked again when a property it depends on changes.
    /// </summary>
    public class Command : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<bool> _canExecute;

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Wraps a parameterless action, dropping the command parameter.
        /// </summary>
        public Command(Action execute, Func<bool> canExecute = null) : this(o => execute(), canExecute)
        {
        }

        public Command(Action<object> execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute();

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
                _execute(parameter);
        }

        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        public Command DependsOn(params INotifyPropertyChanged[] properties)
        {
            foreach (var property in properties)
                if (property != null)
                    property.PropertyChanged += (s, e) => ChangeCanExecute();
            return this;
        }
    }
}
