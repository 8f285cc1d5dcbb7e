// Stand-in for SciChart that draws nothing, written from the project's callers.
using System;
using System.Windows;
using System.Windows.Media;
using SciChart.Charting.Visuals.Events;

namespace SciChart.Charting.Visuals.Annotations
{
    /// <summary>An annotation of a surface.</summary>
    public interface IAnnotation
    {
    }

    /// <summary>Vertical line at X1; it is neither drawn nor dragged.</summary>
    public class VerticalLineAnnotation : FrameworkElement, IAnnotation
    {
        public IComparable? X1 { get; set; }

        public Brush? Stroke { get; set; }

        public double StrokeThickness { get; set; }

        public bool IsEditable { get; set; }

        public bool ShowLabel { get; set; }

        /// <summary>Never raised: nothing can drag the line. Handlers are not kept.</summary>
        public event EventHandler<AnnotationDragDeltaEventArgs>? DragDelta
        {
            add { }
            remove { }
        }
    }
}
