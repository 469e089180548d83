// Stand-in for the maker's IPC runtime Ixvera.Proglibs.Ipc2, which is not to be had: the buffer
// that a message is written into and read from.
using System.IO;

namespace Ixvera.Proglibs.Ipc2
{
    /// <summary>
    /// A message buffer of fixed size: an outgoing one is written through Writer and cannot grow,
    /// so a wrong size shows at once; an incoming one is read through Reader.
    /// </summary>
    public class ByteStream
    {
        internal ByteStream(byte[] buffer, bool writable)
        {
            Buffer = buffer;
            MemoryStream stream = new MemoryStream(buffer, writable);
            Reader = new BinaryReader(stream);
            if (writable)
            {
                Writer = new BinaryWriter(stream);
            }
        }

        internal byte[] Buffer { get; }

        public BinaryReader Reader { get; }

        public BinaryWriter Writer { get; }
    }
}
