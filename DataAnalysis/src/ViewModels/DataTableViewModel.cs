using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DataAcquisition.Helpers;
using DataAcquisition.ViewModels;
using DataAnalysis.Services;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.RenderableSeries;

namespace DataAnalysis.ViewModels
{
    /// <summary>
    /// Holds request parameters for a plot from the table selection.
    /// </summary>
    public class PlotRequestedEventArgs : EventArgs
    {
        /// <summary>
        /// Timestamps of the first and last selected rows, inclusive.
        /// </summary>
        public DateTime Start { get; set; }
        public DateTime End { get; set; }

        /// <summary>
        /// Channel names to plot (column headers selected together with timestamp).
        /// When null or empty, all channels are plotted.
        /// </summary>
        public string[] ChannelNames { get; set; }
    }

    /// <summary>
    /// ViewModel powering the Data Table tab for DataAnalysis.
    /// </summary>
    public class DataTableViewModel : BaseViewModel
    {
        /// <summary>
        /// Reference time axis; its Count defines which row indices are valid in GetRowData and the
        /// selection checks.
        /// </summary>
        private List<DateTime> _timestamps;
        /// <summary>
        /// One list per data column, parallel to _channelNames; lists may be shorter than
        /// _timestamps when a channel had fewer samples than the reference.
        /// </summary>
        private List<double>[] _channelValues;
        private string[] _channelNames;

        // ------------------------------------------------------------------
        // Public observable properties
        // ------------------------------------------------------------------

        /// <summary>
        /// Headers for each column: first is "Timestamp", the rest are channel display names.
        /// </summary>
        public string[] ColumnHeaders
        {
            // Index 0 is always "Timestamp"; index c + 1 is data channel c, which is why selection
            // column indices are 1-based.
            get => _columnHeaders;
            private set => SetProperty(ref _columnHeaders, value);
        }

        /// <summary>Number of data rows loaded (virtual rows - no grid rows committed).</summary>
        public int RowCount
        {
            get => _rowCount;
            private set => SetProperty(ref _rowCount, value);
        }

        /// <summary>True when data is loaded and ready to display.</summary>
        public bool HasData
        {
            get => _hasData;
            private set => SetProperty(ref _hasData, value);
        }

        /// <summary>True when at least one row is selected.</summary>
        public bool HasSelection
        {
            get => _hasSelection;
            private set => SetProperty(ref _hasSelection, value);
        }

        /// <summary>Human readable description of the selected row range.</summary>
        public string SelectionInfo
        {
            get => _selectionInfo;
            private set => SetProperty(ref _selectionInfo, value);
        }

        /// <summary>True when the embedded chart panel is visible (after Plot Selection).</summary>
        public bool IsChartVisible
        {
            get => _isChartVisible;
            private set => SetProperty(ref _isChartVisible, value);
        }

        /// <summary>True while a prefetch request is in flight to load more rows.</summary>
        public bool IsLoadingMore
        {
            get => _isLoadingMore;
            private set => SetProperty(ref _isLoadingMore, value);
        }

        /// <summary>
        /// Human readable note shown when the table holds fewer rows than the file
        /// contains (row cap or scroll-prefetch pause). Empty when data is complete.
        /// </summary>
        public string LoadedRowsInfo
        {
            get
            {
                // Empty before any load, so no row note is shown on an empty table.
                if (!_hasData)
                    return string.Empty;
                if (_isLoadingMore)
                    return string.Format("Loading…  ({0:N0} / {1:N0} rows)", _loadedSamples, _totalSamplesInFile);
                // The cap message takes precedence over "scroll to load more" once 1,000,000 rows
                // are held and the file has more.
                if (_loadedSamples >= MaxTableRows && _totalSamplesInFile > MaxTableRows)
                    return string.Format("{0:N0} rows loaded (cap — export CSV/Excel for full data)", _loadedSamples);
                if (_totalSamplesInFile > _loadedSamples)
                    return string.Format("{0:N0} / {1:N0} rows — scroll to load more", _loadedSamples, _totalSamplesInFile);
                return string.Empty;
            }
        }

        /// <summary>
        /// Callback invoked when the Data tab needs more rows starting at the given
        /// 0-based index; the handler is expected to call AppendChunk() with the result.
        /// Setting this enables the prefetch.
        /// </summary>
        public Action<long> RequestMoreRows { get; set; }

        /// <summary>Earliest timestamp in the currently-loaded table (DateTime.MinValue if no data).</summary>
        public DateTime FileStartTime => (_timestamps != null && _timestamps.Count > 0) ? _timestamps[0] : DateTime.MinValue;

        /// <summary>
        /// Provider that returns a BitmapSource snapshot of the embedded chart.
        /// Set by the view to allow export to capture the chart content.
        /// </summary>
        public Func<BitmapSource> CaptureSelectionChartSource { get; set; }

        /// <summary>Series bound to the embedded mini-chart that appears after Plot Selection.</summary>
        public ObservableCollection<IRenderableSeries> SelectionSeries { get; } = new ObservableCollection<IRenderableSeries>();

        /// <summary>
        /// Plot is gated by CanPlotSelection; requery is forced after every load, append and
        /// selection change because RelayCommand cannot observe these fields.
        /// </summary>
        public ICommand PlotSelectionCommand { get; private set; }
        public ICommand CloseChartCommand { get; private set; }

        // ------------------------------------------------------------------
        // Events
        // ------------------------------------------------------------------

        /// <summary>Raised when the user requests Plot Selection.</summary>
        public event EventHandler<PlotRequestedEventArgs> PlotRequested;

        // ------------------------------------------------------------------
        // Backing fields
        // ------------------------------------------------------------------
        private string[] _columnHeaders;
        private int _rowCount;
        private bool _hasData, _hasSelection;
        private string _selectionInfo = string.Empty;
        private int _selectedStart = -1;
        private int _selectedEnd = -1;
        private int[] _selectedColumns;
        private bool _isChartVisible;

        /// <summary>
        /// Total samples available in the source file(s). Used to gate prefetching:
        /// once _loadedSamples >= _totalSamplesInFile, no more requests are issued.
        /// </summary>
        private long _totalSamplesInFile;

        /// <summary>
        /// Number of rows currently loaded in the ViewModel. May be smaller than
        /// _totalSamplesInFile if the row cap was reached or a prefetch is pending.
        /// </summary>
        private long _loadedSamples;

        /// <summary>
        /// Prevents a second RequestMoreRows while one is outstanding; cleared by AppendChunk,
        /// CancelLoading, LoadData and Clear.
        /// </summary>
        private bool _isLoadingMore;

        /// <summary>
        /// Hard cap on rows held for the Data tab (memory/UI safety).
        /// </summary>
        private const int MaxTableRows = 1000000;

        /// <summary>
        /// The Data tab asks for the next chunk when the user scrolls within this many
        /// rows of the currently-loaded end. Keeps the prefetch ahead of the scroll.
        /// </summary>
        private const int PrefetchThreshold = 3000;

        // ------------------------------------------------------------------
        // Constructor
        // ------------------------------------------------------------------
        public DataTableViewModel()
        {
            PlotSelectionCommand = new RelayCommand(ExecutePlotSelection, CanPlotSelection);
            CloseChartCommand = new RelayCommand(ExecuteCloseChart);
        }

        // ------------------------------------------------------------------
        // Public methods
        // ------------------------------------------------------------------

        /// <summary>
        /// Populates the table with data loaded from a DAQ or converted TDMS file.
        /// Uses the timestamps of the longest data channel as the time axis.
        /// </summary>
        public void LoadData(IEnumerable<TdmsChannelData> channels)
        {
            // Collect non-empty data channels (exclude the synthetic Timestamp channel)
            var dataChannels = new List<TdmsChannelData>();
            // Throws if channels is null, unlike AppendChunk which tolerates a null argument.
            foreach (var ch in channels)
            {
                if (ch == null || ch.Values == null || ch.Values.Length == 0)
                    continue;
                // Channels with values but no timestamps are skipped because every row needs a
                // time from some channel.
                if (ch.Timestamps == null || ch.Timestamps.Length == 0)
                    continue;

                // Skip channels that are marked as Timestamp
                if (ch.ChannelInfo != null && ch.ChannelInfo.IsTimestamp)
                    continue;

                dataChannels.Add(ch);
            }

            if (dataChannels.Count == 0)
            {
                Clear();
                return;
            }

            // Pick a reference timestamp axis – use the data channel with the most rows
            int refCount = 0;
            int refIdx = 0;
            for (int i = 0; i < dataChannels.Count; i++)
            {
                // Usable length is the shorter of values and timestamps, so mismatched arrays
                // never index past either.
                int n = Math.Min(dataChannels[i].Values.Length, dataChannels[i].Timestamps.Length);
                if (n > refCount)
                {
                    refCount = n;
                    refIdx = i;
                }
            }

            // Cannot be reached once the checks above pass, but keeps a zero-row table from being
            // marked as loaded.
            if (refCount <= 0)
            {
                Clear();
                return;
            }

            // Remember the true number of samples in the file so the Data tab can tell
            // whether it is showing a complete view or just the first chunk (and so
            // prefetch can stop cleanly).
            _totalSamplesInFile = 0;
            for (int i = 0; i < dataChannels.Count; i++)
            {
                if (dataChannels[i].TotalSamples > _totalSamplesInFile)
                    _totalSamplesInFile = dataChannels[i].TotalSamples;
            }
            // Capacity hint only: the lists are pre-sized for the full expected table (up to the
            // cap) so later appends avoid regrowth; a first chunk larger than the total still
            // fits.
            int rows = (int)Math.Min(_totalSamplesInFile, MaxTableRows);
            if (rows < refCount) rows = refCount;

            _channelNames = new string[dataChannels.Count];
            _channelValues = new List<double>[dataChannels.Count];

            // Build column headers: "Timestamp" + channel names
            var headers = new string[dataChannels.Count + 1];
            headers[0] = "Timestamp";

            for (int c = 0; c < dataChannels.Count; c++)
            {
                var ch = dataChannels[c];
                // ChannelName, not DisplayName, is stored because AppendChunk matches incoming
                // chunks by ChannelName.
                _channelNames[c] = ch.ChannelInfo != null ? ch.ChannelInfo.ChannelName : "Ch" + c;

                var vals = new List<double>(rows);
                // All values are copied even when longer than refCount's timestamp count, so a
                // channel list can briefly exceed _timestamps; GetRowData only reads rows below
                // _timestamps.Count.
                vals.AddRange(ch.Values);
                _channelValues[c] = vals;

                headers[c + 1] = _channelNames[c];
            }

            // Build timestamp list from reference channel
            var refTimestamps = new List<DateTime>(rows);
            refTimestamps.AddRange(dataChannels[refIdx].Timestamps);

            _timestamps = refTimestamps;
            // Loaded count is the reference channel's usable length, which is the start index
            // passed to the next RequestMoreRows.
            _loadedSamples = refCount;

            ColumnHeaders = headers;
            RowCount = refCount;
            HasData = true;
            IsLoadingMore = false;

            // Selection state is cleared on fresh load
            _selectedStart = -1;
            _selectedEnd = -1;
            _selectedColumns = null;
            HasSelection = false;
            SelectionInfo = string.Empty;

            IsChartVisible = false;
            SelectionSeries.Clear();

            OnPropertyChanged(nameof(FileStartTime));
            OnPropertyChanged(nameof(LoadedRowsInfo));
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Appends a chunk of more rows onto the existing table without losing the
        /// user's scroll position (so they can keep paging ahead).
        /// </summary>
        public void AppendChunk(IEnumerable<TdmsChannelData> chunks)
        {
            // A chunk arriving after Clear or before any load is discarded, but the loading flag
            // is still released so prefetch is not stuck.
            if (chunks == null || _timestamps == null || _channelValues == null)
            {
                IsLoadingMore = false;
                return;
            }

            // Restrict new chunks to the channels we already have, in matching order.
            var newDataChannels = new List<TdmsChannelData>();
            // Unlike LoadData, timestamp channels are not excluded here; they simply match no
            // stored channel name.
            foreach (var ch in chunks)
            {
                if (ch == null || ch.Values == null || ch.Values.Length == 0)
                    continue;
                if (ch.Timestamps == null || ch.Timestamps.Length == 0)
                    continue;
                newDataChannels.Add(ch);
            }
            if (newDataChannels.Count == 0)
            {
                IsLoadingMore = false;
                OnPropertyChanged(nameof(LoadedRowsInfo));
                return;
            }

            // Pick reference axis = the channel with most rows in this chunk.
            int refCount = 0;
            TdmsChannelData refChannel = null;
            foreach (var ch in newDataChannels)
            {
                int n = Math.Min(ch.Values.Length, ch.Timestamps.Length);
                if (n > refCount)
                {
                    refCount = n;
                    refChannel = ch;
                }
            }
            if (refCount <= 0)
            {
                IsLoadingMore = false;
                OnPropertyChanged(nameof(LoadedRowsInfo));
                return;
            }

            // Capped by MaxTableRows so memory stays bounded.
            long remainingSpace = MaxTableRows - _loadedSamples;
            if (remainingSpace <= 0)
            {
                IsLoadingMore = false;
                OnPropertyChanged(nameof(LoadedRowsInfo));
                return;
            }

            int appendRows = (int)Math.Min(refCount, remainingSpace);

            // Append timestamps from the reference channel
            for (int i = 0; i < appendRows; i++)
                _timestamps.Add(refChannel.Timestamps[i]);

            // Append values per channel; channels missing from the chunk or shorter
            // than the reference are padded with 0.
            for (int c = 0; c < _channelNames.Length; c++)
            {
                // Find the matching channel (by name) in this chunk
                TdmsChannelData matched = null;
                foreach (var ncd in newDataChannels)
                {
                    // A chunk channel with no ChannelInfo can supply the time axis but never
                    // values.
                    if (ncd.ChannelInfo != null && string.Equals(ncd.ChannelInfo.ChannelName, _channelNames[c], StringComparison.OrdinalIgnoreCase))
                    {
                        matched = ncd;
                        break;
                    }
                }

                // A column left shorter than the time axis by the first load is padded up to it
                // first, so the chunk's values land at their timestamps' rows.
                while (_channelValues[c].Count < _timestamps.Count - appendRows)
                    _channelValues[c].Add(0.0);

                for (int i = 0; i < appendRows; i++)
                {
                    // Missing channels or short chunks are padded with 0.0 so every column keeps
                    // the same row count as the timestamps.
                    double v = (matched != null && i < matched.Values.Length) ? matched.Values[i] : 0.0;
                    _channelValues[c].Add(v);
                }
            }

            _loadedSamples += appendRows;

            // Refresh the view. RowCount tells the DataGrid to re-size.
            IsLoadingMore = false;
            // The DataGrid row count is raised after the data lists have grown, so new indices are
            // always readable.
            RowCount = (int)Math.Min(_loadedSamples, int.MaxValue);
            OnPropertyChanged(nameof(LoadedRowsInfo));
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Cancels a prefetch, e.g. if the loader was unable to deliver more data.
        /// Clears IsLoadingMore so the next scroll event can try again.
        /// </summary>
        public void CancelLoading()
        {
            IsLoadingMore = false;
            OnPropertyChanged(nameof(LoadedRowsInfo));
        }

        /// <summary>Resets the table to empty state.</summary>
        public void Clear()
        {
            _timestamps = null;
            _channelValues = null;
            _channelNames = null;
            _totalSamplesInFile = 0;
            _loadedSamples = 0;

            ColumnHeaders = null;
            RowCount = 0;
            HasData = false;
            HasSelection = false;
            SelectionInfo = string.Empty;

            _selectedStart = -1;
            _selectedEnd = -1;
            _selectedColumns = null;

            IsChartVisible = false;
            IsLoadingMore = false;
            SelectionSeries.Clear();

            OnPropertyChanged(nameof(LoadedRowsInfo));
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Returns an array of string cells for the requested row: col[0] = Timestamp,
        /// col[1..n] = channel values.  Returns null when rowIndex is out of range.
        ///
        /// This is also the prefetch trigger. When the requested row is within
        /// PrefetchThreshold rows of the currently-loaded end, and the file has
        /// more samples waiting, and RequestMoreRows is wired, IsLoadingMore is set and
        /// RequestMoreRows is invoked.
        /// </summary>
        public string[] GetRowData(int rowIndex)
        {
            // Returns null both before any load and for indices outside the loaded rows.
            if (_timestamps == null || _channelValues == null)
                return null;

            if (rowIndex < 0 || rowIndex >= _timestamps.Count)
                return null;

            // Prefetch ahead of the user: if they're within PrefetchThreshold of the
            // end of the currently-loaded rows, request the next chunk now so the
            // append can land before they reach the wall.
            if (!_isLoadingMore &&
                RequestMoreRows != null &&
                _loadedSamples < _totalSamplesInFile &&
                _loadedSamples < MaxTableRows &&
                rowIndex >= _timestamps.Count - PrefetchThreshold)
            {
                IsLoadingMore = true;
                OnPropertyChanged(nameof(LoadedRowsInfo));
                // The flag is set before invoking, so a handler that calls AppendChunk
                // synchronously still ends with IsLoadingMore cleared.
                RequestMoreRows?.Invoke(_loadedSamples);
            }

            int colCount = _channelValues.Length + 1; // +1 for Timestamp
            var cells = new string[colCount];

            // Only the time of day is shown; the date part is dropped from table cells.
            cells[0] = _timestamps[rowIndex].ToString("HH:mm:ss.fff");

            for (int c = 0; c < _channelValues.Length; c++)
            {
                var vals = _channelValues[c];
                // Columns shorter than the time axis show empty cells instead of throwing.
                cells[c + 1] = (vals != null && rowIndex < vals.Count)
                    ? vals[rowIndex].ToString("G6")
                    : string.Empty;
            }

            return cells;
        }

        /// <summary>
        /// Called by the view when the user's selection changes.
        /// </summary>
        /// <param name="startRow">0-based row index (-1 = none)</param>
        /// <param name="endRow">0-based row index (-1 = none)</param>
        /// <param name="columnIndices">1-based column indices (1 = first channel); empty = full row</param>
        public void OnSelectionChanged(int startRow, int endRow, int[] columnIndices)
        {
            // Start and end may come in either order from a drag; they are normalised so lo <= hi.
            int lo = Math.Min(startRow, endRow);
            int hi = Math.Max(startRow, endRow);

            _selectedStart = lo;
            _selectedEnd = hi;
            // An empty column array is stored as null, which later means all channels.
            _selectedColumns = (columnIndices != null && columnIndices.Length > 0) ? columnIndices : null;
            // A selection counts only when the lower index is non-negative, so (-1, -1) clears it.
            HasSelection = lo >= 0;

            string channelHint = BuildChannelHint(_selectedColumns);

            if (lo == hi && lo >= 0)
            {
                SelectionInfo = String.Format("Row {0:N0}{1}", lo + 1, channelHint);
            }
            else if (HasSelection && _timestamps != null && lo < _timestamps.Count && hi < _timestamps.Count)
            {
                double secs = (_timestamps[hi] - _timestamps[lo]).TotalSeconds;
                SelectionInfo = string.Format("Rows {0:N0}-{1:N0}  ({2:F3} s){3}", lo + 1, hi + 1, secs, channelHint);
            }
            else
            {
                SelectionInfo = string.Empty;
            }

            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        // ------------------------------------------------------------------
        // Private helpers
        // ------------------------------------------------------------------

        private string BuildChannelHint(int[] columnIndices)
        {
            if (columnIndices == null || columnIndices.Length == 0 || _channelNames == null)
                return string.Empty;

            var names = new List<string>();
            foreach (int c in columnIndices)
            {
                // Column indices are 1-based because column 0 is Timestamp; selecting only the
                // Timestamp column maps to no channel and therefore all channels.
                int datIdx = c - 1;
                if (datIdx >= 0 && datIdx < _channelNames.Length)
                    names.Add(_channelNames[datIdx]);
            }

            return names.Count > 0 ? string.Format("  [{0}]", string.Join(", ", names)) : string.Empty;
        }

        private bool CanPlotSelection()
        {
            return HasData && HasSelection && _timestamps != null && _selectedStart >= 0 && _selectedEnd >= 0 && _selectedStart < _timestamps.Count && _selectedEnd < _timestamps.Count;
        }

        private void ExecutePlotSelection()
        {
            // Re-checked because the command may be invoked without a fresh CanExecute query.
            if (!CanPlotSelection()) return;

            int lo = Math.Min(_selectedStart, _selectedEnd);
            int hi = Math.Max(_selectedStart, _selectedEnd);

            string[] channelNames = null;
            if (_selectedColumns != null && _selectedColumns.Length > 0 && _channelNames != null)
            {
                var names = new List<string>();
                foreach (int c in _selectedColumns)
                {
                    int datIdx = c - 1;
                    if (datIdx >= 0 && datIdx < _channelNames.Length)
                        names.Add(_channelNames[datIdx]);
                }
                if (names.Count > 0) channelNames = names.ToArray();
            }

            // Subscribers receive the timestamps of the range, not row indices; null ChannelNames
            // means plot every channel.
            PlotRequested?.Invoke(this, new PlotRequestedEventArgs
            {
                Start = _timestamps[lo],
                End = _timestamps[hi],
                ChannelNames = channelNames
            });

            BuildEmbeddedChart(lo, hi);
            IsChartVisible = true;
        }

        private void ExecuteCloseChart()
        {
            IsChartVisible = false;
            SelectionSeries.Clear();
        }

        /// <summary>
        /// Builds line series for the selected row range and selected channels,
        /// then exposes them on SelectionSeries for the embedded chart.
        /// </summary>
        private void BuildEmbeddedChart(int loRow, int hiRow)
        {
            SelectionSeries.Clear();
            if (_timestamps == null || _channelValues == null) return;

            int lo = Math.Max(0, loRow);
            // The end row is clamped to the loaded rows so a stale selection still plots what
            // exists.
            int hi = Math.Min(hiRow, _timestamps.Count - 1);
            if (lo > hi) return;

            var channelIndices = new List<int>();
            if (_selectedColumns != null && _selectedColumns.Length > 0)
            {
                foreach (int c in _selectedColumns)
                {
                    int datIdx = c - 1;
                    if (datIdx >= 0 && datIdx < _channelValues.Length) channelIndices.Add(datIdx);
                }
            }
            // If no selected column maps to a channel, every channel is plotted, matching the null
            // ChannelNames sent in PlotRequested.
            if (channelIndices.Count == 0)
                for (int i = 0; i < _channelValues.Length; i++) channelIndices.Add(i);

            int colorIdx = 0;
            foreach (int dci in channelIndices)
            {
                var values = _channelValues[dci];
                if (values == null) continue;

                string sName = _channelNames != null && dci < _channelNames.Length
                    ? _channelNames[dci]
                    : "Ch" + dci;

                // Unsorted X is rejected, so the reference timestamps must be ascending for the
                // plot to build.
                var xySeries = new XyDataSeries<DateTime, double> { SeriesName = sName, AcceptsUnsortedData = false };
                using (xySeries.SuspendUpdates())
                {
                    for (int r = lo; r <= hi; r++)
                    {
                        if (r >= _timestamps.Count) break;
                        // Stops at the shorter of the time axis and the channel so each point has
                        // both an X and a Y.
                        if (r >= values.Count) break;
                        xySeries.Append(_timestamps[r], values[r]);
                    }
                }

                // Colours cycle through the eight entries, so a ninth channel reuses the first
                // colour.
                Color color = SeriesColors[colorIdx % SeriesColors.Length];
                colorIdx++;
                SelectionSeries.Add(new FastLineRenderableSeries
                {
                    DataSeries = xySeries,
                    Stroke = color,
                    StrokeThickness = 2,
                    AntiAliasing = true
                });
            }
        }

        private static readonly Color[] SeriesColors = new Color[]
        {
            Color.FromRgb(0x00, 0xB4, 0xFF),
            Color.FromRgb(0xFF, 0x57, 0x22),
            Color.FromRgb(0x4C, 0xAF, 0x50),
            Color.FromRgb(0xFF, 0xC1, 0x07),
            Color.FromRgb(0x9C, 0x27, 0xB0),
            Color.FromRgb(0xE9, 0x1E, 0x63),
            Color.FromRgb(0x00, 0x96, 0x88),
            Color.FromRgb(0x60, 0x7D, 0x8B),
        };
    }
}
