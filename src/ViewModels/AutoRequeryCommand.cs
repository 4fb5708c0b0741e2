using MvvmHelpers.Commands;
using System;
using System.Windows.Input;

namespace DordeRo.ViewModels
{
    public class AutoRequeryCommand : Command
    {
        /// <summary>
        /// RequerySuggested holds its handlers weakly, so the command keeps its own alive.
        /// </summary>
        private readonly EventHandler requerySuggestedHandler;

        public AutoRequeryCommand(Action execute, Func<bool> canExecute = null) : base(execute, canExecute)
        {
            if (canExecute != null)
            {
                // WPF's own requery moments re-evaluate canExecute. Without one, the command is
                // always enabled.
                requerySuggestedHandler = (sender, e) =>
                {
                    RaiseCanExecuteChanged();
                };
                CommandManager.RequerySuggested += requerySuggestedHandler;
            }
        }
    }
}
