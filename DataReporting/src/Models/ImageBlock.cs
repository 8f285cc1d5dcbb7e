using System;
using System.Runtime.Serialization;

namespace DataReporting.Models
{
    /// <summary>
    /// Serialisable model for an image block.
    /// Stores the encoded image as a byte array.
    /// </summary>
    [DataContract]
    public class ImageBlock : ReportBlock
    {
        public ImageBlock()
        {
            BlockType = ReportBlockType.Image;
            Id = Guid.NewGuid().ToString();
            // The default is full width. A loaded block that lacks this member skips the
            // constructor and reads 0, which shows as the 50 % option.
            WidthPercent = 100;
        }

        /// <summary>
        /// Encoded image data.
        /// </summary>
        [DataMember]
        public byte[] ImageData { get; set; }

        /// <summary>
        /// Caption text displayed below the image in the report.
        /// </summary>
        [DataMember]
        public string Caption { get; set; }

        /// <summary>
        /// Name of the acquisition channel this image represents.
        /// </summary>
        [DataMember]
        public string ChannelName { get; set; }

        /// <summary>
        /// Sample rate (Hz) of the channel.
        /// </summary>
        [DataMember]
        public double SampleRate { get; set; }

        /// <summary>
        /// Acquisition timestamp.
        /// </summary>
        [DataMember]
        public DateTime AcquisitionTime { get; set; }

        /// <summary>
        /// Physical unit of the channel.
        /// </summary>
        [DataMember]
        public string Unit { get; set; }

        /// <summary>
        /// Display width as percentage of report content area (50, 75, or 100).
        /// </summary>
        [DataMember]
        public double WidthPercent { get; set; }

        /// <summary>
        /// Source module name.
        /// </summary>
        [DataMember]
        public string SourceModule { get; set; }
    }
}
