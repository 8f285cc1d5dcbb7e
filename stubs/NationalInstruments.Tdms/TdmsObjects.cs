// A replacement for NI's TDMS .NET reader (NationalInstruments.Tdms): the groups, channels and properties of a
// TDMS file, written from NI's published description of the file format.
using System;
using System.Collections.Generic;
using System.IO;

namespace NationalInstruments.Tdms
{
    /// <summary>A TDMS object below the file: a channel group or a channel.</summary>
    public interface ITdmsContainerObject
    {
    }

    /// <summary>A channel group of a TDMS file.</summary>
    public class TdmsChannelGroup : ITdmsContainerObject
    {
        internal TdmsChannelGroup(string name)
        {
            Name = name;
        }

        public string Name { get; }

        internal List<TdmsChannel> Channels { get; } = new List<TdmsChannel>();

        internal TdmsPropertyCollection Properties { get; } = new TdmsPropertyCollection();

        /// <summary>The channels in the order they first appear in the file.</summary>
        public IReadOnlyList<TdmsChannel> GetChannels()
        {
            return Channels;
        }
    }

    /// <summary>A channel of a TDMS file; its values are read from the open file on demand.</summary>
    public class TdmsChannel : ITdmsContainerObject
    {
        private readonly FileStream _stream;
        private readonly List<TdmsDataBlock> _blocks = new List<TdmsDataBlock>();

        internal TdmsChannel(FileStream stream, string name)
        {
            _stream = stream;
            Name = name;
        }

        public string Name { get; }

        /// <summary>The number of values over all segments.</summary>
        public long DataCount { get; private set; }

        internal TdmsPropertyCollection Properties { get; } = new TdmsPropertyCollection();

        public TdmsPropertyCollection GetProperties()
        {
            return Properties;
        }

        /// <summary>
        /// Reads up to count values from the given value index on: numbers, bool, string or DateTime (local time).
        /// The array is shorter when the channel ends first.
        /// </summary>
        public object[] GetData(long offset, int count)
        {
            var values = new object[(int)Math.Max(0, Math.Min(count, DataCount - offset))];
            int filled = 0;
            lock (_stream)
            {
                foreach (TdmsDataBlock block in _blocks)
                {
                    if (filled == values.Length)
                        break;
                    long inBlock = block.ValuesPerChunk * block.Chunks;
                    if (offset >= inBlock)
                    {
                        offset -= inBlock;
                        continue;
                    }
                    while (offset < inBlock && filled < values.Length)
                    {
                        long first = offset % block.ValuesPerChunk;
                        int take = (int)Math.Min(block.ValuesPerChunk - first, values.Length - filled);
                        block.Read(_stream, offset / block.ValuesPerChunk, first, values, filled, take);
                        filled += take;
                        offset += take;
                    }
                    offset = 0;
                }
            }
            return values;
        }

        internal void AddBlock(TdmsDataBlock block)
        {
            _blocks.Add(block);
            DataCount += block.ValuesPerChunk * block.Chunks;
        }
    }

    /// <summary>The properties of a TDMS object, found by name.</summary>
    public class TdmsPropertyCollection
    {
        private readonly Dictionary<string, TdmsProperty> _properties = new Dictionary<string, TdmsProperty>();

        /// <summary>The property of that name, or null when the object has none.</summary>
        public TdmsProperty? this[string name]
        {
            get { return _properties.TryGetValue(name, out TdmsProperty? property) ? property : null; }
        }

        /// <summary>A later segment's value replaces an earlier one.</summary>
        internal void Set(string name, object value)
        {
            _properties[name] = new TdmsProperty(value);
        }
    }

    /// <summary>A property of a TDMS object.</summary>
    public class TdmsProperty
    {
        private readonly object _value;

        internal TdmsProperty(object value)
        {
            _value = value;
        }

        /// <summary>The value: a number, bool, string or DateTime (local time).</summary>
        public object GetValue()
        {
            return _value;
        }
    }
}
