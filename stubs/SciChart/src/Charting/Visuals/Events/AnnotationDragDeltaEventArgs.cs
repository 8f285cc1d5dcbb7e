// Stand-in for SciChart that draws nothing, written from the project's callers.
using System;

namespace SciChart.Charting.Visuals.Events
{
    /// <summary>Arguments of an annotation drag.</summary>
    public class AnnotationDragDeltaEventArgs : EventArgs
    {
    }
}
