/*
 * Contract for opening a TDMS file, returning its TdmsFileInfo, and loading channel samples by
 * count, offset or time range, synchronously or asynchronously with cancellation; IsFileOpen and
 * CurrentFileInfo expose open-file state between LoadFile and CloseFile, and implementations are
 * disposable.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DataAnalysis.Services
{
    public interface ITdmsLoaderService : IDisposable
    {
        TdmsFileInfo LoadFile(string filePath);
        TdmsChannelData LoadChannelData(TdmsChannelInfo channel, int maxSamples = 100000);
        TdmsChannelData LoadChannelData(TdmsChannelInfo channel, int maxSamples, long startOffset);
        /// <summary>
        /// The default cap is int.MaxValue here but 100000 on the synchronous overload.
        /// </summary>
        Task<TdmsChannelData> LoadChannelDataAsync(TdmsChannelInfo channel, int maxSamples = int.MaxValue, CancellationToken ct = default);
        TdmsChannelData LoadChannelDataRange(TdmsChannelInfo channel, DateTime startTime, DateTime endTime);
        void CloseFile();
        bool IsFileOpen { get; }
        TdmsFileInfo CurrentFileInfo { get; }
    }
}
