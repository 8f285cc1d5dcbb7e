// Stand-in for SciChart that draws nothing, written from the project's callers.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;

namespace SciChart.Charting.Visuals
{
    /// <summary>Base of the chart control.</summary>
    public class SciChartSurfaceBase : Control
    {
        /// <summary>Renders the control as it is laid out (no chart is drawn) to a 96 DPI bitmap.</summary>
        public BitmapSource ExportToBitmapSource()
        {
            var bitmap = new RenderTargetBitmap((int)ActualWidth, (int)ActualHeight, 96.0, 96.0, PixelFormats.Pbgra32);
            bitmap.Render(this);
            return bitmap;
        }
    }

    /// <summary>Chart control that holds its axes, modifier, series and annotations and draws none of them.</summary>
    public class SciChartSurface : SciChartSurfaceBase
    {
        public static readonly DependencyProperty XAxisProperty = DependencyProperty.Register(
            nameof(XAxis), typeof(IAxis), typeof(SciChartSurface), new PropertyMetadata(null, OnLogicalChildChanged));

        public static readonly DependencyProperty YAxisProperty = DependencyProperty.Register(
            nameof(YAxis), typeof(IAxis), typeof(SciChartSurface), new PropertyMetadata(null, OnLogicalChildChanged));

        public static readonly DependencyProperty ChartModifierProperty = DependencyProperty.Register(
            nameof(ChartModifier), typeof(IChartModifier), typeof(SciChartSurface), new PropertyMetadata(null, OnLogicalChildChanged));

        public static readonly DependencyProperty RenderableSeriesProperty = DependencyProperty.Register(
            nameof(RenderableSeries), typeof(ObservableCollection<IRenderableSeries>), typeof(SciChartSurface));

        public static readonly DependencyProperty AnnotationsProperty = DependencyProperty.Register(
            nameof(Annotations), typeof(ObservableCollection<IAnnotation>), typeof(SciChartSurface));

        public SciChartSurface()
        {
            RenderableSeries = new ObservableCollection<IRenderableSeries>();
            Annotations = new ObservableCollection<IAnnotation>();
        }

        /// <summary>Takes no licence key: the stand-in has nothing to license.</summary>
        public static void SetRuntimeLicenseKey(string key)
        {
        }

        public IAxis? XAxis
        {
            get => (IAxis?)GetValue(XAxisProperty);
            set => SetValue(XAxisProperty, value);
        }

        public IAxis? YAxis
        {
            get => (IAxis?)GetValue(YAxisProperty);
            set => SetValue(YAxisProperty, value);
        }

        public IChartModifier? ChartModifier
        {
            get => (IChartModifier?)GetValue(ChartModifierProperty);
            set => SetValue(ChartModifierProperty, value);
        }

        public ObservableCollection<IRenderableSeries> RenderableSeries
        {
            get => (ObservableCollection<IRenderableSeries>)GetValue(RenderableSeriesProperty);
            set => SetValue(RenderableSeriesProperty, value);
        }

        public ObservableCollection<IAnnotation> Annotations
        {
            get => (ObservableCollection<IAnnotation>)GetValue(AnnotationsProperty);
            set => SetValue(AnnotationsProperty, value);
        }

        /// <summary>Nothing is drawn, so there is no Y range to fit.</summary>
        public void ZoomExtentsY()
        {
        }

        /// <summary>
        /// Axes and the modifier become logical children, so bindings on them (such as an axis
        /// VisibleRange) see the surface's DataContext.
        /// </summary>
        private static void OnLogicalChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var surface = (SciChartSurface)d;
            if (e.OldValue != null) surface.RemoveLogicalChild(e.OldValue);
            if (e.NewValue != null) surface.AddLogicalChild(e.NewValue);
        }
    }

    /// <summary>Tooltip container, named as a style target; never shown.</summary>
    public class TooltipControl : ContentControl
    {
    }
}
