// Stands in for the Kafka broker that GalraRio's KafkaController (Confluent.Kafka / librdkafka) produces to.
// Speaks enough of the Kafka wire protocol on 127.0.0.1:19092 for a producer: ApiVersions, Metadata (itself as the
// one broker, every asked topic created with one partition) and Produce (record batches v2, uncompressed or gzip),
// answering with the base offsets it keeps per topic. Each message it gets is written as "[kafka] <topic> <value>".
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GalraRio.Stubs
{
    public static class KafkaStandIn
    {
        public const int Port = 19092;
        private const int NodeId = 0;
        private static readonly Dictionary<string, long> mNextOffsets = new Dictionary<string, long>();
        private static readonly object mLock = new object();
        /// <summary>Every message received, as { topic, value }, in arrival order (lock the list to read it).</summary>
        public static readonly List<string[]> Received = new List<string[]>();

        // api key, min version, max version. Fetch (1) v4 is only listed because librdkafka writes record batches v2
        // only when the broker lists Produce v3 and Fetch v4; a producer never sends it.
        private static readonly short[][] mApis = { new short[] { 0, 3, 7 }, new short[] { 1, 4, 4 }, new short[] { 3, 0, 4 }, new short[] { 18, 0, 3 } };

        public static void Start()
        {
            Program.Listen(Port, Serve);
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    while (true)
                    {
                        byte[] size = ReadExact(stream, 4);
                        if (size == null) return;
                        Reader r = new Reader(ReadExact(stream, new Reader(size).I32()));
                        short key = r.I16(), version = r.I16();
                        int correlation = r.I32();
                        r.Str();
                        Writer w = new Writer();
                        w.I32(correlation);
                        if (key == 18) ApiVersions(version, w);
                        else if (key == 3) Metadata(r, version, w);
                        else if (key == 0) { if (!Produce(r, version, w)) continue; }
                        else return;
                        byte[] body = w.ToArray();
                        Writer frame = new Writer();
                        frame.I32(body.Length);
                        frame.Bytes(body);
                        byte[] bytes = frame.ToArray();
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
                catch (IOException) { }
                catch (SocketException) { }
            }
        }

        private static void ApiVersions(short version, Writer w)
        {
            // A version above 3 is answered in the v0 form with UNSUPPORTED_VERSION and the list, as brokers do.
            bool unsupported = version > 3, flexible = version == 3;
            w.I16((short)(unsupported ? 35 : 0));
            if (flexible) w.UVarInt(mApis.Length + 1); else w.I32(mApis.Length);
            foreach (short[] api in mApis)
            {
                w.I16(api[0]); w.I16(api[1]); w.I16(api[2]);
                if (flexible) w.UVarInt(0);
            }
            if (version >= 1 && !unsupported) w.I32(0);
            if (flexible) w.UVarInt(0);
        }

        private static void Metadata(Reader r, short version, Writer w)
        {
            int count = r.I32();
            List<string> topics = new List<string>();
            for (int i = 0; i < count; i++) topics.Add(r.Str());
            lock (mLock)
            {
                // Every topic asked for is created with one partition and reported without error.
                // The allow_auto_topic_creation flag of Metadata v4 is never read, so creation
                // happens even where a broker would refuse it.
                foreach (string t in topics) if (!mNextOffsets.ContainsKey(t)) mNextOffsets[t] = 0;
                if (count < 0 || (count == 0 && version == 0)) topics.AddRange(mNextOffsets.Keys);
            }
            if (version >= 3) w.I32(0);
            w.I32(1);
            w.I32(NodeId); w.Str("127.0.0.1"); w.I32(Port);
            if (version >= 1) w.Str(null);
            if (version >= 2) w.Str("galrario-standin");
            if (version >= 1) w.I32(NodeId);
            w.I32(topics.Count);
            foreach (string t in topics)
            {
                w.I16(0); w.Str(t);
                if (version >= 1) w.I8(0);
                w.I32(1);
                w.I16(0); w.I32(0); w.I32(NodeId);
                w.I32(1); w.I32(NodeId);
                w.I32(1); w.I32(NodeId);
            }
        }

        /// <summary>
        /// Takes the batches, answers with each topic's base offset; false when acks=0 (no answer).
        /// </summary>
        private static bool Produce(Reader r, short version, Writer w)
        {
            r.Str();
            short acks = r.I16();
            // The producer's timeout is read and ignored. The answer is built as soon as the
            // batches are parsed, whatever acks asks for.
            r.I32();
            int topicCount = r.I32();
            w.I32(topicCount);
            for (int t = 0; t < topicCount; t++)
            {
                string topic = r.Str();
                int partCount = r.I32();
                w.Str(topic);
                w.I32(partCount);
                for (int p = 0; p < partCount; p++)
                {
                    int partition = r.I32();
                    int length = r.I32();
                    byte[] records = length < 0 ? new byte[0] : r.Take(length);
                    short error = 0;
                    long baseOffset = -1;
                    List<string> values = new List<string>();
                    // Only partition 0 exists. Any other partition gets error 3
                    // (UNKNOWN_TOPIC_OR_PARTITION) and base offset -1.
                    if (partition != 0) error = 3;
                    else error = ReadBatches(records, values);
                    if (error == 0)
                    {
                        lock (mLock)
                        {
                            mNextOffsets.TryGetValue(topic, out baseOffset);
                            mNextOffsets[topic] = baseOffset + values.Count;
                            foreach (string v in values)
                            {
                                Console.WriteLine("[kafka] " + topic + " " + v);
                                lock (Received) Received.Add(new[] { topic, v });
                            }
                        }
                    }
                    w.I32(partition); w.I16(error); w.I64(baseOffset); w.I64(-1);
                    if (version >= 5) w.I64(0);
                }
            }
            // Throttle time is always 0, and log-append time is -1 for every partition.
            w.I32(0);
            return acks != 0;
        }

        /// <summary>
        /// Record batches v2 → values (UTF-8); returns a Kafka error code (2 corrupt, 76 unsupported compression)
        /// </summary>
        private static short ReadBatches(byte[] data, List<string> values)
        {
            Reader r = new Reader(data);
            while (r.Left >= 12)
            {
                r.I64();
                Reader b = new Reader(r.Take(r.I32()));
                // The partition leader epoch and the batch CRC are skipped without checking. A
                // damaged batch is not reported as corrupt the way a broker's CRC check would
                // report it; error 2 comes only from a magic byte other than 2.
                b.I32();
                if (b.I8() != 2) return 2;
                b.I32();
                short attributes = b.I16();
                b.Take(4 + 8 + 8 + 8 + 2 + 4);
                int count = b.I32();
                byte[] body = b.Take(b.Left);
                int codec = attributes & 7;
                if (codec == 1)
                {
                    using (MemoryStream ms = new MemoryStream())
                    using (GZipStream gz = new GZipStream(new MemoryStream(body), CompressionMode.Decompress))
                    {
                        gz.CopyTo(ms);
                        body = ms.ToArray();
                    }
                }
                else if (codec != 0) return 76;
                Reader rec = new Reader(body);
                for (int i = 0; i < count; i++)
                {
                    Reader one = new Reader(rec.Take((int)rec.VarLong()));
                    one.I8();
                    one.VarLong();
                    one.VarLong();
                    long keyLen = one.VarLong();
                    if (keyLen > 0) one.Take((int)keyLen);
                    long valueLen = one.VarLong();
                    // Record keys and headers are dropped; only the value is kept. A negative
                    // length is recorded as the text "null".
                    values.Add(valueLen < 0 ? "null" : Encoding.UTF8.GetString(one.Take((int)valueLen)));
                }
            }
            return 0;
        }

        private static byte[] ReadExact(Stream s, int n)
        {
            byte[] buf = new byte[n];
            for (int got = 0; got < n;)
            {
                int k = s.Read(buf, got, n - got);
                if (k <= 0) return null;
                got += k;
            }
            return buf;
        }

        /// <summary>
        /// Big-endian reader of Kafka primitives
        /// </summary>
        private class Reader
        {
            private readonly byte[] mData;
            private int mPos;
            public Reader(byte[] data) { mData = data ?? throw new IOException("connection closed"); }
            public int Left => mData.Length - mPos;
            public byte[] Take(int n)
            {
                if (n < 0 || n > Left) throw new IOException("short frame");
                byte[] b = new byte[n];
                Array.Copy(mData, mPos, b, 0, n);
                mPos += n;
                return b;
            }
            private long Num(int n) { long v = 0; foreach (byte x in Take(n)) v = (v << 8) | x; return v; }
            public sbyte I8() => (sbyte)Num(1);
            public short I16() => (short)Num(2);
            public int I32() => (int)Num(4);
            public long I64() => Num(8);
            public string Str() { short n = I16(); return n < 0 ? null : Encoding.UTF8.GetString(Take(n)); }
            public long VarLong()
            {
                ulong v = 0;
                for (int shift = 0; ; shift += 7)
                {
                    byte b = Take(1)[0];
                    v |= (ulong)(b & 0x7F) << shift;
                    if ((b & 0x80) == 0) break;
                }
                return (long)(v >> 1) ^ -(long)(v & 1);
            }
        }

        /// <summary>
        /// Big-endian writer of Kafka primitives
        /// </summary>
        private class Writer
        {
            private readonly MemoryStream mStream = new MemoryStream();
            public void Bytes(byte[] b) => mStream.Write(b, 0, b.Length);
            private void Num(long v, int n) { for (int i = n - 1; i >= 0; i--) mStream.WriteByte((byte)(v >> (8 * i))); }
            public void I8(sbyte v) => Num(v, 1);
            public void I16(short v) => Num(v, 2);
            public void I32(int v) => Num(v, 4);
            public void I64(long v) => Num(v, 8);
            public void Str(string s)
            {
                if (s == null) { I16(-1); return; }
                byte[] b = Encoding.UTF8.GetBytes(s);
                I16((short)b.Length);
                Bytes(b);
            }
            public void UVarInt(int v)
            {
                uint u = (uint)v;
                while (u >= 0x80) { mStream.WriteByte((byte)(u | 0x80)); u >>= 7; }
                mStream.WriteByte((byte)u);
            }
            public byte[] ToArray() => mStream.ToArray();
        }
    }
}
