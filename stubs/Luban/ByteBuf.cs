// Stand-in for the Luban runtime (focus-creative-games/luban): ByteBuf decodes Luban's binary table
// format as the generated cfg classes read it; BeanBase and StringUtil as they call them.
// Encoding: int/size = compact unsigned int (first byte < 0x80: 1 byte; < 0xC0: 2; < 0xE0: 3; < 0xF0: 4;
// else 0xF0 then 4 big-endian bytes), the high bits of the first byte carrying the value's top bits;
// float = 4 bytes little-endian IEEE 754; string = size then that many UTF-8 bytes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Luban
{
    public sealed class ByteBuf
    {
        readonly byte[] bytes;
        int readerIndex;
        readonly int writerIndex;

        public ByteBuf(byte[] bytes)
        {
            this.bytes = bytes ?? Array.Empty<byte>();
            writerIndex = this.bytes.Length;
        }

        /// <summary>Bytes left to read.</summary>
        public int Size => writerIndex - readerIndex;

        void EnsureRead(int n)
        {
            if (readerIndex + n > writerIndex) throw new SerializationException("ByteBuf: read past the end");
        }

        uint ReadUint()
        {
            EnsureRead(1);
            uint h = bytes[readerIndex];
            if (h < 0x80) { readerIndex++; return h; }
            if (h < 0xc0)
            {
                EnsureRead(2);
                uint x = ((h & 0x3f) << 8) | bytes[readerIndex + 1];
                readerIndex += 2; return x;
            }
            if (h < 0xe0)
            {
                EnsureRead(3);
                uint x = ((h & 0x1f) << 16) | ((uint)bytes[readerIndex + 1] << 8) | bytes[readerIndex + 2];
                readerIndex += 3; return x;
            }
            if (h < 0xf0)
            {
                EnsureRead(4);
                uint x = ((h & 0x0f) << 24) | ((uint)bytes[readerIndex + 1] << 16) | ((uint)bytes[readerIndex + 2] << 8) | bytes[readerIndex + 3];
                readerIndex += 4; return x;
            }
            EnsureRead(5);
            uint y = ((uint)bytes[readerIndex + 1] << 24) | ((uint)bytes[readerIndex + 2] << 16) | ((uint)bytes[readerIndex + 3] << 8) | bytes[readerIndex + 4];
            readerIndex += 5; return y;
        }

        public int ReadInt() => (int)ReadUint();
        public int ReadSize() => (int)ReadUint();

        public float ReadFloat()
        {
            EnsureRead(4);
            float f = BitConverter.ToSingle(BitConverter.IsLittleEndian ? bytes : Reverse(readerIndex, 4), BitConverter.IsLittleEndian ? readerIndex : 0);
            readerIndex += 4;
            return f;
        }

        byte[] Reverse(int at, int n)
        {
            var b = new byte[n];
            for (int i = 0; i < n; i++) b[i] = bytes[at + n - 1 - i];
            return b;
        }

        public string ReadString()
        {
            int n = ReadSize();
            EnsureRead(n);
            var s = Encoding.UTF8.GetString(bytes, readerIndex, n);
            readerIndex += n;
            return s;
        }
    }

    public class SerializationException : Exception
    {
        public SerializationException(string msg) : base(msg) { }
    }

    public abstract class BeanBase
    {
        public abstract int GetTypeId();
    }

    public static class StringUtil
    {
        public static string CollectionToString<T>(IEnumerable<T> collection)
        {
            if (collection == null) return "null";
            var sb = new StringBuilder("{");
            foreach (var e in collection) sb.Append(ItemToString(e)).Append(',');
            return sb.Append('}').ToString();
        }

        public static string CollectionToString<TK, TV>(IDictionary<TK, TV> dict)
        {
            if (dict == null) return "null";
            var sb = new StringBuilder("{");
            foreach (var kv in dict) sb.Append(ItemToString(kv.Key)).Append(':').Append(ItemToString(kv.Value)).Append(',');
            return sb.Append('}').ToString();
        }

        static string ItemToString(object o) => o == null ? "null" : o.ToString();
    }
}
