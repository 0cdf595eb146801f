// Stand-in for Microsoft SQL Server (which can't be had on these machines): the TDS 7.4 wire format
// that Mono's System.Data.SqlClient speaks - packets, tokens, and the types and values of columns
// and parameters. Written from the protocol, only as far as the platform's SqlClient use needs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>Packet layer: a message is one or more packets, the last one marked end-of-message.</summary>
    internal sealed class TdsStream
    {
        private readonly Stream m_stream;
        private byte m_packetId;
        public int PacketSize = 4096;

        public TdsStream(Stream stream) { m_stream = stream; }

        /// <summary>Reads one message; false at end of stream.</summary>
        public bool ReadMessage(out byte type, out byte status, out byte[] data)
        {
            var body = new MemoryStream();
            type = 0; status = 0; data = null;
            var header = new byte[8];
            bool first = true;
            while (true)
            {
                if (!ReadExact(header, 8)) return false;
                if (first) { type = header[0]; status = header[1]; first = false; }
                int length = (header[2] << 8) | header[3];
                var part = new byte[length - 8];
                if (!ReadExact(part, part.Length)) return false;
                body.Write(part, 0, part.Length);
                if ((header[1] & 0x01) != 0) break;
            }
            data = body.ToArray();
            return true;
        }

        private bool ReadExact(byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = m_stream.Read(buffer, read, count - read);
                if (n <= 0) return false;
                read += n;
            }
            return true;
        }

        public void WritePacket(byte type, byte[] data, int offset, int count, bool last)
        {
            var packet = new byte[count + 8];
            packet[0] = type;
            packet[1] = (byte)(last ? 0x01 : 0x00);
            packet[2] = (byte)((count + 8) >> 8);
            packet[3] = (byte)(count + 8);
            // Bytes 4 and 5, the SPID, stay zero in every packet. SQL Server puts the session's id
            // there.
            packet[6] = ++m_packetId;
            Buffer.BlockCopy(data, offset, packet, 8, count);
            m_stream.Write(packet, 0, packet.Length);
            if (last) m_stream.Flush();
        }
    }

    /// <summary>Builds a reply (tabular result, type 4), sending full packets as it fills.</summary>
    internal sealed class TdsWriter
    {
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // Latin1, CI_AS
        public static readonly Encoding Ansi = Encoding.GetEncoding(1252);
        private readonly TdsStream m_stream;
        private byte[] m_buf = new byte[8192];
        private int m_len;

        public TdsWriter(TdsStream stream) { m_stream = stream; }

        private void Ensure(int more)
        {
            if (m_len + more > m_buf.Length) Array.Resize(ref m_buf, Math.Max(m_buf.Length * 2, m_len + more));
        }

        public void Byte(int b) { Ensure(1); m_buf[m_len++] = (byte)b; }
        public void Bytes(byte[] b) { Ensure(b.Length); Buffer.BlockCopy(b, 0, m_buf, m_len, b.Length); m_len += b.Length; }
        public void UShort(int v) { Byte(v); Byte(v >> 8); }
        public void Int(int v) { UShort(v); UShort(v >> 16); }
        public void Long(long v) { Int((int)v); Int((int)(v >> 32)); }
        public void BVarChar(string s) { s = s ?? ""; Byte(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public void USVarChar(string s) { s = s ?? ""; UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        /// <summary>Sends whole packets of what is buffered; the rest stays for the next call.</summary>
        public void FlushFull()
        {
            int size = m_stream.PacketSize - 8;
            int offset = 0;
            while (m_len - offset > size)
            {
                m_stream.WritePacket(4, m_buf, offset, size, false);
                offset += size;
            }
            if (offset > 0)
            {
                Buffer.BlockCopy(m_buf, offset, m_buf, 0, m_len - offset);
                m_len -= offset;
            }
        }

        /// <summary>Ends the message.</summary>
        public void Send()
        {
            FlushFull();
            m_stream.WritePacket(4, m_buf, 0, m_len, true);
            m_len = 0;
        }

        // Tokens
        public const int DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;

        public void Done(int token, int status, int curCmd, long rows)
        {
            Byte(token); UShort(status); UShort(curCmd); Long(rows);
        }

        public void Error(int number, int cls, string message, string server, string proc = "", int line = 1, bool info = false)
        {
            var m = Encoding.Unicode.GetBytes(message ?? "");
            int length = 4 + 1 + 1 + 2 + m.Length + 1 + (server ?? "").Length * 2 + 1 + (proc ?? "").Length * 2 + 4;
            Byte(info ? 0xAB : 0xAA); UShort(length); Int(number); Byte(1); Byte(cls);
            UShort(message.Length); Bytes(m); BVarChar(server); BVarChar(proc); Int(line);
        }

        public void EnvChange(int type, string newValue, string oldValue)
        {
            newValue = newValue ?? ""; oldValue = oldValue ?? "";
            Byte(0xE3); UShort(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2);
            Byte(type); BVarChar(newValue); BVarChar(oldValue);
        }

        public void EnvChangeBytes(int type, byte[] newValue, byte[] oldValue)
        {
            newValue = newValue ?? new byte[0]; oldValue = oldValue ?? new byte[0];
            Byte(0xE3); UShort(1 + 1 + newValue.Length + 1 + oldValue.Length);
            Byte(type); Byte(newValue.Length); Bytes(newValue); Byte(oldValue.Length); Bytes(oldValue);
        }

        public void LoginAck(string progName)
        {
            Byte(0xAD); UShort(1 + 4 + 1 + progName.Length * 2 + 4);
            // The TDS version and the program version after the name are fixed. SQL Server reports
            // its own build there.
            Byte(1); Byte(0x74); Byte(0x00); Byte(0x00); Byte(0x04);
            BVarChar(progName); Byte(11); Byte(0); Byte(0); Byte(1);
        }

        public void ColMetadata(IList<TdsType> types, IList<string> names)
        {
            Byte(0x81); UShort(types.Count);
            for (int i = 0; i < types.Count; i++)
            {
                Int(0); UShort((types[i].Nullable ? 0x0001 : 0) | 0x0008);
                types[i].WriteInfo(this);
                BVarChar(names[i]);
            }
        }

        public void ReturnValue(int ordinal, string name, TdsType type, object value)
        {
            Byte(0xAC); UShort(ordinal); BVarChar(name); Byte(0x01); Int(0); UShort(0x0001);
            type.WriteInfo(this);
            type.WriteValue(this, value);
        }
    }

    /// <summary>Reads the little-endian fields of a request.</summary>
    internal sealed class TdsReader
    {
        public readonly byte[] Data;
        public int Pos;
        public TdsReader(byte[] data, int pos = 0) { Data = data; Pos = pos; }
        public bool More => Pos < Data.Length;
        public byte Byte() => Data[Pos++];
        public int UShort() { int v = Data[Pos] | (Data[Pos + 1] << 8); Pos += 2; return v; }
        public int Int() { int v = BitConverter.ToInt32(Data, Pos); Pos += 4; return v; }
        public long Long() { long v = BitConverter.ToInt64(Data, Pos); Pos += 8; return v; }
        public byte[] Bytes(int n) { var b = new byte[n]; Buffer.BlockCopy(Data, Pos, b, 0, n); Pos += n; return b; }
        public string Unicode(int chars) { var s = Encoding.Unicode.GetString(Data, Pos, chars * 2); Pos += chars * 2; return s; }
        public string BVarChar() => Unicode(Byte());
        public string USVarChar() => Unicode(UShort());

        /// <summary>Skips the ALL_HEADERS block that starts batch, RPC and transaction requests.</summary>
        public void SkipAllHeaders()
        {
            int total = BitConverter.ToInt32(Data, Pos);
            Pos += total;
        }
    }

    /// <summary>A TDS type: its TYPE_INFO and how its values are read and written.</summary>
    internal sealed class TdsType
    {
        public byte Code;
        public int MaxLen;
        public byte Precision, Scale;
        public byte[] Collation = TdsWriter.Collation;

        // Type codes
        public const byte IntN = 0x26, BitN = 0x68, FltN = 0x6D, DecimalN = 0x6A, NumericN = 0x6C, MoneyN = 0x6E,
            DateTimeN = 0x6F, DateN = 0x28, TimeN = 0x29, DateTime2N = 0x2A, DateTimeOffsetN = 0x2B, Guid = 0x24,
            NVarChar = 0xE7, NChar = 0xEF, VarChar = 0xA7, Char = 0xAF, VarBinary = 0xA5, Binary = 0xAD,
            Text = 0x23, NText = 0x63, Image = 0x22, Variant = 0x62, Xml = 0xF1;

        public static TdsType Of(byte code, int maxLen = 0, byte precision = 0, byte scale = 0)
            => new TdsType { Code = code, MaxLen = maxLen, Precision = precision, Scale = scale };

        public bool Nullable = true;

        /// <summary>The type of a NOT NULL result column: SQL Server sends fixed-length types there, and SqlClient
        /// reads a column without its nullable flag as such (no length byte before each value).</summary>
        public TdsType NotNull()
        {
            byte code = Code == IntN ? (byte)(MaxLen == 1 ? 0x30 : MaxLen == 2 ? 0x34 : MaxLen == 4 ? 0x38 : 0x7F)
                : Code == BitN ? (byte)0x32 : Code == FltN ? (byte)(MaxLen == 4 ? 0x3B : 0x3E)
                : Code == MoneyN ? (byte)(MaxLen == 4 ? 0x7A : 0x3C) : Code == DateTimeN ? (byte)(MaxLen == 4 ? 0x3A : 0x3D) : Code;
            return new TdsType { Code = code, MaxLen = MaxLen, Precision = Precision, Scale = Scale, Collation = Collation, Nullable = false };
        }

        private static int FixedLength(byte code)
        {
            switch (code)
            {
                case 0x1F: return 0;
                case 0x30: case 0x32: return 1;
                case 0x34: return 2;
                case 0x38: case 0x3B: case 0x7A: case 0x3A: return 4;
                case 0x7F: case 0x3E: case 0x3C: case 0x3D: return 8;
                default: return -1;
            }
        }

        private bool IsUShortLen => Code == NVarChar || Code == NChar || Code == VarChar || Code == Char || Code == VarBinary || Code == Binary;
        private bool IsLongLen => Code == Text || Code == NText || Code == Image || Code == Variant;
        private bool HasCollation => Code == NVarChar || Code == NChar || Code == VarChar || Code == Char || Code == Text || Code == NText;
        public bool IsPlp => (IsUShortLen && MaxLen == 0xFFFF) || Code == Xml;
        public bool IsString => HasCollation || Code == Xml;

        public static TdsType ReadInfo(TdsReader r)
        {
            var t = new TdsType { Code = r.Byte() };
            int fixedLen = FixedLength(t.Code);
            if (fixedLen >= 0) { t.MaxLen = fixedLen; return t; }
            switch (t.Code)
            {
                case DateN: t.MaxLen = 3; break;
                case TimeN: case DateTime2N: case DateTimeOffsetN: t.Scale = r.Byte(); break;
                case DecimalN: case NumericN: t.MaxLen = r.Byte(); t.Precision = r.Byte(); t.Scale = r.Byte(); break;
                case Xml: if (r.Byte() != 0) { r.BVarChar(); r.BVarChar(); r.USVarChar(); } t.MaxLen = 0xFFFF; break;
                default:
                    if (t.IsUShortLen) t.MaxLen = r.UShort();
                    else if (t.IsLongLen) t.MaxLen = r.Int();
                    else t.MaxLen = r.Byte();
                    if (t.HasCollation) t.Collation = r.Bytes(5);
                    break;
            }
            return t;
        }

        public void WriteInfo(TdsWriter w)
        {
            w.Byte(Code);
            if (FixedLength(Code) >= 0) return;
            switch (Code)
            {
                case DateN: return;
                case TimeN: case DateTime2N: case DateTimeOffsetN: w.Byte(Scale); return;
                case DecimalN: case NumericN: w.Byte(MaxLen); w.Byte(Precision); w.Byte(Scale); return;
                case Xml: w.Byte(0); return;
            }
            if (IsUShortLen) w.UShort(MaxLen);
            else if (IsLongLen) w.Int(MaxLen);
            else w.Byte(MaxLen);
            if (HasCollation) w.Bytes(Collation);
        }

        /// <summary>Reads a parameter value (as sent in an RPC request); DBNull for NULL.</summary>
        public object ReadValue(TdsReader r)
        {
            int fixedLen = FixedLength(Code);
            if (fixedLen >= 0) return fixedLen == 0 ? DBNull.Value : Decode(Code, 0, r.Bytes(fixedLen));
            if (IsPlp)
            {
                ulong total = (ulong)r.Long();
                if (total == ulong.MaxValue) return DBNull.Value;
                var ms = new MemoryStream();
                int chunk;
                while ((chunk = r.Int()) != 0) ms.Write(r.Bytes(chunk), 0, chunk);
                return Decode(Code, Scale, ms.ToArray());
            }
            if (IsUShortLen)
            {
                int len = r.UShort();
                return len == 0xFFFF ? DBNull.Value : Decode(Code, Scale, r.Bytes(len));
            }
            if (IsLongLen)
            {
                int len = r.Int();
                if (Code == Variant)
                {
                    if (len == 0) return DBNull.Value;
                    byte baseType = r.Byte();
                    int props = r.Byte();
                    var p = r.Bytes(props);
                    byte scale = (baseType == TimeN || baseType == DateTime2N || baseType == DateTimeOffsetN) ? p[0]
                        : (baseType == DecimalN || baseType == NumericN) ? p[1] : (byte)0;
                    return Decode(baseType, scale, r.Bytes(len - 2 - props));
                }
                return len == -1 ? DBNull.Value : Decode(Code, 0, r.Bytes(len));
            }
            int blen = r.Byte();
            if (blen == 0) return DBNull.Value;
            return Decode(Code, Scale, r.Bytes(blen));
        }

        private static readonly DateTime Base1900 = new DateTime(1900, 1, 1);

        private static object Decode(byte code, byte scale, byte[] b)
        {
            switch (code)
            {
                case 0x30: return b[0];
                case 0x32: case BitN: return b[0] != 0;
                case 0x34: return BitConverter.ToInt16(b, 0);
                case 0x38: return BitConverter.ToInt32(b, 0);
                case 0x7F: return BitConverter.ToInt64(b, 0);
                case IntN:
                    return b.Length == 1 ? (object)b[0] : b.Length == 2 ? BitConverter.ToInt16(b, 0)
                        : b.Length == 4 ? (object)BitConverter.ToInt32(b, 0) : BitConverter.ToInt64(b, 0);
                case 0x3B: return BitConverter.ToSingle(b, 0);
                case 0x3E: return BitConverter.ToDouble(b, 0);
                case FltN: return b.Length == 4 ? (object)BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
                case 0x3C: case 0x7A: case MoneyN:
                    if (b.Length == 4) return BitConverter.ToInt32(b, 0) / 10000m;
                    return (((long)BitConverter.ToInt32(b, 0) << 32) | (uint)BitConverter.ToInt32(b, 4)) / 10000m;
                case 0x3D: case 0x3A: case DateTimeN:
                    if (b.Length == 4)
                        return Base1900.AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2));
                    return Base1900.AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) / 0.3));
                case DecimalN: case NumericN:
                {
                    var mag = new byte[b.Length]; // magnitude plus a zero byte so it stays positive
                    Buffer.BlockCopy(b, 1, mag, 0, b.Length - 1);
                    var value = new BigInteger(mag);
                    if (b[0] == 0) value = -value;
                    return decimal.Parse(value.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture) / Pow10(scale);
                }
                case DateN: return new DateTime(0001, 1, 1).AddDays(b[0] | (b[1] << 8) | (b[2] << 16));
                case TimeN: return new TimeSpan(TimeTicks(b, 0, b.Length, scale));
                case DateTime2N:
                    return new DateTime(0001, 1, 1).AddDays(b[b.Length - 3] | (b[b.Length - 2] << 8) | (b[b.Length - 1] << 16))
                        .AddTicks(TimeTicks(b, 0, b.Length - 3, scale));
                case DateTimeOffsetN:
                {
                    int n = b.Length - 5;
                    var utc = new DateTime(0001, 1, 1).AddDays(b[n] | (b[n + 1] << 8) | (b[n + 2] << 16)).AddTicks(TimeTicks(b, 0, n, scale));
                    return utc.AddMinutes(BitConverter.ToInt16(b, n + 3));
                }
                case Guid: return new Guid(b);
                case NVarChar: case NChar: case NText: case Xml: return Encoding.Unicode.GetString(b);
                case VarChar: case Char: case Text: return TdsWriter.Ansi.GetString(b);
                default: return b;
            }
        }

        private static long TimeTicks(byte[] b, int offset, int count, byte scale)
        {
            long units = 0;
            for (int i = count - 1; i >= 0; i--) units = (units << 8) | b[offset + i];
            for (int i = scale; i < 7; i++) units *= 10;
            return units;
        }

        private static decimal Pow10(int n) { decimal d = 1; for (int i = 0; i < n; i++) d *= 10; return d; }

        private static int TimeLength(byte scale) => scale <= 2 ? 3 : scale <= 4 ? 4 : 5;

        /// <summary>Writes a value of this type (row data or output parameter); null/DBNull for NULL.</summary>
        public void WriteValue(TdsWriter w, object value)
        {
            bool isNull = value == null || value is DBNull;
            if (IsPlp)
            {
                if (isNull) { w.Long(-1); return; }
                var data = Encode(value);
                w.Long(data.Length);
                if (data.Length > 0) { w.Int(data.Length); w.Bytes(data); }
                w.Int(0);
                return;
            }
            if (IsUShortLen)
            {
                if (isNull) { w.UShort(0xFFFF); return; }
                var data = Encode(value);
                w.UShort(data.Length); w.Bytes(data);
                return;
            }
            if (FixedLength(Code) >= 0)
            {
                w.Bytes(isNull ? new byte[MaxLen] : Encode(value));
                return;
            }
            if (IsLongLen)
            {
                // Only sql_variant is written here (never in results): sent as nvarchar text.
                if (isNull) { w.Int(0); return; }
                var data = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                w.Int(data.Length + 2 + 7); w.Byte(NVarChar); w.Byte(7); w.Bytes(Collation); w.UShort(8000); w.Bytes(data);
                return;
            }
            if (isNull) { w.Byte(0); return; }
            var bytes = Encode(value);
            w.Byte(bytes.Length); w.Bytes(bytes);
        }

        private byte[] Encode(object v)
        {
            switch (Code)
            {
                case 0x30: case 0x34: case 0x38: case 0x7F: case IntN:
                {
                    long n = Conv.ToLong(v);
                    int len = Code == 0x30 ? 1 : Code == 0x34 ? 2 : Code == 0x38 ? 4 : Code == 0x7F ? 8 : MaxLen;
                    // The message always names int, even when the column is smallint or tinyint.
                    // SQL Server names the actual target type.
                    if ((len == 4 && (n > int.MaxValue || n < int.MinValue)) || (len == 2 && (n > short.MaxValue || n < short.MinValue))
                        || (len == 1 && (n > 255 || n < 0)))
                        throw new SqlError(8115, "Arithmetic overflow error converting expression to data type int.");
                    var b = BitConverter.GetBytes(n);
                    Array.Resize(ref b, len);
                    return b;
                }
                case 0x32: case BitN: return new[] { (byte)(Conv.ToBool(v) ? 1 : 0) };
                case 0x3B: return BitConverter.GetBytes((float)Conv.ToDouble(v));
                case 0x3E: return BitConverter.GetBytes(Conv.ToDouble(v));
                case FltN: return MaxLen == 4 ? BitConverter.GetBytes((float)Conv.ToDouble(v)) : BitConverter.GetBytes(Conv.ToDouble(v));
                case 0x3C: case 0x7A: case MoneyN:
                {
                    long m = (long)Math.Round(Conv.ToDecimal(v) * 10000m);
                    if (MaxLen == 4 || Code == 0x7A) return BitConverter.GetBytes((int)m);
                    var b = new byte[8];
                    Buffer.BlockCopy(BitConverter.GetBytes((int)(m >> 32)), 0, b, 0, 4);
                    Buffer.BlockCopy(BitConverter.GetBytes((int)m), 0, b, 4, 4);
                    return b;
                }
                case 0x3D: case 0x3A: case DateTimeN:
                {
                    var d = Conv.ToDateTime(v);
                    // Dates before 1900 are raised to 1900 here, and smalldatetime gets no upper
                    // bound. SQL Server accepts datetime back to 1753 and raises a conversion
                    // error for any value out of a type's range.
                    if (d < Base1900) d = Base1900;
                    int days = (int)(d.Date - Base1900).TotalDays;
                    if (MaxLen == 4 || Code == 0x3A)
                    {
                        var s = new byte[4];
                        Buffer.BlockCopy(BitConverter.GetBytes((ushort)days), 0, s, 0, 2);
                        Buffer.BlockCopy(BitConverter.GetBytes((ushort)d.TimeOfDay.TotalMinutes), 0, s, 2, 2);
                        return s;
                    }
                    long ticks = (long)Math.Round(d.TimeOfDay.Ticks / 10000.0 * 0.3);
                    if (ticks >= 25920000) { days++; ticks = 0; }
                    var b = new byte[8];
                    Buffer.BlockCopy(BitConverter.GetBytes(days), 0, b, 0, 4);
                    Buffer.BlockCopy(BitConverter.GetBytes((uint)ticks), 0, b, 4, 4);
                    return b;
                }
                case DecimalN: case NumericN:
                {
                    decimal d = Math.Round(Conv.ToDecimal(v), Scale, MidpointRounding.AwayFromZero);
                    var digits = BigInteger.Parse(Math.Abs(d).ToString("F" + Scale, CultureInfo.InvariantCulture).Replace(".", ""), CultureInfo.InvariantCulture);
                    var b = new byte[MaxLen];
                    b[0] = (byte)(d < 0 ? 0 : 1);
                    var mag = digits.ToByteArray();
                    // A magnitude longer than the field is cut off here with no error. SQL Server
                    // raises an arithmetic overflow instead.
                    Buffer.BlockCopy(mag, 0, b, 1, Math.Min(mag.Length, MaxLen - 1));
                    return b;
                }
                case DateN:
                {
                    int days = (int)(Conv.ToDateTime(v).Date - DateTime.MinValue).TotalDays;
                    return new[] { (byte)days, (byte)(days >> 8), (byte)(days >> 16) };
                }
                case TimeN: return TimeBytes(v is TimeSpan ts ? ts.Ticks : Conv.ToDateTime(v).TimeOfDay.Ticks);
                case DateTime2N:
                {
                    var d = Conv.ToDateTime(v);
                    int days = (int)(d.Date - DateTime.MinValue).TotalDays;
                    var t = TimeBytes(d.TimeOfDay.Ticks);
                    var b = new byte[t.Length + 3];
                    Buffer.BlockCopy(t, 0, b, 0, t.Length);
                    b[t.Length] = (byte)days; b[t.Length + 1] = (byte)(days >> 8); b[t.Length + 2] = (byte)(days >> 16);
                    return b;
                }
                case Guid: return (v is Guid g ? g : new Guid(Conv.ToText(v))).ToByteArray();
                case NVarChar: case NChar: case NText: case Xml: return Encoding.Unicode.GetBytes(Conv.ToText(v));
                case VarChar: case Char: case Text: return TdsWriter.Ansi.GetBytes(Conv.ToText(v));
                // A datetimeoffset value has no case of its own, so it lands here and goes out as
                // UTF-8 text. SQL Server sends the binary time, date and offset form that Decode
                // reads.
                default: return v is byte[] bytes ? bytes : v is Guid gb ? gb.ToByteArray() : Encoding.UTF8.GetBytes(Conv.ToText(v));
            }
        }

        private byte[] TimeBytes(long ticks)
        {
            for (int i = Scale; i < 7; i++) ticks /= 10;
            var b = BitConverter.GetBytes(ticks);
            Array.Resize(ref b, TimeLength(Scale));
            return b;
        }
    }

    /// <summary>Conversions of the values MariaDB hands back (user variables come back as text or bytes).</summary>
    internal static class Conv
    {
        public static string ToText(object v)
        {
            if (v is byte[] b) return Encoding.UTF8.GetString(b);
            if (v is DateTime d) return d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            if (v is bool bo) return bo ? "1" : "0";
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }
        public static long ToLong(object v) => v is string || v is byte[] ? (long)decimal.Parse(ToText(v), NumberStyles.Float, CultureInfo.InvariantCulture) : Convert.ToInt64(v, CultureInfo.InvariantCulture);
        public static double ToDouble(object v) => v is string || v is byte[] ? double.Parse(ToText(v), CultureInfo.InvariantCulture) : Convert.ToDouble(v, CultureInfo.InvariantCulture);
        public static decimal ToDecimal(object v) => v is string || v is byte[] ? decimal.Parse(ToText(v), NumberStyles.Float, CultureInfo.InvariantCulture) : Convert.ToDecimal(v, CultureInfo.InvariantCulture);
        public static bool ToBool(object v) => v is bool b ? b : ToLong(v) != 0;
        public static DateTime ToDateTime(object v) => v is DateTime d ? d : v is DateTimeOffset o ? o.DateTime : DateTime.Parse(ToText(v), CultureInfo.InvariantCulture);
    }

    /// <summary>An error to answer with a SQL Server error number.</summary>
    internal sealed class SqlError : Exception
    {
        public readonly int Number;
        public readonly int Class;
        public SqlError(int number, string message, int cls = 16) : base(message) { Number = number; Class = cls; }
    }
}
