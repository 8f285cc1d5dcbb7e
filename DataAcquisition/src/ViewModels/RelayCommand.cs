/*
 * Wraps actions as WPF ICommand objects for view model bindings. RelayCommand<T> holds the action
 * and an optional predicate, and converts the untyped command parameter to T before calling
 * either. The parameterless RelayCommand adapts its delegates into that form by ignoring the
 * parameter.
 */
using System;
using System.Windows.Input;

namespace DataAcquisition.ViewModels
{
    /// <summary>
    /// Command over a parameterless action. CanExecuteChanged fires on RaiseCanExecuteChanged and whenever
    /// WPF requeries commands (CommandManager.RequerySuggested).
    /// </summary>
    public class RelayCommand : RelayCommand<object?>
    {
        public RelayCommand(Action execute, Func<bool>? canExecute = null)
            : base(_ => execute(), canExecute == null ? null : _ => canExecute())
        {
            // The base constructor receives a non-null wrapping lambda even when execute is null,
            // so this check is the one that rejects a null action.
            if (execute == null) throw new ArgumentNullException(nameof(execute));
        }
    }

    /// <summary>
    /// Command over an action that takes the command parameter as <typeparamref name="T"/>.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool>? _canExecute;
        private EventHandler? _canExecuteChanged;

        public RelayCommand(Action<T> execute, Func<T, bool>? canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler? CanExecuteChanged
        {
            add { _canExecuteChanged += value; CommandManager.RequerySuggested += value; }
            remove { _canExecuteChanged -= value; CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object? parameter) => _canExecute == null || _canExecute(Convert(parameter));

        public void Execute(object? parameter) => _execute(Convert(parameter));

        public void RaiseCanExecuteChanged() => _canExecuteChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// A parameter of another type, or null, becomes default(T): for T = int, a string "5"
        /// gives 0.
        /// </summary>
        private static T Convert(object? parameter) => parameter is T value ? value : default!;
    }
}
