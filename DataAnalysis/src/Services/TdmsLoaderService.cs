/*
 * Opens a TDMS file through the NationalInstruments.Tdms library, catalogs its groups and channels
 * with unit, sample rate and a timestamp flag, and reads a channel's samples on demand. LoadFile
 * must run first: the open TdmsFile and the catalog live in fields that LoadChannelData,
 * FindChannel and CloseFile depend on, and loading a new file closes the previous one.
 * LoadChannelData converts samples to doubles in chunks and builds a parallel timestamp array. Its
 * start time comes from the channel's waveform properties, falling back to the file start time and
 * finally to the current clock. LoadChannelDataRange and the async wrapper both build on
 * LoadChannelData, and Dispose closes the file at most once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using NationalInstruments.Tdms;
using DataAcquisition.Helpers;

namespace DataAnalysis.Services
{
    /// <summary>
    /// Represents channel metadata from a TDMS file.
    /// </summary>
    public class TdmsChannelInfo
    {
        public string GroupName { get; set; }
        public string ChannelName { get; set; }
        /// <summary>
        /// This is the sample count reported for the channel when the catalog was built.
        /// LoadChannelData reads the count again from the file.
        /// </summary>
        public long DataCount { get; set; }
        public string Unit { get; set; }
        public double SampleRate { get; set; }  // Hz, 0 if unknown
        /// <summary>
        /// Set when the name matches a known time-channel name or the first sample is a DateTime;
        /// see IsTimestampChannel.
        /// </summary>
        public bool IsTimestamp { get; set; }

        /// <summary>
        /// Display name for combo box (e.g., "Group / Channel").
        /// </summary>
        public string DisplayName
        {
            get
            {
                // An empty group name shows only the channel, for example "Ch1"; otherwise the
                // result looks like "G1 / Ch1".
                return string.IsNullOrEmpty(GroupName) ? ChannelName : GroupName + " / " + ChannelName;
            }
        }

        public override string ToString() { return DisplayName; }
    }

    /// <summary>
    /// File-level TDMS information.
    /// </summary>
    public class TdmsFileInfo
    {
        public string FilePath { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// Both counts are copied from the lists once LoadFile has walked every group. Groups with
        /// the same name count once.
        /// </summary>
        public int GroupCount { get; set; }
        public int ChannelCount { get; set; }
        public List<TdmsChannelInfo> Channels { get; set; }
        public List<string> Groups { get; set; }
        /// <summary>
        /// Stays null when the file has no "Start Time" property or its value cannot be parsed.
        /// </summary>
        public DateTime? StartTime { get; set; }
        /// <summary>
        /// The raw property value with " Hz" appended, for display only. It stays null when neither
        /// rate property is present.
        /// </summary>
        public string SampleRateText { get; set; }

        public TdmsFileInfo()
        {
            Channels = new List<TdmsChannelInfo>();
            Groups = new List<string>();
        }
    }

    /// <summary>
    /// Loaded channel data with timing information.
    /// </summary>
    public class TdmsChannelData
    {
        public TdmsChannelInfo ChannelInfo { get; set; }
        public double[] Values { get; set; }
        /// <summary>
        /// LoadChannelData fills this with one timestamp per entry in Values, at the same index.
        /// </summary>
        public DateTime[] Timestamps { get; set; }
        public double SampleRate { get; set; }      // Hz
        public DateTime StartTime { get; set; }     // First sample time
        public long TotalSamples { get; set; }      // Full file channel size
        /// <summary>
        /// Can be smaller than TotalSamples when maxSamples or the start offset limits the read.
        /// </summary>
        public int LoadedSamples { get; set; }      // Samples actually loaded into memory
    }

    /// <summary>
    /// Service for loading TDMS files and extracting channel data.
    /// </summary>
    public class TdmsLoaderService : ITdmsLoaderService, IDisposable
    {
        /// <summary>
        /// Null whenever no file is open. LoadChannelData refuses to run while it is null.
        /// </summary>
        private TdmsFile _currentFile;
        private TdmsFileInfo _currentFileInfo;
        /// <summary>
        /// Set only by Dispose. It makes IsFileOpen report false from then on.
        /// </summary>
        private bool _disposed;

        public bool IsFileOpen { get { return _currentFile != null && !_disposed; } }
        public TdmsFileInfo CurrentFileInfo { get { return _currentFileInfo; } }

        /// <summary>
        /// On any failure the exception is logged, the file is closed so that both fields are null
        /// again, and the exception is rethrown. The catalog is therefore either complete or
        /// absent.
        /// </summary>
        public TdmsFileInfo LoadFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentNullException("filePath");
            if (!File.Exists(filePath))
                throw new FileNotFoundException("TDMS file not found.", filePath);

            // Close any previous file
            CloseFile();

            try
            {
                // The file is opened for reading only, and the library detects its format.
                _currentFile = new TdmsFile(filePath, new TdmsFileOptions(TdmsFileFormat.Auto, TdmsFileAccess.Read));
                var info = new TdmsFileInfo
                {
                    FilePath = filePath,
                    FileName = Path.GetFileName(filePath)
                };

                TryReadFileMetadata(_currentFile, info);

                var channelGroups = _currentFile.GetChannelGroups();
                foreach (ITdmsContainerObject groupObj in channelGroups)
                {
                    var group = (TdmsChannelGroup)groupObj;
                    var groupName = group.Name ?? "";
                    // Group names are deduplicated, but the channels of every group, including
                    // repeated names, are all added to Channels.
                    if (!info.Groups.Contains(groupName))
                        info.Groups.Add(groupName);

                    foreach (ITdmsContainerObject chObj in group.GetChannels())
                    {
                        var ch = (TdmsChannel)chObj;
                        string unit = "";
                        double sampleRate = 0;

                        // Property errors are swallowed per channel, so one channel without
                        // properties keeps its unit "" and rate 0 and does not abort the whole
                        // load.
                        try
                        {
                            var props = ch.GetProperties();
                            if (props != null)
                            {
                                var unitProp = props["unit_string"];
                                if (unitProp != null)
                                    unit = unitProp.GetValue()?.ToString() ?? "";

                                // Some files expose waveform sample spacing rather than explicit Hz.
                                var wfIncrementProp = props["wf_increment"] ?? props["wf_dt"] ?? props["dt"];
                                // The ?? chain uses the first non-null lookup among the three
                                // increment names. An increment of 0.001 s gives 1000 Hz, while
                                // zero or a negative value leaves the rate at 0, meaning unknown.
                                if (wfIncrementProp != null)
                                {
                                    var incVal = wfIncrementProp.GetValue();
                                    if (incVal != null)
                                    {
                                        try
                                        {
                                            double increment = Convert.ToDouble(incVal);
                                            if (increment > 0)
                                                sampleRate = 1.0 / increment;
                                        }
                                        catch { /* Non-numeric increment value */ }
                                    }
                                }
                            }
                        }
                        catch { /* Channel may not have properties */ }

                        // This may read one sample from the channel when its name does not match.
                        bool isTimestampChannel = IsTimestampChannel(ch.Name, ch);

                        info.Channels.Add(new TdmsChannelInfo
                        {
                            GroupName = groupName,
                            ChannelName = ch.Name ?? "",
                            DataCount = ch.DataCount,
                            Unit = unit,
                            SampleRate = sampleRate,
                            IsTimestamp = isTimestampChannel
                        });
                    }
                }

                info.GroupCount = info.Groups.Count;
                info.ChannelCount = info.Channels.Count;
                // The catalog is stored only after every channel has been processed.
                _currentFileInfo = info;

                DebugHelper.Log(DebugLevel.Info, "TdmsLoader",
                    string.Format("Loaded: {0}, Groups={1}, Channels={2}",
                        info.FileName, info.GroupCount, info.ChannelCount),
                    "LoadFile");

                return info;
            }
            catch (Exception ex)
            {
                DebugHelper.LogException("TdmsLoader", ex, "LoadFile");
                CloseFile();
                throw;
            }
        }

        /// <summary>
        /// Best effort only: any exception is logged at Trace level, and fields already set are
        /// kept. A string start time is parsed with DateTime.TryParse, which uses the current
        /// culture. A rate value of 1000 becomes "1000 Hz".
        /// </summary>
        private void TryReadFileMetadata(TdmsFile file, TdmsFileInfo info)
        {
            try
            {
                var props = file.GetProperties();
                if (props == null) return;

                // Try common property names for start time
                var startTimeProp = props["Start Time"];
                if (startTimeProp != null)
                {
                    var val = startTimeProp.GetValue();
                    if (val is DateTime)
                        info.StartTime = (DateTime)val;
                    else if (val != null)
                    {
                        DateTime parsed;
                        if (DateTime.TryParse(val.ToString(), out parsed))
                            info.StartTime = parsed;
                    }
                }

                // Try common sample rate property names
                var sampleRateProp = props["SampleRate"] ?? props["sample_rate"];
                if (sampleRateProp != null)
                {
                    var val = sampleRateProp.GetValue();
                    if (val != null)
                        info.SampleRateText = val.ToString() + " Hz";
                }
            }
            catch (Exception ex)
            {
                DebugHelper.Log(DebugLevel.Trace, "TdmsLoader",
                    "Could not read file metadata: " + ex.Message,
                    "TryReadFileMetadata");
            }
        }

        /// <summary>
        /// By default this reads at most 100000 samples from the start of the channel.
        /// </summary>
        public TdmsChannelData LoadChannelData(TdmsChannelInfo channelInfo, int maxSamples = 100000)
        {
            return LoadChannelData(channelInfo, maxSamples, 0);
        }

        /// <summary>
        /// The channel is located by its group and channel names alone; the sample count is read
        /// again from the file rather than taken from channelInfo.
        /// </summary>
        public TdmsChannelData LoadChannelData(TdmsChannelInfo channelInfo, int maxSamples, long startOffset)
        {
            if (channelInfo == null) throw new ArgumentNullException("channelInfo");
            if (_currentFile == null)
                throw new InvalidOperationException("No TDMS file is open. Call LoadFile first.");

            try
            {
                var tdmsChannel = FindChannel(channelInfo.GroupName, channelInfo.ChannelName);
                if (tdmsChannel == null)
                    throw new InvalidOperationException(
                        string.Format("Channel '{0}' not found in group '{1}'.",
                            channelInfo.ChannelName, channelInfo.GroupName));

                long totalCount = tdmsChannel.DataCount;
                // For 250000 samples, startOffset 200000 and maxSamples 100000, this gives
                // min(50000, 100000) = 50000. An offset past the end gives 0. The int cast cannot
                // overflow because the result never exceeds maxSamples.
                int actualCount = (int)Math.Min(Math.Max(0, totalCount - startOffset), maxSamples);

                // Load raw data
                var rawData = new double[actualCount];
                if (actualCount > 0)
                {
                    // Read all available data starting from startOffset, cap at maxSamples.
                    int chunkSize = 100000;
                    // Data is read in blocks of at most 100000. For 250000 samples that means
                    // reads of 100000, 100000 and 50000 at startOffset + 0, + 100000 and + 200000.
                    for (int offset = 0; offset < actualCount; offset += chunkSize)
                    {
                        int toRead = Math.Min(chunkSize, actualCount - offset);
                        var data = tdmsChannel.GetData(startOffset + offset, toRead);
                        // If a block returns null, reading stops, and the remaining entries stay
                        // 0.
                        if (data == null) break;

                        for (int i = 0; i < data.Length && (offset + i) < actualCount; i++)
                        {
                            if (data[i] != null)
                            {
                                try
                                {
                                    rawData[offset + i] = Convert.ToDouble(data[i]);
                                }
                                catch
                                {
                                    rawData[offset + i] = 0;
                                }
                            }
                        }
                    }
                }

                // Extract timing info from channel properties
                DateTime channelStartTime = DateTime.MinValue;
                double sampleRate = 0;
                double sampleInterval = 0;

                // Timing properties are optional. If they cannot be read, the fallbacks below
                // decide the start time and no interval is known.
                try
                {
                    var props = tdmsChannel.GetProperties();
                    if (props != null)
                    {
                        // Try wf_start_time (waveform start time)
                        var wfStartProp = props["wf_start_time"];
                        if (wfStartProp != null)
                        {
                            // A DateTime value is used directly; any other value is parsed from
                            // its text with the current culture.
                            var val = wfStartProp.GetValue();
                            if (val is DateTime)
                                channelStartTime = (DateTime)val;
                            else if (val != null)
                            {
                                DateTime parsed;
                                if (DateTime.TryParse(val.ToString(), out parsed))
                                    channelStartTime = parsed;
                            }
                        }

                        // Try wf_increment (sample interval in seconds)
                        var wfIncrProp = props["wf_increment"] ?? props["wf_dt"] ?? props["dt"];
                        // Uses the same increment lookup as LoadFile. Here the interval itself is
                        // kept as well, for building the timestamps.
                        if (wfIncrProp != null)
                        {
                            var val = wfIncrProp.GetValue();
                            if (val != null)
                            {
                                try
                                {
                                    sampleInterval = Convert.ToDouble(val);
                                    if (sampleInterval > 0)
                                        sampleRate = 1.0 / sampleInterval;
                                }
                                catch { }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    DebugHelper.Log(DebugLevel.Trace, "TdmsLoader",
                        "Could not read channel timing metadata: " + ex.Message,
                        "LoadChannelData");
                }

                // Fall back to file-level start time if channel timing not available
                if (channelStartTime == DateTime.MinValue && _currentFileInfo != null)
                {
                    if (_currentFileInfo.StartTime.HasValue)
                        channelStartTime = _currentFileInfo.StartTime.Value;
                }

                // Last resort: derive from indices
                if (channelStartTime == DateTime.MinValue)
                {
                    double derivedSpanSeconds = 
                        (sampleRate > 0 && totalCount > 0) ? (totalCount / sampleRate) : 0;
                    const double maxSpanSeconds = 100.0 * 365 * 24 * 3600;
                    if (derivedSpanSeconds > maxSpanSeconds) derivedSpanSeconds = maxSpanSeconds;
                    channelStartTime = DateTime.Now - TimeSpan.FromSeconds(derivedSpanSeconds);
                }

                // Generate timestamps array
                var timestamps = new DateTime[actualCount];
                double effectiveInterval = sampleInterval;
                if (effectiveInterval <= 0 && sampleRate > 0)
                {
                    effectiveInterval = 1.0 / sampleRate;
                }

                if (effectiveInterval > 0)
                {
                    for (int i = 0; i < actualCount; i++)
                    {
                        // The absolute sample index (startOffset + i) is used, so reads at
                        // different offsets share one time axis. With offset 5000 and a 0.001 s
                        // interval, the first timestamp is the start time plus 5 s.
                        timestamps[i] = channelStartTime + TimeSpan.FromSeconds((startOffset + i) * effectiveInterval);
                    }
                }
                else
                {
                    // Fallback: all samples share the same time
                    for (int i = 0; i < actualCount; i++)
                    {
                        timestamps[i] = channelStartTime;
                    }
                }

                DebugHelper.Log(DebugLevel.Info, "TdmsLoader",
                    string.Format("Loaded {0} samples for '{1}' (offset={2})",
                        actualCount, channelInfo.DisplayName, startOffset),
                    "LoadChannelData");

                return new TdmsChannelData
                {
                    ChannelInfo = channelInfo,
                    Values = rawData,
                    Timestamps = timestamps,
                    SampleRate = sampleRate,
                    StartTime = channelStartTime,
                    TotalSamples = totalCount,
                    LoadedSamples = actualCount
                };
            }
            catch (Exception ex)
            {
                DebugHelper.LogException("TdmsLoader", ex, "LoadChannelData");
                throw;
            }
        }

        /// <summary>
        /// The work runs on the thread pool. The token is checked only before the read begins, so a
        /// read already in progress runs to completion. The default maxSamples reads the whole
        /// channel from offset 0.
        /// </summary>
        public Task<TdmsChannelData> LoadChannelDataAsync(TdmsChannelInfo channel,
                                                           int maxSamples = int.MaxValue,
                                                           CancellationToken ct = default(CancellationToken))
        {
            return Task.Run(() =>
            {
                ct.ThrowIfCancellationRequested();
                return LoadChannelData(channel, maxSamples);
            }, ct);
        }

        /// <summary>
        /// Reads the entire channel, then copies out the samples whose timestamps lie in
        /// [startTime, endTime]. The linear scans take the first and last qualifying samples, so
        /// the slice is contiguous only when the timestamps are ascending.
        /// </summary>
        public TdmsChannelData LoadChannelDataRange(TdmsChannelInfo channel,
                                                     DateTime startTime,
                                                     DateTime endTime)
        {
            // Load full channel first, then filter by timestamp range.
            var fullData = LoadChannelData(channel, maxSamples: int.MaxValue);
            if (fullData == null || fullData.Values == null || fullData.Values.Length == 0)
                return fullData;

            // If no timestamps, cannot filter by time — return all data
            if (fullData.Timestamps == null || fullData.Timestamps.Length == 0)
                return fullData;

            // Find index range
            int firstIdx = fullData.Timestamps.Length;
            int lastIdx = -1;

            for (int i = 0; i < fullData.Timestamps.Length; i++)
            {
                if (fullData.Timestamps[i] >= startTime)
                {
                    firstIdx = i;
                    break;
                }
            }

            // The backward scan stops at firstIdx. When no timestamp reaches startTime, firstIdx
            // equals the length, this loop never runs, lastIdx stays -1, and an empty result
            // follows.
            for (int i = fullData.Timestamps.Length - 1; i >= firstIdx; i--)
            {
                if (fullData.Timestamps[i] <= endTime)
                {
                    lastIdx = i;
                    break;
                }
            }

            // An empty slice keeps the channel's metadata, with zero-length arrays.
            if (firstIdx > lastIdx)
            {
                return new TdmsChannelData
                {
                    ChannelInfo = fullData.ChannelInfo,
                    Values = new double[0],
                    Timestamps = new DateTime[0],
                    SampleRate = fullData.SampleRate,
                    StartTime = fullData.StartTime,
                    TotalSamples = fullData.TotalSamples,
                    LoadedSamples = 0
                };
            }

            int count = lastIdx - firstIdx + 1;
            var filteredValues = new double[count];
            var filteredTimestamps = new DateTime[count];

            Array.Copy(fullData.Values, firstIdx, filteredValues, 0, count);
            Array.Copy(fullData.Timestamps, firstIdx, filteredTimestamps, 0, count);

            // StartTime moves to the first kept timestamp, so it stays aligned with the filtered
            // arrays.
            return new TdmsChannelData
            {
                ChannelInfo = fullData.ChannelInfo,
                Values = filteredValues,
                Timestamps = filteredTimestamps,
                SampleRate = fullData.SampleRate,
                StartTime = filteredTimestamps.Length > 0 ? filteredTimestamps[0] : fullData.StartTime,
                TotalSamples = fullData.TotalSamples,
                LoadedSamples = count
            };
        }

        /// <summary>
        /// Names are compared after trimming and ignoring case: " time " and "Time_UTC" match, but
        /// "TimeStamp2" matches neither the list nor a prefix. Otherwise one sample is read, and
        /// the channel counts as a timestamp channel only if that sample is a DateTime. Read
        /// failures return false.
        /// </summary>
        private static bool IsTimestampChannel(string channelName, TdmsChannel channel)
        {
            if (!string.IsNullOrEmpty(channelName))
            {
                var normalized = channelName.Trim();
                if (normalized.Equals("Timestamp", StringComparison.OrdinalIgnoreCase) ||
                    normalized.Equals("Time", StringComparison.OrdinalIgnoreCase) ||
                    normalized.Equals("Temps", StringComparison.OrdinalIgnoreCase) ||
                    normalized.Equals("wf_time", StringComparison.OrdinalIgnoreCase) ||
                    normalized.Equals("x0", StringComparison.OrdinalIgnoreCase) ||
                    normalized.Equals("SampleTime", StringComparison.OrdinalIgnoreCase) ||
                    normalized.StartsWith("Time_", StringComparison.OrdinalIgnoreCase) ||
                    normalized.StartsWith("Timestamp_", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            try
            {
                if (channel.DataCount > 0)
                {
                    var firstValues = channel.GetData(0, 1);
                    if (firstValues != null && firstValues.Length > 0 && firstValues[0] is DateTime)
                        return true;
                }
            }
            catch
            {
                // Ignore sample type inspection failures; ch metadata/name already checked.
            }

            return false;
        }

        /// <summary>
        /// Both names are compared ignoring case, and a null group or channel name is treated as
        /// "". The first match in file order is returned, or null when there is none, which
        /// LoadChannelData turns into an InvalidOperationException.
        /// </summary>
        private TdmsChannel FindChannel(string groupName, string channelName)
        {
            var channelGroups = _currentFile.GetChannelGroups();
            foreach (ITdmsContainerObject groupObj in channelGroups)
            {
                var group = (TdmsChannelGroup)groupObj;
                if (string.Equals(group.Name ?? "", groupName, StringComparison.OrdinalIgnoreCase))
                {
                    foreach (ITdmsContainerObject chObj in group.GetChannels())
                    {
                        var ch = (TdmsChannel)chObj;
                        if (string.Equals(ch.Name ?? "", channelName, StringComparison.OrdinalIgnoreCase))
                            return ch;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Close errors are logged rather than thrown, so callers such as LoadFile and Dispose can
        /// call this unconditionally.
        /// </summary>
        public void CloseFile()
        {
            try
            {
                if (_currentFile != null)
                {
                    _currentFile.Close();
                    _currentFile = null;
                }
                _currentFileInfo = null;
            }
            catch (Exception ex)
            {
                DebugHelper.LogException("TdmsLoader", ex, "CloseFile");
            }
        }

        /// <summary>
        /// Repeated calls do nothing, because the flag is set before the file is closed.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            CloseFile();
        }
    }
}
