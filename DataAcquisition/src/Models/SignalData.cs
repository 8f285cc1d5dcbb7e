/*
 * An immutable holder for one channel slice: the constructor stores each argument as given, so the
 * arrays are kept by reference and a caller's later change to them shows through Samples and
 * Timestamps.
 */
using System;

namespace DataAcquisition.Models
{
    /// <summary>
    /// A slice of one channel's samples with their timestamps.
    /// </summary>
    public class SignalData
    {
        public SignalData(string channelName, double[] samples, DateTime[] timestamps, double sampleRate, SignalMetadata metadata)
        {
            ChannelName = channelName;
            Samples = samples;
            Timestamps = timestamps;
            SampleRate = sampleRate;
            Metadata = metadata;
        }

        public string ChannelName { get; }
        public double[] Samples { get; }
        public DateTime[] Timestamps { get; }
        public double SampleRate { get; }
        public SignalMetadata Metadata { get; }
    }
}
