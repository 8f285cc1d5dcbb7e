// Stand-in for SciChart that draws nothing, written from the project's callers.
using System.Windows;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals.Axes
{
    /// <summary>An axis of a surface.</summary>
    public interface IAxis
    {
        IRange? VisibleRange { get; }
    }

    /// <summary>Axis that holds its visible range and its limit.</summary>
    public abstract class AxisBase : FrameworkElement, IAxis
    {
        public static readonly DependencyProperty VisibleRangeProperty = DependencyProperty.Register(
            nameof(VisibleRange), typeof(IRange), typeof(AxisBase));

        public static readonly DependencyProperty VisibleRangeLimitProperty = DependencyProperty.Register(
            nameof(VisibleRangeLimit), typeof(IRange), typeof(AxisBase));

        public IRange? VisibleRange
        {
            get => (IRange?)GetValue(VisibleRangeProperty);
            set => SetValue(VisibleRangeProperty, value);
        }

        public IRange? VisibleRangeLimit
        {
            get => (IRange?)GetValue(VisibleRangeLimitProperty);
            set => SetValue(VisibleRangeLimitProperty, value);
        }
    }

    public class DateTimeAxis : AxisBase
    {
    }

    public class NumericAxis : AxisBase
    {
    }
}
