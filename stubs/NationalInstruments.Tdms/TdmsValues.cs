// A replacement for NI's TDMS .NET reader (NationalInstruments.Tdms): decoding of TDMS values and raw data,
// written from NI's published description of the file format.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace NationalInstruments.Tdms
{
    /// <summary>Reads lead-in, metadata and values in the byte order of a segment.</summary>
    internal sealed class TdmsBinaryReader
    {
        public const uint StringType = 0x20;
        private const uint TimeStampType = 0x44;
        private static readonly DateTime Epoch = new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly Stream _stream;
        private readonly byte[] _buffer = new byte[16];

        public TdmsBinaryReader(Stream stream, bool bigEndian)
        {
            _stream = stream;
            BigEndian = bigEndian;
        }

        public bool BigEndian { get; }

        public string ReadTag()
        {
            _stream.ReadExactly(_buffer, 0, 4);
            return Encoding.ASCII.GetString(_buffer, 0, 4);
        }

        public uint ReadUInt32()
        {
            return (uint)ReadValue(7);
        }

        public ulong ReadUInt64()
        {
            return (ulong)ReadValue(8);
        }

        public string ReadString()
        {
            var bytes = new byte[ReadUInt32()];
            _stream.ReadExactly(bytes);
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>Reads one value of a TDMS data type (a property value or a metadata number).</summary>
        public object ReadValue(uint type)
        {
            if (type == StringType)
                return ReadString();
            _stream.ReadExactly(_buffer, 0, SizeOf(type));
            return Decode(_buffer, type, BigEndian);
        }

        /// <summary>Size in bytes of a value of a fixed-size TDMS data type.</summary>
        public static int SizeOf(uint type)
        {
            switch (type)
            {
                case 1: case 5: case 0x21: return 1;  // I8, U8, Boolean
                case 2: case 6: return 2;             // I16, U16
                case 3: case 7: case 9: case 0x19: return 4;   // I32, U32, SGL (with unit)
                case 4: case 8: case 10: case 0x1A: return 8;  // I64, U64, DBL (with unit)
                case TimeStampType: return 16;
                default: throw new NotSupportedException("TDMS data type 0x" + type.ToString("X") + " is not supported.");
            }
        }

        /// <summary>Decodes one fixed-size value; timestamps become local DateTime values.</summary>
        public static object Decode(ReadOnlySpan<byte> source, uint type, bool bigEndian)
        {
            int size = SizeOf(type);
            Span<byte> b = stackalloc byte[16];
            source.Slice(0, size).CopyTo(b);
            if (bigEndian)
                b.Slice(0, size).Reverse();  // a big-endian timestamp (seconds, fraction) reversed is the little-endian (fraction, seconds)
            switch (type)
            {
                case 1: return (sbyte)b[0];
                case 2: return BinaryPrimitives.ReadInt16LittleEndian(b);
                case 3: return BinaryPrimitives.ReadInt32LittleEndian(b);
                case 4: return BinaryPrimitives.ReadInt64LittleEndian(b);
                case 5: return b[0];
                case 6: return BinaryPrimitives.ReadUInt16LittleEndian(b);
                case 7: return BinaryPrimitives.ReadUInt32LittleEndian(b);
                case 8: return BinaryPrimitives.ReadUInt64LittleEndian(b);
                case 9: case 0x19: return BinaryPrimitives.ReadSingleLittleEndian(b);
                case 10: case 0x1A: return BinaryPrimitives.ReadDoubleLittleEndian(b);
                case 0x21: return b[0] != 0;
                default:
                    // Seconds since 1904-01-01 UTC plus a fraction in units of 2^-64 s, rounded to 100 ns ticks.
                    ulong fraction = BinaryPrimitives.ReadUInt64LittleEndian(b);
                    long seconds = BinaryPrimitives.ReadInt64LittleEndian(b.Slice(8));
                    long ticks = (long)(((UInt128)fraction * TimeSpan.TicksPerSecond + ((UInt128)1 << 63)) >> 64);
                    return Epoch.AddTicks(seconds * TimeSpan.TicksPerSecond + ticks).ToLocalTime();
            }
        }
    }

    /// <summary>A channel's raw-data index in a segment: data type, values per chunk and their size in bytes.</summary>
    internal sealed class TdmsRawIndex
    {
        public TdmsRawIndex(uint type, long count, long bytes)
        {
            Type = type;
            Count = count;
            Bytes = bytes;
        }

        public uint Type { get; }
        public long Count { get; }
        public long Bytes { get; }
    }

    /// <summary>Where a run of a channel's values lies: Chunks chunks, Stride bytes apart, each holding ValuesPerChunk values.</summary>
    internal sealed class TdmsDataBlock
    {
        private readonly long _start;
        private readonly long _stride;
        private readonly TdmsRawIndex _index;
        private readonly bool _bigEndian;

        public TdmsDataBlock(long start, long stride, long valuesPerChunk, long chunks, TdmsRawIndex index, bool bigEndian)
        {
            _start = start;
            _stride = stride;
            ValuesPerChunk = valuesPerChunk;
            Chunks = chunks;
            _index = index;
            _bigEndian = bigEndian;
        }

        public long ValuesPerChunk { get; }
        public long Chunks { get; }

        /// <summary>Reads count values of one chunk, from value index first on, into values at position at.</summary>
        public void Read(Stream stream, long chunk, long first, object[] values, int at, int count)
        {
            long chunkStart = _start + chunk * _stride;
            if (_index.Type == TdmsBinaryReader.StringType)
            {
                // A table of end offsets (u32 each), then the UTF-8 bytes of all strings of the chunk.
                var bytes = new byte[_index.Bytes];
                stream.Position = chunkStart;
                stream.ReadExactly(bytes);
                int table = (int)_index.Count * 4;
                for (int i = 0; i < count; i++)
                {
                    long n = first + i;
                    int from = n == 0 ? 0 : (int)EndOffset(bytes, n - 1);
                    values[at + i] = Encoding.UTF8.GetString(bytes, table + from, (int)EndOffset(bytes, n) - from);
                }
                return;
            }

            int size = TdmsBinaryReader.SizeOf(_index.Type);
            var data = new byte[count * size];
            stream.Position = chunkStart + first * size;
            stream.ReadExactly(data);
            for (int i = 0; i < count; i++)
                values[at + i] = TdmsBinaryReader.Decode(data.AsSpan(i * size), _index.Type, _bigEndian);
        }

        private uint EndOffset(byte[] bytes, long n)
        {
            var span = bytes.AsSpan((int)n * 4, 4);
            return _bigEndian ? BinaryPrimitives.ReadUInt32BigEndian(span) : BinaryPrimitives.ReadUInt32LittleEndian(span);
        }
    }
}
