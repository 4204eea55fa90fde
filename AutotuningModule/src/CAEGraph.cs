/*
 * Subscribes to the view model named by DataContext and redraws in OnRender whenever the model,
 * its collection or the control size changes. SetGraph moves the PropertyChanged and
 * CollectionChanged handlers from the old model to the new one, and every event only calls
 * InvalidateVisual. OnRender draws the frame and zero line, then calls DrawSeries three times,
 * once per series.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AutotuningModule
{
    /// <summary>
    /// Command/actual/error chart of the AutotuningViewModel's GraphViewModel (taken from
    /// DataContext). Command and actual use the primary Y range, error the secondary one, over the
    /// visual X range; GraphType picks speed or position. Redraws when the source or a range
    /// changes.
    /// </summary>
    public class CAEGraph : UserControl
    {
        private CAEGraphViewModel _graph;

        public CAEGraph()
        {
            ClipToBounds = true;
            MinHeight = 150;
            // Any DataContext that is not an AutotuningViewModel yields null, which detaches the
            // old model and leaves only the empty frame.
            DataContextChanged += (s, e) => SetGraph((e.NewValue as AutotuningViewModel)?.GraphViewModel);
        }

        private void SetGraph(CAEGraphViewModel graph)
        {
            // Unhooking first stops events from a replaced model from redrawing this control.
            if (_graph != null)
            {
                _graph.PropertyChanged -= Graph_Changed;
                _graph.GraphSource.CollectionChanged -= Graph_Changed;
            }
            _graph = graph;
            if (_graph != null)
            {
                _graph.PropertyChanged += Graph_Changed;
                _graph.GraphSource.CollectionChanged += Graph_Changed;
            }
            InvalidateVisual();
        }

        /// <summary>
        /// One handler serves both events, since their delegate types take an EventArgs subtype.
        /// </summary>
        private void Graph_Changed(object sender, EventArgs e)
        {
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            var area = new Rect(RenderSize);
            dc.DrawRectangle(Brushes.White, new Pen(Brushes.Gray, 1), area);
            if (_graph == null || area.Width <= 0 || area.Height <= 0)
                return;
            // The mid-height line is zero, so positive values plot above it.
            dc.DrawLine(new Pen(Brushes.LightGray, 1), new Point(0, area.Height / 2), new Point(area.Width, area.Height / 2));

            bool speed = (_graph.GraphType == GraphTypes.Speed);
            // Clamping to at least 1 avoids division by zero; a maximum of 0 or below scales as 1.
            double primary = Math.Max(1, _graph.PrimaryYVisualRangeMax);
            double secondary = Math.Max(1, _graph.SecondaryYVisualRangeMax);
            DrawSeries(dc, area, item => speed ? item.SpeedCmd : item.PositionCmd, primary, new Pen(Brushes.RoyalBlue, _graph.LineStyleThicknessCmd));
            DrawSeries(dc, area, item => speed ? item.SpeedAct : item.PositionAct, primary, new Pen(Brushes.OrangeRed, _graph.LineStyleThicknessAct));
            DrawSeries(dc, area, item => speed ? item.SpeedErr : item.PositionErr, secondary, new Pen(Brushes.SeaGreen, 1));
        }

        private void DrawSeries(DrawingContext dc, Rect area, Func<CAEGraphItem, int> value, double range, Pen pen)
        {
            double xMin = _graph.PrimaryXVisualRangeMin;
            double xSpan = Math.Max(1, _graph.PrimaryXVisualRangeMax - xMin);
            var geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                bool first = true;
                foreach (CAEGraphItem item in _graph.GraphSource)
                {
                    // With xMin 0, xSpan 100 and width 200, argument 50 maps to x 100; with height
                    // 150 and range 1000, value 500 gives y 75 - 37.5 = 37.5.
                    var point = new Point((item.Argument - xMin) / xSpan * area.Width, area.Height / 2 - value(item) / range * area.Height / 2);
                    // An empty source produces an empty geometry, so nothing is stroked.
                    if (first)
                        ctx.BeginFigure(point, false, false);
                    else
                        ctx.LineTo(point, true, false);
                    first = false;
                }
            }
            dc.DrawGeometry(null, pen, geometry);
        }
    }
}
