// Stand-in for SciChart that draws nothing, written from the project's callers.
using System;
using System.Collections.Generic;

namespace SciChart.Charting.Model.DataSeries
{
    /// <summary>Data of a renderable series.</summary>
    public interface IDataSeries
    {
    }

    /// <summary>
    /// X and Y values in the order appended. With a FifoCapacity, the oldest points are dropped
    /// so that at most that many remain.
    /// </summary>
    public class XyDataSeries<TX, TY> : IDataSeries
    {
        private readonly List<TX> _xValues = new List<TX>();
        private readonly List<TY> _yValues = new List<TY>();

        public string? SeriesName { get; set; }

        /// <summary>Kept only; points are stored as appended either way.</summary>
        public bool AcceptsUnsortedData { get; set; }

        public int? FifoCapacity { get; set; }

        public int Count => _xValues.Count;

        public IList<TX> XValues => _xValues;

        public void Append(TX x, TY y)
        {
            _xValues.Add(x);
            _yValues.Add(y);
            DropBeyondFifoCapacity();
        }

        public void Append(IEnumerable<TX> x, IEnumerable<TY> y)
        {
            _xValues.AddRange(x);
            _yValues.AddRange(y);
            DropBeyondFifoCapacity();
        }

        public void Clear(bool releaseMemory)
        {
            _xValues.Clear();
            _yValues.Clear();
            if (releaseMemory)
            {
                _xValues.TrimExcess();
                _yValues.TrimExcess();
            }
        }

        /// <summary>Nothing is redrawn, so there is nothing to hold back; the result only ends the block.</summary>
        public IDisposable SuspendUpdates() => new UpdateSuspender();

        private void DropBeyondFifoCapacity()
        {
            if (FifoCapacity is int capacity && _xValues.Count > capacity)
            {
                int excess = _xValues.Count - capacity;
                _xValues.RemoveRange(0, excess);
                _yValues.RemoveRange(0, excess);
            }
        }

        private sealed class UpdateSuspender : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
