// Stand-in for SciChart that draws nothing, written from the project's callers.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Data.Numerics;

namespace SciChart.Charting.Visuals.RenderableSeries
{
    /// <summary>A series shown on a surface.</summary>
    public interface IRenderableSeries
    {
        bool IsVisible { get; set; }
    }

    /// <summary>Holds a data series and its look; draws nothing.</summary>
    public abstract class BaseRenderableSeries : DependencyObject, IRenderableSeries
    {
        public IDataSeries? DataSeries { get; set; }

        public bool IsVisible { get; set; } = true;
    }

    public class FastLineRenderableSeries : BaseRenderableSeries
    {
        public Color Stroke { get; set; }

        public int StrokeThickness { get; set; }

        public bool AntiAliasing { get; set; }

        public ResamplingMode ResamplingMode { get; set; }

        public double[]? StrokeDashArray { get; set; }
    }

    public class XyScatterRenderableSeries : BaseRenderableSeries
    {
        public BasePointMarker? PointMarker { get; set; }
    }

    public class FastUniformHeatmapRenderableSeries : BaseRenderableSeries
    {
        public HeatmapColorPalette? ColorMap { get; set; }
    }

    /// <summary>Colours of a heatmap, from the lowest value (offset 0) to the highest (offset 1).</summary>
    public class HeatmapColorPalette
    {
        public ObservableCollection<GradientStop> GradientStops { get; set; } = new ObservableCollection<GradientStop>();
    }
}
