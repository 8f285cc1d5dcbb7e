// Stand-in for SciChart that draws nothing, written from the project's callers.
using System;

namespace SciChart.Data.Model
{
    /// <summary>A range of axis values.</summary>
    public interface IRange
    {
        IComparable Min { get; }

        IComparable Max { get; }
    }

    /// <summary>A range of times from Min to Max.</summary>
    public class DateRange : IRange
    {
        public DateRange(DateTime min, DateTime max)
        {
            Min = min;
            Max = max;
        }

        public DateTime Min { get; }

        public DateTime Max { get; }

        IComparable IRange.Min => Min;

        IComparable IRange.Max => Max;
    }
}
