// Replacement for OxyPlot.Wpf's PlotView (OxyPlot.Wpf is not served here): shows its model as a
// bitmap rendered by PngExporter at the control's size. It offers no tracker, zoom or panning.
using System.Windows;
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    public class PlotView : FrameworkElement, IPlotView
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            nameof(Model), typeof(PlotModel), typeof(PlotView), new PropertyMetadata(null, OnModelChanged));

        public PlotModel? Model
        {
            get => (PlotModel?)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        public PlotModel? ActualModel => Model;

        Model? IView.ActualModel => Model;

        public IController? ActualController => null;

        public OxyRect ClientArea => new OxyRect(0, 0, ActualWidth, ActualHeight);

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (PlotView)d;
            ((IPlotModel?)e.OldValue)?.AttachPlotView(null);
            ((IPlotModel?)e.NewValue)?.AttachPlotView(view);
            view.InvalidatePlot();
        }

        /// <summary>
        /// May be called from any thread; the redraw is queued on the UI thread.
        /// </summary>
        public void InvalidatePlot(bool updateData = true)
        {
            Dispatcher.BeginInvoke(new System.Action(InvalidateVisual));
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            PlotModel? model = Model;
            if (model == null || ActualWidth < 1 || ActualHeight < 1) return;

            var exporter = new PngExporter { Width = (int)ActualWidth, Height = (int)ActualHeight };
            lock (model.SyncRoot)
            {
                drawingContext.DrawImage(exporter.ExportToBitmap(model), new Rect(0, 0, ActualWidth, ActualHeight));
            }
        }

        public void HideTracker() { }

        public void ShowTracker(TrackerHitResult trackerHitResult) { }

        public void SetClipboardText(string text) { }

        public void SetCursorType(CursorType cursorType) { }

        public void HideZoomRectangle() { }

        public void ShowZoomRectangle(OxyRect rectangle) { }
    }
}
