/*
 * Base class for view models: adds property-change support through ObservableObject and keeps the
 * dialog provider passed in by the parent.
 */
using DordeRo.DialogProvider;
using MvvmHelpers;

namespace DordeRo.ViewModels
{
    public abstract class ViewModelBase : ObservableObject
    {
        protected ViewModelBase(IDialogProvider dialogProvider)
        {
            DialogProvider = dialogProvider;
        }

        public IDialogProvider DialogProvider { get; }
    }
}
