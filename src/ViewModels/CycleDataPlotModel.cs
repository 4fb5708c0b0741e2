/*
 * Builds an OxyPlot chart of one cycle's pressure over time, with an optional shaded band between
 * a lower and an upper pressure limit. Callers first set CycleData, UsePsi and the two limits,
 * then call UpdatePlotModel. UpdatePlotModel clears the axes and series and rebuilds them in
 * order: the axes, then the band, then the pressure line. All pressures come in as bar and are
 * converted to psi only while the plot is built, so the stored properties never change unit.
 */
using DordeRo.ToolInterface;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace DordeRo.ViewModels
{
    public class CycleDataPlotModel : PlotModel
    {
        /// <summary>
        /// Axis keys tie each series to its axes; the band and the line share the pressure axis
        /// through PRESSURE_KEY.
        /// </summary>
        private const string PRESSURE_KEY = "Pressure";
        private const string TIME_KEY = "Time";
        private const string DUMMY_KEY = "Dummy";

        public CycleData? CycleData { get; set; }
        public bool UsePsi { get; set; }

        /// <summary>
        /// NaN means no limit: with either limit NaN no band is drawn, and with MaxPressure NaN the
        /// pressure axis picks its own maximum.
        /// </summary>
        public float MinPressure { get; set; } = float.NaN;
        public float MaxPressure { get; set; } = float.NaN;

        public void UpdatePlotModel()
        {
            // The rebuild can run on a worker thread, and OxyPlot reads Axes and Series under
            // SyncRoot while rendering, so clearing and refilling must happen under the same lock.
            lock (SyncRoot)
            {
                Axes.Clear();
                Series.Clear();

                Title = Translation.Instance.CycleData;

                UpdateAxes();
                UpdateArea();
                UpdateSeries();
            }

            // Invalidation happens after the lock is released, and does nothing when no view is
            // attached to this model.
            PlotView?.InvalidatePlot(updateData: true);
        }

        private void UpdateAxes()
        {
            var timeAxis = new LinearAxis
            {
                Minimum = 0,
                Title = $"{Translation.Instance.Time} [s]",
                MinorGridlineStyle = LineStyle.None,
                MajorGridlineStyle = LineStyle.None,
                Position = AxisPosition.Bottom,
                Key = TIME_KEY,
                TitleFontWeight = 700,
                IsPanEnabled = false,
                IsZoomEnabled = false,
            };

            // With no data the time axis still gets a fixed 0 to 10 s range, so an empty chart
            // keeps its scale.
            if (CycleData == null || CycleData.Points.Count == 0)
            {
                timeAxis.Maximum = 10;        // Default if there is no data
            }
            else
            {
                // The axis ends at the last point's time, so points out of time order would be cut
                // off at the right.
                timeAxis.Maximum = CycleData.Points[^1].Time;       // last point must have the highest time
            }

            string unit = UsePsi ? "psi" : "bar";
            var pressureAxis = new LinearAxis
            {
                Minimum = 0,
                Title = $"{Translation.Instance.Pressure} [{unit}]",
                MinorGridlineStyle = LineStyle.None,
                MajorGridlineStyle = LineStyle.None,
                Position = AxisPosition.Left,
                Key = PRESSURE_KEY,
                TitleFontWeight = 700,
                IsPanEnabled = false,
                IsZoomEnabled = false,
            };

            // The headroom is added after any unit conversion; for example, a 200 bar limit gives
            // an axis top of 210 bar.
            if (!float.IsNaN(MaxPressure))
            {
                pressureAxis.Maximum = ((UsePsi ? Converters.BarPsiConverter.ConvertBarToPsi(MaxPressure) : MaxPressure) * 1.05);       // 5 % Offset
            }

            Axes.Add(timeAxis);
            Axes.Add(pressureAxis);
        }

        private void UpdateArea()
        {
            float minPressure = MinPressure;
            float maxPressure = MaxPressure;

            // Both limits must be set; otherwise the dummy axis and the band are both skipped.
            if (float.IsNaN(minPressure) || float.IsNaN(maxPressure)) return;

            if ( UsePsi )
            {
                minPressure = Converters.BarPsiConverter.ConvertBarToPsi(minPressure);
                maxPressure = Converters.BarPsiConverter.ConvertBarToPsi(maxPressure);
            }

            // A hidden 0 to 1 axis lets the band cover the full plot width whatever range the time
            // axis has.
            var dummyXAxis = new LinearAxis // we need a dummy xaxis because the tracker definitions defines x-and y axis
            {
                IsAxisVisible = false,
                Position = AxisPosition.Bottom,
                Minimum = 0,
                Maximum = 1,
                Key = DUMMY_KEY,
            };

            // The area fills between Points (lower limit) and Points2 (upper limit).
            var areaSeries = new TrackerlessAreaSeries
            {
                XAxisKey = dummyXAxis.Key,
                YAxisKey = PRESSURE_KEY,
                Fill = OxyColor.FromAColor(50, OxyColors.Green)                 // 50 is 20 % of 255 and is the fill alpha
            };

            areaSeries.Points.Add(new DataPoint(0, minPressure));               // for MinPressure
            areaSeries.Points.Add(new DataPoint(1, minPressure));

            areaSeries.Points2.Add(new DataPoint(0, maxPressure));              // for MaxPressure
            areaSeries.Points2.Add(new DataPoint(1, maxPressure));

            Axes.Add(dummyXAxis);
            Series.Add(areaSeries);
        }

        private void UpdateSeries()
        {
            // Without cycle data only the axes and any band are drawn; an empty point list still
            // adds an empty line.
            if (CycleData == null) return;

            var series = new LineSeries
            {
                Color = OxyColors.DarkBlue,
                StrokeThickness = 2,
                XAxisKey = TIME_KEY,
                YAxisKey = PRESSURE_KEY,
                TrackerFormatString = "{1}: {2:g4}\n{3}: {4:g4}",
            };

            foreach (var point in CycleData.Points)
            {
                float p = point.Pressure;
                if (UsePsi) p = Converters.BarPsiConverter.ConvertBarToPsi(p);

                var dataPoint = new DataPoint(point.Time, p);
                series.Points.Add(dataPoint);
            }

            Series.Add(series);
        }

        /// <summary>
        /// AreaSeries w/o tracker
        /// </summary>
        private class TrackerlessAreaSeries : AreaSeries
        {
            // Disable the tracker with this method returning null
            public override TrackerHitResult? GetNearestPoint(ScreenPoint point, bool interpolate)
            {
                // With no hit reported on the band, hovering shows only the pressure line's
                // values.
                return null;
            }
        }
    }
}
