/*
 * Keeps a CycleDataPlotModel in step with the tool and the application settings. It watches the
 * tool view model, the tool status, the settings view model and the main view model. When a
 * relevant property changes, it only asks its UpdateTaskController for an update, and the
 * controller then runs one update at a time. Each update copies the current limits, unit choice
 * and active cycle into the model, and then rebuilds the model on the thread pool.
 * InitializeCycleDataPlotModel is public, so report exporters can set up their own plot models in
 * the same way.
 */
using DordeRo.ToolInterface;
using System.ComponentModel;
using System.Threading.Tasks;

namespace DordeRo.ViewModels
{
    public class CyclePlotViewModel : ViewModelBase
    {
        private readonly UpdateTaskController plotUpdateController;

        public CyclePlotViewModel(IxdalinToolViewModel parent) : base(parent.DialogProvider)
        {
            Parent = parent;

            PlotModel = new CycleDataPlotModel();

            Parent.PropertyChanged += IxdalinToolViewModel_PropertyChanged;
            Parent.Parent.SettingsViewModel.PropertyChanged += SettingsViewModel_PropertyChanged;
            Parent.Parent.PropertyChanged += MainViewModel_PropertyChanged;
            Parent.Model.ToolStatus.PropertyChanged += ToolStatus_PropertyChanged;

            // The first update is requested at once, so the plot is built as soon as the view
            // model exists.
            plotUpdateController = new UpdateTaskController(UpdatePlotAsync, ExceptionLogger.LogExceptionAsync);
            plotUpdateController.RequestUpdate();
        }

        public IxdalinToolViewModel Parent { get; }
        public CycleDataPlotModel PlotModel { get; }

        /// <summary>
        ///  Initializes the given <see cref="CycleDataPlotModel"/> with the settings
        /// </summary>
        /// <param name="plotModel"></param>
        public void InitializeCycleDataPlotModel(CycleDataPlotModel plotModel)
        {
            // Only the GPH variant shows a limit band; any other variant resets the limits to NaN,
            // which removes the band and lets the pressure axis scale itself.
            if (Parent.Model.ToolStatus.DeviceVariant == DeviceVariant.GPH)
            {
                plotModel.MinPressure = Parent.Model.ToolStatus.DesiredPressureLimitL;
                plotModel.MaxPressure = Parent.Model.ToolStatus.DesiredPressureLimitH;
            }
            else
            {
                plotModel.MinPressure = float.NaN;
                plotModel.MaxPressure = float.NaN;
            }
            plotModel.UsePsi = Parent.Parent.SettingsViewModel.IsPsiEnabled;
            plotModel.CycleData = Parent.ActiveCycleData;
        }

        private async Task UpdatePlotAsync()
        {
            // Settings are copied in before Task.Run, so the background rebuild reads only the
            // model's own properties.
            InitializeCycleDataPlotModel(PlotModel);
            // The rebuild is awaited, so the controller does not start another update until this
            // one has finished.
            await Task.Run(PlotModel.UpdatePlotModel);
        }

        private void ToolStatus_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ToolStatus.DesiredPressureLimitH):
                case nameof(ToolStatus.DesiredPressureLimitL):
                case nameof(ToolStatus.DeviceVariant):
                    plotUpdateController.RequestUpdate();
                    break;
            }
        }

        private void MainViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Axis titles and the chart title come from Translation, so a language change needs a
            // rebuild.
            if (e.PropertyName == nameof(MainViewModel.LanguageCode))
            {
                plotUpdateController.RequestUpdate();
            }
        }

        private void SettingsViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SettingsViewModel.IsPsiEnabled))
            {
                plotUpdateController.RequestUpdate();
            }
        }

        private void IxdalinToolViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IxdalinToolViewModel.ActiveCycleData))
            {
                plotUpdateController.RequestUpdate();
            }
        }
    }
}
