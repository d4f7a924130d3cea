//------------------------------------------------------------------
// Stand-in for the maker's IPC library Ixvera.Proglibs.Ipc2, which
// can't be had: buffers, marshallers of the basic types, and the
// interfaces of the generated stubs and proxies.
//------------------------------------------------------------------

namespace Ixvera.Proglibs.Ipc2
{
    using System.IO;
    using System.Text;

    /// <summary>
    /// A message buffer, written when sent and read when received.
    /// </summary>
    public class ByteStream
    {
        internal ByteStream(MemoryStream stream)
        {
            Stream = stream;
            Writer = new BinaryWriter(stream);
            Reader = new BinaryReader(stream);
        }

        internal MemoryStream Stream { get; }

        public BinaryWriter Writer { get; }

        public BinaryReader Reader { get; }
    }

    public static class IntMarshaller
    {
        public static void Encode(BinaryWriter toSend, int value, ConnectionHandler ch)
        {
            toSend.Write(value);
        }

        public static int Decode(BinaryReader data, ConnectionHandler ch)
        {
            return data.ReadInt32();
        }
    }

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
    /// A string is its UTF-8 byte count and bytes; null is sent as the count -1.
    /// </summary>
    public static class StringMarshaller
    {
        public static int SizeOf(string value)
        {
            return sizeof(int) + (value == null ? 0 : Encoding.UTF8.GetByteCount(value));
        }

        public static void Encode(BinaryWriter toSend, string value, ConnectionHandler ch)
        {
            if (value == null)
            {
                toSend.Write(-1);
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            toSend.Write(bytes.Length);
            toSend.Write(bytes);
        }

        public static string Decode(BinaryReader data, ConnectionHandler ch)
        {
            int length = data.ReadInt32();
            return length < 0 ? null : Encoding.UTF8.GetString(data.ReadBytes(length));
        }
    }

    /// <summary>
    /// The server side of an interface: takes the calls sent to its id.
    /// </summary>
    public interface IStub
    {
        int Id { get; }

        object Key { get; }

        bool LogCall(int methodId);

        ByteStream Receive(ByteStream data, ConnectionHandler ch);

        void IncreaseReferenceCount();

        int DecreaseReferenceCount(int amount);
    }

    /// <summary>
    /// The client side of an interface: sends its calls to the stub of its id.
    /// </summary>
    public interface IProxy
    {
        int StubId { get; }

        void ReleaseReferences();

        void IncreaseReferenceCount();
    }
}
