using System;
using System.Collections.Generic;
using DataAcquisition.Models;
using DataAnalysis.Models;

namespace DataAnalysis.Services
{
    /// <summary>
    /// Abstraction over live DataAcquisitionService and TDMS replay.
    /// Follows the SubscribeToProcessedData(config, callback) pattern.
    /// </summary>
    public interface IAnalysisDataService
    {
        /// <summary>True when the service is actively running (live DAQ or playing TDMS).</summary>
        bool IsRunning { get; }

        /// <summary>Current position in the data source.</summary>
        TimeSpan CurrentPosition { get; }

        /// <summary>Total duration (TDMS replay only; returns MaxValue for live).</summary>
        TimeSpan TotalDuration { get; }

        /// <summary>Subscribe to processed signal data for a specific channel; the subscription id is the key later passed to Unsubscribe.</summary>
        void Subscribe(string subscriptionId, SignalProcessingConfig config,
            Action<SignalData> callback);

        /// <summary>Unsubscribe from data updates.</summary>
        void Unsubscribe(string subscriptionId);

        /// <summary>Return names of channels that currently have loaded data.</summary>
        IEnumerable<string> GetAvailableChannels();

        /// <summary>Start playback (TDMS replay only; no-op for live).</summary>
        void Play();

        /// <summary>Pause playback (TDMS replay only; no-op for live).</summary>
        void Pause();

        /// <summary>Stop playback and reset to start (TDMS replay only; no-op for live).</summary>
        void Stop();

        /// <summary>Seek to a specific position (TDMS replay only; no-op for live).</summary>
        void Seek(TimeSpan position);

        TdmsChannelData GetChannelData(string channelName);
        System.Threading.Tasks.Task<TdmsChannelData> LoadChannelDataDirectAsync(string channelName);
        double PlaybackSpeed { get; set; }
        void LoadFile(TdmsFileInfo fileInfo, ITdmsLoaderService loaderService, IProgress<string> progress = null);

        // Range selection for analysis
        TimeSpan SelectionStart { get; set; }
        /// <summary>
        /// Only used for analysis while IsRangeSelectionActive is true.
        /// </summary>
        TimeSpan SelectionEnd { get; set; }
        bool IsRangeSelectionActive { get; set; }

        /// <summary>
        /// Raised with the new replay position.
        /// </summary>
        event EventHandler<TimeSpan> PositionChanged;
        event EventHandler PlaybackStopped;
        event EventHandler FileLoaded;
    }
}
