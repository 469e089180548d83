// Stand-in for the maker's IPC runtime Ixvera.Proglibs.Ipc2, which is not to be had: the
// marshallers of the basic types, in BinaryWriter's little-endian layout.
using System.IO;
using System.Text;

namespace Ixvera.Proglibs.Ipc2
{
    /// <summary>
    /// An int takes 4 bytes.
    /// </summary>
    public static class IntMarshaller
    {
        public static int SizeOf(int value)
        {
            return 4;
        }

        public static void Encode(BinaryWriter toSend, int value, ConnectionHandler ch)
        {
            toSend.Write(value);
        }

        public static int Decode(BinaryReader data, ConnectionHandler ch)
        {
            return data.ReadInt32();
        }
    }

    /// <summary>
    /// A byte takes 1 byte.
    /// </summary>
    public static class ByteMarshaller
    {
        public static void Encode(BinaryWriter toSend, byte value, ConnectionHandler ch)
        {
            toSend.Write(value);
        }

        public static byte Decode(BinaryReader data, ConnectionHandler ch)
        {
            return data.ReadByte();
        }
    }

    /// <summary>
    /// A bool takes 1 byte.
    /// </summary>
    public static class BoolMarshaller
    {
        public static int SizeOf(bool value)
        {
            return 1;
        }

        public static void Encode(BinaryWriter toSend, bool value, ConnectionHandler ch)
        {
            toSend.Write(value);
        }

        public static bool Decode(BinaryReader data, ConnectionHandler ch)
        {
            return data.ReadBoolean();
        }
    }

    /// <summary>
    /// A string takes a 4-byte count of its UTF-8 bytes, followed by those bytes.
    /// </summary>
    public static class StringMarshaller
    {
        public static int SizeOf(string value)
        {
            return 4 + Encoding.UTF8.GetByteCount(value);
        }

        public static void Encode(BinaryWriter toSend, string value, ConnectionHandler ch)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            toSend.Write(bytes.Length);
            toSend.Write(bytes);
        }

        public static string Decode(BinaryReader data, ConnectionHandler ch)
        {
            return Encoding.UTF8.GetString(data.ReadBytes(data.ReadInt32()));
        }
    }
}
