/*
 * Holds two pairs of unit options, bar or psi and Celsius or Fahrenheit, with exactly one option
 * of each pair true. Setting one option sets its partner to the opposite value through the
 * onChanged callback. The back-and-forth stops because SetProperty does not call onChanged when
 * the value is unchanged. For example, setting IsPsiEnabled to true sets IsBarEnabled to false,
 * which sets IsPsiEnabled to true again, and since it already is true, nothing more happens.
 */
using System.Diagnostics.CodeAnalysis;

namespace DordeRo.ViewModels
{
    public class SettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// The defaults are bar and Celsius; each partner field starts false to match.
        /// </summary>
        private bool _IsBarEnabled = true;
        private bool _IsPsiEnabled;
        private bool _IsCelsiusEnabled = true;
        private bool _IsFahrenheitEnabled;

        public SettingsViewModel(MainViewModel parent) : base(parent.DialogProvider)
        {
            Parent = parent;
        }

        public MainViewModel Parent { get; }

        public bool IsBarEnabled
        {
            get => _IsBarEnabled;
            set => SetProperty(ref _IsBarEnabled, value, onChanged: CoerceIsBarEnabled);
        }

        public bool IsPsiEnabled
        {
            get => _IsPsiEnabled;
            set => SetProperty(ref _IsPsiEnabled, value, onChanged: CoerceIsPsiEnabled);
        }

        public bool IsCelsiusEnabled
        {
            get => _IsCelsiusEnabled;
            set => SetProperty(ref _IsCelsiusEnabled, value, onChanged: CoerceIsCelsiusEnabled);
        }

        public bool IsFahrenheitEnabled
        {
            get => _IsFahrenheitEnabled;
            set => SetProperty(ref _IsFahrenheitEnabled, value, onChanged: CoerceIsFahrenheitEnabled);
        }
        private void CoerceIsBarEnabled()
        {
            IsPsiEnabled = !IsBarEnabled;
        }

        private void CoerceIsPsiEnabled()
        {
            IsBarEnabled = !IsPsiEnabled;
        }

        private void CoerceIsCelsiusEnabled()
        {
            IsFahrenheitEnabled = !IsCelsiusEnabled;
        }

        private void CoerceIsFahrenheitEnabled()
        {
            IsCelsiusEnabled = !IsFahrenheitEnabled;
        }
    }
}
