using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using DataAcquisition.Helpers;
using DataAcquisition.Models;
using DataAnalysis.Models;

namespace DataAnalysis.Services
{
    /// <summary>
    /// IAnalysisDataService implementation that bridges TDMS data
    /// with the analysis chart infrastructure. On LoadFile the service indexes
    /// channel metadata; actual signal data is loaded lazily via
    /// ITdmsLoaderService.LoadChannelData when a channel is subscribed or
    /// requested through LoadChannelDataDirectAsync.
    /// The service owns a DispatcherTimer for playback progression.
    /// </summary>
    public class TdmsReplayService : IAnalysisDataService
    {
        // ---- Playback timer constants ----
        private const int TimerIntervalMs = 33; // ~30 fps
        /// <summary>
        /// Used as the slice length for the first notification after a lazy load, and by
        /// ExtractSlice when a subscriber's WindowSize is zero or negative.
        /// </summary>
        private const int DefaultWindowSamples = 1000;

        // ---- Internal state ----
        private readonly DispatcherTimer _timer;
        private double _currentPositionSeconds;
        private double _totalDurationSeconds;
        private bool _isRunning;
        private TimeSpan _selectionStart;
        private TimeSpan _selectionEnd;
        private bool _isRangeSelectionActive;
        private TdmsFileInfo _fileInfo;
        private ITdmsLoaderService _loaderService;
        /// <summary>
        /// Written from background load tasks, so every access goes through lock (_channelData).
        /// Keys are BuildChannelKey values, compared case-insensitively.
        /// </summary>
        private readonly Dictionary<string, TdmsChannelData> _channelData =
            new Dictionary<string, TdmsChannelData>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Not locked. Subscribe, Unsubscribe and the timer tick are expected on the dispatcher
        /// thread. Changing it from another thread while a tick enumerates it would throw.
        /// </summary>
        private readonly Dictionary<string, SubscriberEntry> _subscribers =
            new Dictionary<string, SubscriberEntry>(StringComparer.OrdinalIgnoreCase);

        // User-controlled playback speed (1.0 = real-time)
        private double _playbackSpeed = 1.0;

        // ---- Constructor ----
        public TdmsReplayService()
        {
            // A DispatcherTimer ticks on the thread that created the service, so subscriber
            // callbacks from OnTimerTick run there. Callbacks from the lazy load in Subscribe run
            // on a pool thread.
            _timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(TimerIntervalMs)
            };
            _timer.Tick += OnTimerTick;
        }

        // ---- Public properties ----

        /// <summary>Whether playback is currently in progress.</summary>
        public bool IsRunning => _isRunning;

        /// <summary>Current playback position (time offset from file start).</summary>
        public TimeSpan CurrentPosition =>
            TimeSpan.FromSeconds(_currentPositionSeconds);

        /// <summary>Total duration of the loaded file.</summary>
        public TimeSpan TotalDuration =>
            TimeSpan.FromSeconds(_totalDurationSeconds);

        /// <summary>Playback speed multiplier. 1.0 = real-time.</summary>
        public double PlaybackSpeed
        {
            get => _playbackSpeed;
            // Zero, negative or NaN speeds fall back to 1.0, so the tick step stays positive. A
            // NaN speed is not greater than 0 and so is replaced too.
            set => _playbackSpeed = (value > 0) ? value : 1.0;
        }

        /// <summary>Start of the selected time range (used in range-play mode).</summary>
        public TimeSpan SelectionStart
        {
            get => _selectionStart;
            // Not validated against SelectionEnd or TotalDuration. Play and OnTimerTick read the
            // raw values.
            set => _selectionStart = value;
        }

        /// <summary>End of the selected time range (used in range-play mode).</summary>
        public TimeSpan SelectionEnd
        {
            get => _selectionEnd;
            set => _selectionEnd = value;
        }

        /// <summary>
        /// When true, playback is restricted to [SelectionStart, SelectionEnd]
        /// and loops back to SelectionStart when it reaches SelectionEnd.
        /// </summary>
        public bool IsRangeSelectionActive
        {
            get => _isRangeSelectionActive;
            set => _isRangeSelectionActive = value;
        }

        // ---- Events ----

        /// <summary>Raised on every timer tick with the current time offset.</summary>
        public event EventHandler<TimeSpan> PositionChanged;

        /// <summary>Raised when playback reaches the end (no looping) or is stopped.</summary>
        public event EventHandler PlaybackStopped;

        /// <summary>Raised when a TDMS file has been loaded.</summary>
        public event EventHandler FileLoaded;

        // ---- Load ----

        /// <summary>
        /// Indexes the channel metadata of the given TDMS file; channel data is loaded lazily.
        /// </summary>
        /// <param name="fileInfo">TDMS file metadata.</param>
        /// <param name="loaderService">The TDMS loader service used to read channel data.</param>
        /// <param name="progress">Optional progress reporter.</param>
        public void LoadFile(TdmsFileInfo fileInfo, ITdmsLoaderService loaderService,
            IProgress<string> progress = null)
        {
            if (fileInfo == null) throw new ArgumentNullException(nameof(fileInfo));
            if (loaderService == null) throw new ArgumentNullException(nameof(loaderService));

            _timer.Stop();
            _isRunning = false;
            _fileInfo = fileInfo;
            _loaderService = loaderService;
            // Cached data from the previous file is dropped under the lock; a load still running
            // from before sees that _fileInfo has changed and stores nothing.
            lock (_channelData)
            {
                _channelData.Clear();
            }
            _currentPositionSeconds = 0;
            _totalDurationSeconds = 0;

            progress?.Report($@"Scanning {fileInfo.Channels.Count} channel(s)...");

            // Compute total duration from metadata (no data loading)
            foreach (TdmsChannelInfo ch in fileInfo.Channels)
            {
                // Duration is the longest signal channel, DataCount / SampleRate. For example
                // 120000 samples at 2000 Hz gives 60 s. Channels with no rate or no count add
                // nothing, so the duration can stay 0.
                if (ch.IsTimestamp || ch.SampleRate <= 0 || ch.DataCount <= 0) continue;
                double channelDur = (double)ch.DataCount / ch.SampleRate;
                if (channelDur > _totalDurationSeconds)
                    _totalDurationSeconds = channelDur;
            }

            // Log channels
            int signalCount = 0;
            foreach (var ch in fileInfo.Channels)
                if (!ch.IsTimestamp) signalCount++;

            DebugHelper.Log(DebugLevel.Info, nameof(TdmsReplayService),
                $@"File loaded: {signalCount} signal channel(s) (lazy), duration={_totalDurationSeconds:F1}s",
                memberName: nameof(LoadFile));

            // Subscribers are not cleared, so existing subscriptions carry over to the new file.
            FileLoaded?.Invoke(this, EventArgs.Empty);
        }

        // ---- Subscribe / Unsubscribe ----

        /// <summary>
        /// Registers a subscriber that receives signal slices aligned with the
        /// current playback position each tick.
        /// </summary>
        public void Subscribe(string subscriptionId, SignalProcessingConfig config,
            Action<SignalData> callback)
        {
            if (string.IsNullOrEmpty(subscriptionId))
                throw new ArgumentNullException(nameof(subscriptionId));
            if (config == null) throw new ArgumentNullException(nameof(config));
            if (callback == null) throw new ArgumentNullException(nameof(callback));

            // A repeated id replaces the earlier subscriber.
            _subscribers[subscriptionId] = new SubscriberEntry
            {
                Config = config,
                Callback = callback
            };

            // If channel data is not loaded yet, load it in the background and send an
            // immediate notification so the chart doesn't wait for the first timer tick.
            if (!string.IsNullOrEmpty(config.ChannelName) &&
                _loaderService != null && _fileInfo != null)
            {
                // Check if channel is already cached
                bool alreadyLoaded = TryFindChannelData(config.ChannelName, out TdmsChannelData _);
                // The background load only starts when the channel is not cached. Two
                // subscriptions made before the first load finishes each start their own load, and
                // the last one stored wins.
                if (!alreadyLoaded)
                {
                    // Try to find channel info and lazy-load
                    TdmsChannelInfo chInfo = FindChannelInfo(config.ChannelName);
                    if (chInfo != null)
                    {
                        // The file, loader, key, name and callback are captured in locals so the
                        // background task does not read fields that a later LoadFile may replace.
                        TdmsFileInfo file = _fileInfo;
                        ITdmsLoaderService loader = _loaderService;
                        string cacheKey = BuildChannelKey(chInfo);
                        string chName = config.ChannelName;
                        Action<SignalData> subDelegate = callback;

                        Task.Run(() =>
                        {
                            try
                            {
                                // Same sample cap as LoadChannelDataDirectAsync, so both paths
                                // cache equivalent data under the same key.
                                int maxS = 500_000;
                                TdmsChannelData loaded = loader.LoadChannelData(chInfo, maxS);
                                if (loaded != null && loaded.Values != null && loaded.Values.Length > 0)
                                {
                                    lock (_channelData)
                                    {
                                        // A file loaded meanwhile gets neither this data nor a slice of it.
                                        if (_fileInfo != file) return;
                                        _channelData[cacheKey] = loaded;
                                        // The measured duration can only grow
                                        // _totalDurationSeconds, never shrink it. It uses
                                        // TotalSamples / SampleRate, or else the span of the first
                                        // and last timestamps.
                                        double channelDur = 0;
                                        if (loaded.SampleRate > 0 && loaded.TotalSamples > 0)
                                            channelDur = loaded.TotalSamples / loaded.SampleRate;
                                        else if (loaded.Timestamps != null && loaded.Timestamps.Length >= 2)
                                            channelDur = (loaded.Timestamps[loaded.Timestamps.Length - 1]
                                                - loaded.Timestamps[0]).TotalSeconds;
                                        if (channelDur > _totalDurationSeconds)
                                            _totalDurationSeconds = channelDur;
                                    }

                                    // Extract initial slice at current position and call subscriber
                                    SignalData sliceFirst = ExtractSlice(loaded,
                                        _currentPositionSeconds, DefaultWindowSamples);
                                    // This first slice is not centred the way OnTimerTick centres
                                    // its slices, and it always uses DefaultWindowSamples instead
                                    // of the configured WindowSize.
                                    if (sliceFirst != null)
                                    {
                                        // Exceptions from the subscriber are swallowed so that a
                                        // chart error is not logged as a load failure.
                                        try { subDelegate(sliceFirst); } catch { /* subscriber error */ }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                DebugHelper.LogException(nameof(TdmsReplayService), ex,
                                    $@"Subscribe lazy-load: {chName}");
                            }
                        });
                    }
                }
            }
        }

        /// <summary>Removes a subscriber registered via Subscribe.</summary>
        public void Unsubscribe(string subscriptionId)
        {
            if (subscriptionId != null)
            {
                _subscribers.Remove(subscriptionId);
            }
        }

        // ---- Available channels ----

        /// <summary>Returns the keys of all non-timestamp channels in the loaded file.</summary>
        public IEnumerable<string> GetAvailableChannels()
        {
            // An iterator, so the channel list is read when the caller enumerates, not when it
            // calls this method.
            if (_fileInfo != null)
            {
                foreach (TdmsChannelInfo ch in _fileInfo.Channels)
                {
                    if (!ch.IsTimestamp)
                        yield return BuildChannelKey(ch);
                }
            }
        }

        /// <summary>Returns full channel data for direct FFT/Spectrogram access.</summary>
        public TdmsChannelData GetChannelData(string channelName)
        {
            // Returns null when the channel has not been loaded yet. No load is started here.
            TryFindChannelData(channelName, out TdmsChannelData data);
            return data;
        }

        /// <summary>
        /// Async direct channel data loading. Used by analysis operations
        /// (normalize, FFT, spectrogram, envelope, order tracking) that require
        /// the FULL channel data, not just a playback slice.
        /// </summary>
        public Task<TdmsChannelData> LoadChannelDataDirectAsync(string channelName)
        {
            return Task.Run(() =>
            {
                // The cached data is returned even if it was loaded by the subscribe path.
                if (TryFindChannelData(channelName, out TdmsChannelData cached))
                    return cached;

                TdmsFileInfo file = _fileInfo;
                if (_loaderService == null || file == null)
                    return null;

                TdmsChannelInfo chInfo = FindChannelInfo(channelName);
                if (chInfo == null)
                    return null;

                try
                {
                    // Capped at 500,000 samples. Analyses see at most what the loader returns
                    // under that cap, not necessarily the whole channel.
                    TdmsChannelData loaded = _loaderService.LoadChannelData(chInfo, 500_000);
                    // Null or empty results are returned to the caller but not cached, so a later
                    // call tries the load again.
                    if (loaded != null && loaded.Values != null && loaded.Values.Length > 0)
                    {
                        string cacheKey = BuildChannelKey(chInfo);
                        lock (_channelData)
                        {
                            // Not cached when another file was loaded meanwhile.
                            if (_fileInfo == file)
                                _channelData[cacheKey] = loaded;
                        }
                    }
                    return loaded;
                }
                catch (Exception ex)
                {
                    // Load failures surface as null, not as a faulted task.
                    DebugHelper.LogException(nameof(TdmsReplayService), ex,
                        $@"LoadChannelDataDirectAsync: {channelName}");
                    return null;
                }
            });
        }

        // ---- Playback control ----

        /// <summary>Starts or resumes real-time playback from the current position.</summary>
        public void Play()
        {
            // Play does nothing until LoadFile has been called.
            if (_fileInfo == null) return;
            if (_isRunning) return;

            // When range selection is active, always start from SelectionStart
            double rangeStart = _isRangeSelectionActive ? _selectionStart.TotalSeconds : 0;
            // If SelectionEnd is not after SelectionStart, the position is reset to SelectionStart
            // and the first tick loops straight back to it.
            double rangeEnd = _isRangeSelectionActive ? _selectionEnd.TotalSeconds : _totalDurationSeconds;

            // Reset position if at end or outside range
            if (_currentPositionSeconds >= rangeEnd || _currentPositionSeconds < rangeStart)
                _currentPositionSeconds = rangeStart;

            // No tick fires immediately. The first position update arrives one interval (33 ms)
            // later.
            _isRunning = true;
            _timer.Start();
        }

        /// <summary>Pauses playback, preserving the current position.</summary>
        public void Pause()
        {
            // Pause raises no event. PlaybackStopped is raised by Stop, or by the tick when the
            // end is reached.
            _timer.Stop();
            _isRunning = false;
        }

        /// <summary>Stops playback and resets position to zero.</summary>
        public void Stop()
        {
            _timer.Stop();
            _isRunning = false;
            _currentPositionSeconds = 0;
            // PositionChanged fires before PlaybackStopped, so listeners see position 0 by the
            // time they handle the stop.
            PositionChanged?.Invoke(this, TimeSpan.Zero);
            PlaybackStopped?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Seeks to the specified time offset.</summary>
        public void Seek(TimeSpan position)
        {
            // Seek is clamped to [0, total duration] only, not to the selection range. Play moves
            // an out-of-range position back to SelectionStart.
            _currentPositionSeconds = Math.Max(0,
                Math.Min(position.TotalSeconds, _totalDurationSeconds));
            // Seek pushes no slices to subscribers. They refresh on the next tick while playing.
            PositionChanged?.Invoke(this, TimeSpan.FromSeconds(_currentPositionSeconds));
        }

        // ---- Internal timer tick ----

        private void OnTimerTick(object sender, EventArgs e)
        {
            // Set range boundaries
            double rangeStart = _isRangeSelectionActive ? _selectionStart.TotalSeconds : 0;
            // With no selection and a duration of 0, rangeEnd is 0 and the end check below is
            // skipped, so the position grows without limit.
            double rangeEnd = _isRangeSelectionActive ? _selectionEnd.TotalSeconds : _totalDurationSeconds;

            // Advance position by elapsed time * speed
            double elapsedSeconds = TimerIntervalMs / 1000.0 * _playbackSpeed;
            // The step assumes each tick is exactly 33 ms. At speed 2.0 it advances 0.066 s per
            // tick, however late the dispatcher delivers the tick.
            _currentPositionSeconds += elapsedSeconds;

            // Loop-back / end-of-playback logic
            if (rangeEnd > 0 && _currentPositionSeconds >= rangeEnd)
            {
                // In range mode the position wraps to exactly rangeStart. Any overshoot past
                // rangeEnd is dropped, not carried over.
                if (_isRangeSelectionActive)
                {
                    // Loop back to range start
                    _currentPositionSeconds = rangeStart;
                }
                else
                {
                    // Non-range mode: stop at end
                    _currentPositionSeconds = rangeEnd;
                    // The position is clamped to the end and announced once before stopping. The
                    // slice at the final position is not delivered.
                    PositionChanged?.Invoke(this, TimeSpan.FromSeconds(_currentPositionSeconds));
                    Pause();
                    PlaybackStopped?.Invoke(this, EventArgs.Empty);
                    // Returning here skips the PositionChanged and subscriber delivery below,
                    // which would otherwise repeat the end position.
                    return;
                }
            }

            // Notify position change
            PositionChanged?.Invoke(this, TimeSpan.FromSeconds(_currentPositionSeconds));

            // Build and deliver slices to subscribers
            if (_subscribers.Count == 0) return;

            // A callback that subscribes or unsubscribes during this loop would change the
            // dictionary during enumeration and throw.
            foreach (KeyValuePair<string, SubscriberEntry> kvp in _subscribers)
            {
                string subId = kvp.Key;
                SubscriberEntry entry = kvp.Value;

                // Subscribers whose data is not loaded yet are skipped silently each tick until
                // their background load fills the cache.
                if (entry.Config == null || string.IsNullOrEmpty(entry.Config.ChannelName))
                    continue;

                // Find matching channel data
                if (!TryFindChannelData(entry.Config.ChannelName, out TdmsChannelData channelData))
                    continue;

                // Shift the requested position back by half a window duration
                double windowHalfDuration = channelData.SampleRate > 0
                    ? (entry.Config.WindowSize / 2.0) / channelData.SampleRate
                    : 0;
                // The position is moved back by half a window here, and ExtractSlice centres on
                // its index again, so the window ends up about one full window before the
                // playhead. For example, 1000 samples at 1000 Hz: the playhead is 10 s, the index
                // is computed from 9.5 s, and the slice spans about 9.0–10.0 s.
                double centeredPosition = _currentPositionSeconds - windowHalfDuration;

                SignalData slice = ExtractSlice(channelData, centeredPosition, entry.Config.WindowSize);

                if (slice != null)
                {
                    try
                    {
                        // One failing subscriber is logged and does not stop delivery to the
                        // others.
                        entry.Callback(slice);
                    }
                    catch (Exception ex)
                    {
                        DebugHelper.LogException(nameof(TdmsReplayService), ex,
                            $@"Subscriber callback error: {subId}");
                    }
                }
            }
        }

        // ---- Private helpers ----

        /// <summary>
        /// Builds a unique cache key for a channel.
        /// Group channels use "GroupName/ChannelName" to avoid cross-group collisions
        /// when two groups have the same channel name (e.g. both have "X").
        /// Ungrouped channels use bare ChannelName.
        /// </summary>
        internal static string BuildChannelKey(TdmsChannelInfo ch)
        {
            // An empty group name gives the bare channel name, so ungrouped channels and
            // subscriber names can match the cache key directly.
            if (!string.IsNullOrEmpty(ch.GroupName))
                return ch.GroupName + "/" + ch.ChannelName;
            return ch.ChannelName;
        }

        /// <summary>Finds a TdmsChannelInfo by name or group-qualified key.</summary>
        private TdmsChannelInfo FindChannelInfo(string channelName)
        {
            if (_fileInfo == null) return null;
            foreach (TdmsChannelInfo ch in _fileInfo.Channels)
            {
                // The bare-name match is checked first, so if two groups share a channel name, the
                // first group in file order wins over a qualified key that refers to a later
                // group.
                if (string.Equals(ch.ChannelName, channelName,
                    StringComparison.OrdinalIgnoreCase))
                    return ch;
                if (string.Equals(BuildChannelKey(ch), channelName,
                    StringComparison.OrdinalIgnoreCase))
                    return ch;
            }
            return null;
        }

        private bool TryFindChannelData(string channelName, out TdmsChannelData data)
        {
            data = null;
            lock (_channelData)
            {
                // Direct key lookup (covers both bare name for ungrouped and
                // group-qualified key for grouped channels)
                if (_channelData.TryGetValue(channelName, out data))
                    return true;

                // Fallback: scan ChannelInfo.ChannelName
                foreach (KeyValuePair<string, TdmsChannelData> kvp in _channelData)
                {
                    // Fallback for callers that pass a bare name while the cache holds a
                    // group-qualified key. With duplicate names across groups, the result depends
                    // on dictionary enumeration order.
                    if (string.Equals(kvp.Value.ChannelInfo.ChannelName, channelName,
                        StringComparison.OrdinalIgnoreCase))
                    {
                        data = kvp.Value;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Extracts a window of samples centered on the given time position.
        /// </summary>
        private SignalData ExtractSlice(TdmsChannelData channelData,
            double positionSeconds, int windowSize)
        {
            // Returns null on empty data, and callers skip delivery in that case.
            if (channelData.Values == null || channelData.Values.Length == 0)
                return null;

            int totalSamples = channelData.Values.Length;
            int window = windowSize > 0 ? windowSize : DefaultWindowSamples;

            // Check if StartTime is valid for timestamp calculations
            bool hasRealTime = channelData.StartTime != DateTime.MinValue &&
                               channelData.StartTime.Year >= 2000;

            // Compute index from position
            long startIndex;
            if (channelData.SampleRate > 0)
            {
                // With a known rate the index is position × rate, for example 2.5 s × 1000 Hz =
                // 2500. It is clamped below.
                startIndex = (long)(positionSeconds * channelData.SampleRate);
            }
            else if (hasRealTime && channelData.Timestamps != null && channelData.Timestamps.Length > 1)
            {
                // Find index by time
                DateTime targetTime = channelData.StartTime + TimeSpan.FromSeconds(positionSeconds);
                // A linear search on every tick, so cost grows with the length of the timestamp
                // array.
                startIndex = FindIndexByTime(channelData.Timestamps, targetTime);
            }
            else if (_totalDurationSeconds > 0)
            {
                // Fallback: map position as fraction of duration
                startIndex = (long)((positionSeconds / _totalDurationSeconds) * totalSamples);
            }
            else
            {
                startIndex = 0;
            }

            // The index is clamped to a valid sample index, so positions before 0 or past the end
            // map to the first or last sample.
            startIndex = Math.Max(0, Math.Min(startIndex, totalSamples - 1));

            // Center the window: start half a window before the position index,
            // then clamp so the slice stays within bounds.
            long centeredStart = Math.Max(0, startIndex - window / 2);
            // Windows longer than the data are cut to the data length. For example, a 1000-sample
            // window on 600 samples gives all 600.
            long centeredEnd = Math.Min(totalSamples, centeredStart + window);
            // Adjust start if we hit the end boundary
            centeredStart = Math.Max(0, centeredEnd - window);

            // The result is at most `window` samples and at least 1, because totalSamples is at
            // least 1.
            int sliceLength = (int)(centeredEnd - centeredStart);
            if (sliceLength <= 0) return null;

            // Extract values
            double[] values = new double[sliceLength];
            Array.Copy(channelData.Values, (int)centeredStart, values, 0, sliceLength);

            // Extract timestamps
            DateTime[] timestamps;
            // Stored timestamps are used only when they cover the whole slice. Otherwise they are
            // synthesised from the sample rate.
            if (channelData.Timestamps != null && channelData.Timestamps.Length >= centeredEnd)
            {
                timestamps = new DateTime[sliceLength];
                Array.Copy(channelData.Timestamps, (int)centeredStart, timestamps, 0, sliceLength);
            }
            else
            {
                // Compute timestamps from sample rate (relative)
                timestamps = new DateTime[sliceLength];
                // Without a valid start time, the timestamps are anchored to DateTime.Now, so they
                // change from tick to tick. Without a rate, dt is 0 and every timestamp is equal.
                DateTime baseTime = (hasRealTime ? channelData.StartTime : DateTime.Now) +
                    TimeSpan.FromSeconds(centeredStart / (channelData.SampleRate > 0 ? channelData.SampleRate : 1.0));
                double dt = channelData.SampleRate > 0 ? 1.0 / channelData.SampleRate : 0;
                for (int i = 0; i < sliceLength; i++)
                    timestamps[i] = baseTime + TimeSpan.FromSeconds(i * dt);
            }

            // Unit is never null. An empty string replaces a missing unit.
            SignalMetadata meta = new SignalMetadata
            {
                Unit = channelData.ChannelInfo.Unit ?? string.Empty,
                AcquisitionTime = timestamps[0]
            };

            return new SignalData(
                channelData.ChannelInfo.ChannelName,
                values,
                timestamps,
                channelData.SampleRate,
                meta);
        }

        /// <summary>Linear search for the index of the last timestamp at or before the target time.</summary>
        private static int FindIndexByTime(DateTime[] timestamps, DateTime target)
        {
            // Returns 0 for an empty array and clamps targets outside the range to the first or
            // last index.
            if (timestamps == null || timestamps.Length == 0) return 0;
            if (target <= timestamps[0]) return 0;
            if (target >= timestamps[timestamps.Length - 1]) return timestamps.Length - 1;

            for (int i = 0; i < timestamps.Length - 1; i++)
            {
                if (timestamps[i] <= target && target < timestamps[i + 1])
                    return i;
            }
            // Reached only when the timestamps are not sorted in ascending order.
            return timestamps.Length - 1;
        }

        // ---- Subscriber entry ----

        private class SubscriberEntry
        {
            public SignalProcessingConfig Config { get; set; }
            public Action<SignalData> Callback { get; set; }
        }
    }
}
