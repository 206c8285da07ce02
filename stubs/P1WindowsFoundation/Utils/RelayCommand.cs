// Replaces P1WindowsFoundation.Utils.RelayCommand (the maker's WPF foundation, not here): a command
// that runs the given action, enabled while the given predicate (if any) holds; its
// CanExecuteChanged follows WPF's CommandManager, and RaiseCanExecuteChanged asks every command to
// check again.
using System;
using System.Windows.Input;

namespace P1WindowsFoundation.Utils;

public class RelayCommand : ICommand
{
    private readonly Action<object> _execute;
    private readonly Predicate<object> _canExecute;

    public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute;
    }

    public event EventHandler CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    public static void RaiseCanExecuteChanged() => CommandManager.InvalidateRequerySuggested();

    public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;

    public void Execute(object parameter) => _execute(parameter);
}
