// Stand-in for the ExitGames Photon client library: Hashtable, StreamBuffer, custom types and the byte Protocol.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's hashtable: a missing key reads as null.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }
        public Hashtable(int capacity) : base(capacity) { }

        public new object this[object key]
        {
            get { object v; return TryGetValue(key, out v) ? v : null; }
            set { base[key] = value; }
        }

        public string ToStringFull()
        {
            var sb = new StringBuilder("{");
            foreach (var kv in this)
            {
                if (sb.Length > 1) sb.Append(", ");
                sb.Append('(').Append(kv.Key == null ? "null" : kv.Key.GetType().Name).Append(')').Append(kv.Key)
                  .Append('=').Append('(').Append(kv.Value == null ? "null" : kv.Value.GetType().Name).Append(')').Append(kv.Value);
            }
            return sb.Append('}').ToString();
        }
    }

    /// <summary>A growable byte buffer with a read/write position.</summary>
    public class StreamBuffer
    {
        byte[] buf;
        int length;

        public StreamBuffer(int size = 0) { buf = new byte[Math.Max(size, 16)]; }
        public StreamBuffer(byte[] data) { buf = data; length = data.Length; }

        public int Position { get; set; }
        public int Length { get { return length; } }

        public void Write(byte[] buffer, int srcOffset, int count)
        {
            int end = Position + count;
            if (end > buf.Length) Array.Resize(ref buf, Math.Max(end, buf.Length * 2));
            Buffer.BlockCopy(buffer, srcOffset, buf, Position, count);
            Position = end;
            if (end > length) length = end;
        }

        public int Read(byte[] buffer, int dstOffset, int count)
        {
            int n = Math.Max(0, Math.Min(count, length - Position));
            Buffer.BlockCopy(buf, Position, buffer, dstOffset, n);
            Position += n;
            return n;
        }

        public byte[] ToArray()
        {
            var a = new byte[length];
            Buffer.BlockCopy(buf, 0, a, 0, length);
            return a;
        }
    }

    public delegate short SerializeStreamMethod(StreamBuffer outStream, object customObject);
    public delegate object DeserializeStreamMethod(StreamBuffer inStream, short length);

    public class PhotonPeer
    {
        /// <summary>Registers a custom type to cross the wire; false if the type or code is taken.</summary>
        public static bool RegisterType(Type customType, byte code, SerializeStreamMethod serializeMethod, DeserializeStreamMethod constructor)
        {
            return Protocol.RegisterType(customType, code, serializeMethod, constructor);
        }
    }

    /// <summary>
    /// This stub's OperationResponse has no members, unlike Photon's, which carries the operation
    /// code, the return code, a debug message and the returned parameters.
    /// </summary>
    public class OperationResponse { }

    /// <summary>
    /// Photon's binary protocol: big-endian numbers, and whole values with a type code in front
    /// (Photon's codes), custom types through their registered methods.
    /// </summary>
    public class Protocol
    {
        class CustomType
        {
            public Type type; public byte code; public SerializeStreamMethod ser; public DeserializeStreamMethod de;
        }
        static readonly Dictionary<Type, CustomType> byType = new Dictionary<Type, CustomType>();
        static readonly Dictionary<byte, CustomType> byCode = new Dictionary<byte, CustomType>();

        internal static bool RegisterType(Type t, byte code, SerializeStreamMethod ser, DeserializeStreamMethod de)
        {
            if (byType.ContainsKey(t) || byCode.ContainsKey(code)) return false;
            var c = new CustomType { type = t, code = code, ser = ser, de = de };
            byType[t] = c;
            byCode[code] = c;
            return true;
        }

        // --- the number helpers ---
        public static void Serialize(short value, byte[] target, ref int targetOffset)
        {
            target[targetOffset++] = (byte)(value >> 8);
            target[targetOffset++] = (byte)value;
        }

        public static void Serialize(int value, byte[] target, ref int targetOffset)
        {
            target[targetOffset++] = (byte)(value >> 24);
            target[targetOffset++] = (byte)(value >> 16);
            target[targetOffset++] = (byte)(value >> 8);
            target[targetOffset++] = (byte)value;
        }

        public static void Serialize(float value, byte[] target, ref int targetOffset)
        {
            Serialize(BitConverter.SingleToInt32Bits(value), target, ref targetOffset);
        }

        public static void Deserialize(out short value, byte[] source, ref int offset)
        {
            value = (short)(source[offset] << 8 | source[offset + 1]);
            offset += 2;
        }

        public static void Deserialize(out int value, byte[] source, ref int offset)
        {
            value = source[offset] << 24 | source[offset + 1] << 16 | source[offset + 2] << 8 | source[offset + 3];
            offset += 4;
        }

        public static void Deserialize(out float value, byte[] source, ref int offset)
        {
            int i;
            Deserialize(out i, source, ref offset);
            value = BitConverter.Int32BitsToSingle(i);
        }

        // --- whole values ---
        public static byte[] Serialize(object obj)
        {
            var s = new StreamBuffer();
            Write(s, obj);
            return s.ToArray();
        }

        public static object Deserialize(byte[] serializedData)
        {
            return Read(new StreamBuffer(serializedData));
        }

        static byte CodeOf(Type t)
        {
            if (t == typeof(byte)) return (byte)'b';
            if (t == typeof(bool)) return (byte)'o';
            if (t == typeof(short)) return (byte)'k';
            if (t == typeof(int)) return (byte)'i';
            if (t == typeof(long)) return (byte)'l';
            if (t == typeof(float)) return (byte)'f';
            if (t == typeof(double)) return (byte)'d';
            if (t == typeof(string)) return (byte)'s';
            if (t == typeof(byte[])) return (byte)'x';
            if (t == typeof(int[])) return (byte)'n';
            if (t == typeof(object[])) return (byte)'z';
            if (t == typeof(Hashtable)) return (byte)'h';
            if (t.IsArray) return (byte)'y';
            if (byType.ContainsKey(t)) return (byte)'c';
            throw new InvalidOperationException("Photon cannot serialize type " + t);
        }

        static Type TypeOf(byte code, StreamBuffer s)
        {
            switch ((char)code)
            {
                case 'b': return typeof(byte);
                case 'o': return typeof(bool);
                case 'k': return typeof(short);
                case 'i': return typeof(int);
                case 'l': return typeof(long);
                case 'f': return typeof(float);
                case 'd': return typeof(double);
                case 's': return typeof(string);
                case 'x': return typeof(byte[]);
                case 'n': return typeof(int[]);
                case 'z': return typeof(object[]);
                case 'h': return typeof(Hashtable);
                case 'c': return byCode[ReadBytes(s, 1)[0]].type;
            }
            throw new InvalidOperationException("Photon cannot deserialize type code " + code);
        }

        static void Write(StreamBuffer s, object obj)
        {
            if (obj == null) { WriteBytes(s, (byte)'*'); return; }
            byte code = CodeOf(obj.GetType());
            WriteBytes(s, code);
            if (code == 'c') WriteBytes(s, byType[obj.GetType()].code);
            WriteBody(s, code, obj);
        }

        static void WriteBody(StreamBuffer s, byte code, object obj)
        {
            var tmp = new byte[8];
            int o = 0;
            switch ((char)code)
            {
                case 'b': WriteBytes(s, (byte)obj); return;
                case 'o': WriteBytes(s, (bool)obj ? (byte)1 : (byte)0); return;
                case 'k': Serialize((short)obj, tmp, ref o); break;
                case 'i': Serialize((int)obj, tmp, ref o); break;
                case 'f': Serialize((float)obj, tmp, ref o); break;
                case 'l':
                case 'd':
                    long l = code == 'l' ? (long)obj : BitConverter.DoubleToInt64Bits((double)obj);
                    Serialize((int)(l >> 32), tmp, ref o);
                    Serialize((int)l, tmp, ref o);
                    break;
                case 's':
                    var str = Encoding.UTF8.GetBytes((string)obj);
                    WriteLength(s, str.Length);
                    s.Write(str, 0, str.Length);
                    return;
                case 'x':
                    var bytes = (byte[])obj;
                    WriteLength(s, bytes.Length);
                    s.Write(bytes, 0, bytes.Length);
                    return;
                case 'n':
                    var ints = (int[])obj;
                    WriteLength(s, ints.Length);
                    foreach (int i in ints) WriteBody(s, (byte)'i', i);
                    return;
                case 'z':
                    var objs = (object[])obj;
                    WriteLength(s, objs.Length);
                    foreach (object x in objs) Write(s, x);
                    return;
                case 'h':
                    var h = (Hashtable)obj;
                    WriteLength(s, h.Count);
                    foreach (var kv in h) { Write(s, kv.Key); Write(s, kv.Value); }
                    return;
                case 'y':
                    var arr = (Array)obj;
                    Type et = obj.GetType().GetElementType();
                    byte ec = CodeOf(et);
                    WriteLength(s, arr.Length);
                    WriteBytes(s, ec);
                    if (ec == 'c') WriteBytes(s, byType[et].code);
                    foreach (object x in arr) WriteBody(s, ec, x);
                    return;
                case 'c':
                    var c = byType[obj.GetType()];
                    var body = new StreamBuffer();
                    short len = c.ser(body, obj);
                    WriteBody(s, (byte)'k', len);
                    s.Write(body.ToArray(), 0, len);
                    return;
            }
            s.Write(tmp, 0, o);
        }

        static object Read(StreamBuffer s)
        {
            byte code = ReadBytes(s, 1)[0];
            if (code == '*') return null;
            return ReadBody(s, code, code == 'y' ? null : TypeOf(code, s));
        }

        static object ReadBody(StreamBuffer s, byte code, Type type)
        {
            int o = 0;
            switch ((char)code)
            {
                case 'b': return ReadBytes(s, 1)[0];
                case 'o': return ReadBytes(s, 1)[0] != 0;
                case 'k': { short v; Deserialize(out v, ReadBytes(s, 2), ref o); return v; }
                case 'i': { int v; Deserialize(out v, ReadBytes(s, 4), ref o); return v; }
                case 'f': { float v; Deserialize(out v, ReadBytes(s, 4), ref o); return v; }
                case 'l':
                case 'd':
                    {
                        int hi, lo;
                        byte[] b = ReadBytes(s, 8);
                        Deserialize(out hi, b, ref o);
                        Deserialize(out lo, b, ref o);
                        long l = (long)hi << 32 | (uint)lo;
                        if (code == 'l') return l;
                        return BitConverter.Int64BitsToDouble(l);
                    }
                case 's': return Encoding.UTF8.GetString(ReadBytes(s, ReadLength(s)));
                case 'x': return ReadBytes(s, ReadLength(s));
                case 'n':
                    {
                        var a = new int[ReadLength(s)];
                        for (int i = 0; i < a.Length; i++) a[i] = (int)ReadBody(s, (byte)'i', typeof(int));
                        return a;
                    }
                case 'z':
                    {
                        var a = new object[ReadLength(s)];
                        for (int i = 0; i < a.Length; i++) a[i] = Read(s);
                        return a;
                    }
                case 'h':
                    {
                        int n = ReadLength(s);
                        var h = new Hashtable(n);
                        for (int i = 0; i < n; i++) { object k = Read(s); h[k] = Read(s); }
                        return h;
                    }
                case 'y':
                    {
                        int n = ReadLength(s);
                        byte ec = ReadBytes(s, 1)[0];
                        Type et = TypeOf(ec, s);
                        var a = Array.CreateInstance(et, n);
                        for (int i = 0; i < n; i++) a.SetValue(ReadBody(s, ec, et), i);
                        return a;
                    }
                case 'c':
                    {
                        short len = (short)ReadBody(s, (byte)'k', typeof(short));
                        var body = new StreamBuffer(ReadBytes(s, len));
                        return byType[type].de(body, len);
                    }
            }
            throw new InvalidOperationException("Photon cannot deserialize type code " + code);
        }

        static void WriteLength(StreamBuffer s, int n) { WriteBody(s, (byte)'i', n); }
        static int ReadLength(StreamBuffer s) { return (int)ReadBody(s, (byte)'i', typeof(int)); }

        static void WriteBytes(StreamBuffer s, byte b) { s.Write(new[] { b }, 0, 1); }

        static byte[] ReadBytes(StreamBuffer s, int n)
        {
            var b = new byte[n];
            if (s.Read(b, 0, n) != n) throw new InvalidOperationException("Photon: serialized data ended early");
            return b;
        }
    }
}

namespace ExitGames.Client.Photon.LoadBalancing
{
    public class RoomOptions
    {
        public bool IsVisible = true;
        public bool IsOpen = true;
        public byte MaxPlayers;
        public bool PublishUserId;
    }

    public class TypedLobby
    {
        public string Name;
        public LobbyType Type;
        public static readonly TypedLobby Default = new TypedLobby();
    }
}
