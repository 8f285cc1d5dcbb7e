// Stand-in for SciChart that draws nothing, written from the project's callers.
using System.Windows;
using System.Windows.Media;

namespace SciChart.Charting.Visuals.PointMarkers
{
    /// <summary>Marker drawn at each point of a series (here: not drawn); Width and Height give its size.</summary>
    public abstract class BasePointMarker : FrameworkElement
    {
        public Color Fill { get; set; }

        public Color Stroke { get; set; }

        public double StrokeThickness { get; set; }
    }

    public class EllipsePointMarker : BasePointMarker
    {
    }
}
