using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Enterprise.Tests
{
    /// <summary>
    /// Writes the bytes of a small TDMS file (lead-in, metadata, raw data, little-endian, version 2.0): groups and
    /// channels of double or DateTime data with string, double and DateTime properties.
    /// </summary>
    internal sealed class TdmsTestFile
    {
        private static readonly DateTime Epoch = new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private readonly List<(string Path, Array? Data, (string Name, object Value)[] Properties)> _objects =
            new List<(string, Array?, (string, object)[])>();

        /// <summary>
        /// Group G: timestamp channel Time and double channel A (values 0..999, 1 kHz from start, unit "g");
        /// group H: channel A (values 0..9) without wf_increment.
        /// </summary>
        public static TdmsTestFile Sample(DateTime start)
        {
            var time = new DateTime[1000];
            var values = new double[1000];
            for (int i = 0; i < 1000; i++)
            {
                time[i] = start.AddTicks(i * TimeSpan.TicksPerMillisecond);
                values[i] = i;
            }
            var small = new double[10];
            for (int i = 0; i < 10; i++)
                small[i] = i;
            return new TdmsTestFile()
                .Group("G")
                .Channel("G", "Time", time)
                .Channel("G", "A", values, ("wf_increment", 0.001), ("wf_start_time", start), ("unit_string", "g"))
                .Group("H")
                .Channel("H", "A", small);
        }

        public TdmsTestFile Group(string name, params (string Name, object Value)[] properties)
        {
            _objects.Add(("/" + Quote(name), null, properties));
            return this;
        }

        public TdmsTestFile Channel(string group, string name, Array data, params (string Name, object Value)[] properties)
        {
            _objects.Add(("/" + Quote(group) + "/" + Quote(name), data, properties));
            return this;
        }

        /// <summary>
        /// Writes the file, each channel's data split evenly over the segments. The first segment holds the file
        /// object, all objects and their properties; later ones list only the channels, with index 0 ("same as
        /// the previous segment") where the value count is unchanged.
        /// </summary>
        public void Save(string path, int segments = 1)
        {
            using var file = new BinaryWriter(File.Create(path));
            var previous = new long[_objects.Count];
            for (int s = 0; s < segments; s++)
            {
                var meta = new BinaryWriter(new MemoryStream());
                var raw = new BinaryWriter(new MemoryStream());
                var listed = new List<int>();
                for (int o = 0; o < _objects.Count; o++)
                    if (s == 0 || _objects[o].Data != null)
                        listed.Add(o);
                meta.Write((uint)listed.Count + (s == 0 ? 1u : 0u));
                if (s == 0)
                {
                    WriteString(meta, "/");
                    meta.Write(0xFFFFFFFFu);
                    meta.Write(0u);
                }
                foreach (int o in listed)
                {
                    var (objectPath, data, properties) = _objects[o];
                    WriteString(meta, objectPath);
                    if (data == null)
                        meta.Write(0xFFFFFFFFu);
                    else
                    {
                        int from = data.Length * s / segments, to = data.Length * (s + 1) / segments;
                        if (s > 0 && to - from == previous[o])
                            meta.Write(0u);
                        else
                        {
                            meta.Write(20u);
                            meta.Write(TypeOf(data.GetValue(0)!));
                            meta.Write(1u);
                            meta.Write((ulong)(to - from));
                        }
                        previous[o] = to - from;
                        for (int i = from; i < to; i++)
                            WriteValue(raw, data.GetValue(i)!);
                    }
                    meta.Write(s == 0 ? (uint)properties.Length : 0u);
                    if (s == 0)
                        foreach (var (name, value) in properties)
                        {
                            WriteString(meta, name);
                            meta.Write(TypeOf(value));
                            WriteValue(meta, value);
                        }
                }

                // Lead-in: tag, ToC (metadata, new object list on the first segment, raw data), version,
                // next-segment offset and raw-data offset, both counted from the end of the lead-in.
                file.Write(Encoding.ASCII.GetBytes("TDSm"));
                file.Write((1u << 1) | (s == 0 ? 1u << 2 : 0u) | (1u << 3));
                file.Write(4713u);
                file.Write((ulong)(meta.BaseStream.Length + raw.BaseStream.Length));
                file.Write((ulong)meta.BaseStream.Length);
                file.Write(((MemoryStream)meta.BaseStream).ToArray());
                file.Write(((MemoryStream)raw.BaseStream).ToArray());
            }
        }

        private static string Quote(string name)
        {
            return "'" + name.Replace("'", "''") + "'";
        }

        private static uint TypeOf(object value)
        {
            return value is string ? 0x20u : value is DateTime ? 0x44u : 10u;
        }

        private static void WriteString(BinaryWriter writer, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            writer.Write((uint)bytes.Length);
            writer.Write(bytes);
        }

        private static void WriteValue(BinaryWriter writer, object value)
        {
            if (value is string text)
                WriteString(writer, text);
            else if (value is DateTime time)
            {
                // Fraction of a second in units of 2^-64 s, then whole seconds since 1904-01-01 UTC.
                long ticks = (time.ToUniversalTime() - Epoch).Ticks;
                writer.Write((ulong)(((UInt128)(ulong)(ticks % TimeSpan.TicksPerSecond) << 64) / TimeSpan.TicksPerSecond));
                writer.Write(ticks / TimeSpan.TicksPerSecond);
            }
            else
                writer.Write(Convert.ToDouble(value));
        }
    }
}
