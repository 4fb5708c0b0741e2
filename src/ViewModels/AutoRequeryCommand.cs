using MvvmHelpers.Commands;
using System;
using System.Windows.Input;

namespace DordeRo.ViewModels
{
    public class AutoRequeryCommand : Command
    {
        public AutoRequeryCommand(Action execute, Func<bool> canExecute = null) : base(execute, canExecute)
        {
            if (canExecute != null)
            {
                // WPF's own requery moments re-evaluate canExecute. Without one, the command is
                // always enabled.
                CommandManager.RequerySuggested += (sender, e) =>
                {
                    RaiseCanExecuteChanged();
                };
            }
        }
    }
}
