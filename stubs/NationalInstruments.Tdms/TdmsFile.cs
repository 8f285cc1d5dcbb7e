// A replacement for NI's TDMS .NET reader (NationalInstruments.Tdms), which no registry serves: a small managed
// reader of TDMS files, written from NI's published description of the file format.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace NationalInstruments.Tdms
{
    /// <summary>File format to open; Auto reads TDMS 1.0 and 2.0 files.</summary>
    public enum TdmsFileFormat
    {
        Auto
    }

    /// <summary>Access to the file; this reader only reads.</summary>
    public enum TdmsFileAccess
    {
        Read
    }

    /// <summary>Options for opening a TDMS file.</summary>
    public class TdmsFileOptions
    {
        public TdmsFileOptions(TdmsFileFormat format, TdmsFileAccess access)
        {
        }
    }

    /// <summary>
    /// A TDMS file opened for reading. The metadata of all segments is read at once; channel data is read
    /// from the file on demand, so the file stays open until Close.
    /// </summary>
    public class TdmsFile
    {
        private const uint TocMetaData = 1 << 1;
        private const uint TocNewObjList = 1 << 2;
        private const uint TocRawData = 1 << 3;
        private const uint TocInterleavedData = 1 << 5;
        private const uint TocBigEndian = 1 << 6;
        private const uint TocDaqmxRawData = 1 << 7;
        private const int LeadInSize = 28;

        private readonly FileStream _stream;
        private readonly TdmsPropertyCollection _properties = new TdmsPropertyCollection();
        private readonly List<TdmsChannelGroup> _groups = new List<TdmsChannelGroup>();
        private readonly Dictionary<string, TdmsObjectEntry> _objects = new Dictionary<string, TdmsObjectEntry>();

        public TdmsFile(string path, TdmsFileOptions options)
        {
            _stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            try
            {
                ReadSegments();
            }
            catch
            {
                _stream.Dispose();
                throw;
            }
        }

        /// <summary>The groups in the order they first appear in the file.</summary>
        public IReadOnlyList<TdmsChannelGroup> GetChannelGroups()
        {
            return _groups;
        }

        /// <summary>The properties of the file object ("/").</summary>
        public TdmsPropertyCollection GetProperties()
        {
            return _properties;
        }

        public void Close()
        {
            _stream.Dispose();
        }

        private void ReadSegments()
        {
            // The objects of the current segment in raw-data order, each with its raw-data index (null: no data).
            var active = new List<(TdmsObjectEntry Entry, TdmsRawIndex? Index)>();
            long position = 0;
            long length = _stream.Length;
            while (position + LeadInSize <= length)
            {
                _stream.Position = position;
                var leadIn = new TdmsBinaryReader(_stream, false);
                if (leadIn.ReadTag() != "TDSm")
                    throw new InvalidDataException("No TDMS segment at byte " + position + ".");
                uint toc = leadIn.ReadUInt32();
                leadIn.ReadUInt32(); // version: 4712 (1.0) or 4713 (2.0)
                ulong nextOffset = leadIn.ReadUInt64();
                ulong rawOffset = leadIn.ReadUInt64();
                long dataStart = position + LeadInSize + (long)rawOffset;
                // An incomplete last segment has all bits set and runs to the end of the file.
                long end = nextOffset == ulong.MaxValue || position + LeadInSize + (long)nextOffset > length
                    ? length : position + LeadInSize + (long)nextOffset;

                var reader = new TdmsBinaryReader(_stream, (toc & TocBigEndian) != 0);
                if ((toc & TocNewObjList) != 0)
                    active.Clear();
                if ((toc & TocMetaData) != 0)
                    ReadMetadata(reader, active);
                if ((toc & TocRawData) != 0)
                {
                    if ((toc & (TocInterleavedData | TocDaqmxRawData)) != 0)
                        throw new NotSupportedException("Interleaved and DAQmx raw data are not supported.");
                    AddRawData(active, dataStart, end - dataStart, reader.BigEndian);
                }
                position = end;
            }
        }

        private void ReadMetadata(TdmsBinaryReader reader, List<(TdmsObjectEntry Entry, TdmsRawIndex? Index)> active)
        {
            uint objectCount = reader.ReadUInt32();
            for (uint i = 0; i < objectCount; i++)
            {
                TdmsObjectEntry entry = GetObject(reader.ReadString());
                uint indexLength = reader.ReadUInt32();
                TdmsRawIndex? index;
                if (indexLength == 0xFFFFFFFF)
                    index = null;
                else if (indexLength == 0)
                    index = entry.LastIndex;
                else if (indexLength == 0x69120000 || indexLength == 0x69130000)
                    throw new NotSupportedException("DAQmx raw data is not supported.");
                else
                {
                    uint type = reader.ReadUInt32();
                    reader.ReadUInt32(); // array dimension, always 1
                    ulong count = reader.ReadUInt64();
                    ulong bytes = type == TdmsBinaryReader.StringType ? reader.ReadUInt64() : count * (ulong)TdmsBinaryReader.SizeOf(type);
                    index = new TdmsRawIndex(type, (long)count, (long)bytes);
                    entry.LastIndex = index;
                }

                int at = active.FindIndex(a => a.Entry == entry);
                if (at < 0)
                    active.Add((entry, index));
                else
                    active[at] = (entry, index);

                uint propertyCount = reader.ReadUInt32();
                for (uint p = 0; p < propertyCount; p++)
                {
                    string name = reader.ReadString();
                    entry.Properties.Set(name, reader.ReadValue(reader.ReadUInt32()));
                }
            }
        }

        /// <summary>
        /// Records where each channel's values lie: the raw data is a run of chunks, each holding every active
        /// channel's values one channel after another; a cut-off last chunk keeps the values it fully holds.
        /// </summary>
        private static void AddRawData(List<(TdmsObjectEntry Entry, TdmsRawIndex? Index)> active, long start, long size, bool bigEndian)
        {
            long chunkSize = 0;
            foreach (var a in active)
                chunkSize += a.Index?.Bytes ?? 0;
            if (chunkSize == 0)
                return;
            long fullChunks = size / chunkSize;
            long rest = size % chunkSize;
            long offset = 0;
            foreach (var (entry, index) in active)
            {
                if (index == null || entry.Channel == null)
                    continue;
                entry.Channel.AddBlock(new TdmsDataBlock(start + offset, chunkSize, index.Count, fullChunks, index, bigEndian));
                long left = rest - offset;
                long partial = index.Type == TdmsBinaryReader.StringType
                    ? (left >= index.Bytes ? index.Count : 0)
                    : Math.Min(index.Count, Math.Max(0, left) / TdmsBinaryReader.SizeOf(index.Type));
                if (partial > 0)
                    entry.Channel.AddBlock(new TdmsDataBlock(start + fullChunks * chunkSize + offset, chunkSize, partial, 1, index, bigEndian));
                offset += index.Bytes;
            }
        }

        private TdmsObjectEntry GetObject(string path)
        {
            if (_objects.TryGetValue(path, out TdmsObjectEntry? entry))
                return entry;

            List<string> names = SplitPath(path);
            if (names.Count == 0)
                entry = new TdmsObjectEntry(_properties, null);
            else
            {
                TdmsChannelGroup? group = _groups.Find(g => g.Name == names[0]);
                if (group == null)
                {
                    group = new TdmsChannelGroup(names[0]);
                    _groups.Add(group);
                }
                if (names.Count == 1)
                    entry = new TdmsObjectEntry(group.Properties, null);
                else
                {
                    var channel = new TdmsChannel(_stream, names[1]);
                    group.Channels.Add(channel);
                    entry = new TdmsObjectEntry(channel.Properties, channel);
                }
            }
            _objects[path] = entry;
            return entry;
        }

        /// <summary>Splits a path such as /'Group'/'Channel' into its names, turning '' back into '.</summary>
        private static List<string> SplitPath(string path)
        {
            var names = new List<string>();
            int i = 0;
            while (i + 1 < path.Length && path[i] == '/' && path[i + 1] == '\'')
            {
                var name = new StringBuilder();
                for (i += 2; i < path.Length; i++)
                {
                    if (path[i] != '\'')
                        name.Append(path[i]);
                    else if (i + 1 < path.Length && path[i + 1] == '\'')
                        name.Append(path[++i]);
                    else
                        break;
                }
                names.Add(name.ToString());
                i++;
            }
            return names;
        }

        /// <summary>An object of the file, group or channel level, with the raw-data index it last declared.</summary>
        private sealed class TdmsObjectEntry
        {
            public TdmsObjectEntry(TdmsPropertyCollection properties, TdmsChannel? channel)
            {
                Properties = properties;
                Channel = channel;
            }

            public TdmsPropertyCollection Properties { get; }
            public TdmsChannel? Channel { get; }
            public TdmsRawIndex? LastIndex { get; set; }
        }
    }
}
