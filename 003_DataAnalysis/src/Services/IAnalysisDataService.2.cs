using System;
using System.Collections.Generic;
using DataAcquisition.Models;

namespace DataAnalysis.Services
{
    /// <summary>
    /// Replays a loaded file over time and pushes processed data to subscribers through their
    /// callbacks.
    /// </summary>
    public interface IAnalysisDataService
    {
        /// <summary>
        /// The subscription id is the key later passed to Unsubscribe.
        /// </summary>
        void Subscribe(string subscriptionId, SignalProcessingConfig config, Action<SignalData> callback);
        void Unsubscribe(string subscriptionId);
        IEnumerable<string> GetAvailableChannels();
        TdmsChannelData GetChannelData(string channelName);
        System.Threading.Tasks.Task<TdmsChannelData> LoadChannelDataDirectAsync(string channelName);

        bool IsRunning { get; }
        TimeSpan CurrentPosition { get; }
        TimeSpan TotalDuration { get; }
        double PlaybackSpeed { get; set; }
        void Play();
        void Pause();
        void Stop();
        void Seek(TimeSpan position);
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
