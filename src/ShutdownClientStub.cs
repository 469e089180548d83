/*
 * Receives calls for a local IShutdownClient from the remote side and dispatches them by method
 * id. A reference-removal message lowers the stub's count through the connection. A
 * prepare-for-shutdown message decodes the mode and invokes the wrapped instance. Each handled
 * call returns an empty reply stream.
 */
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;
 using Ixvera.Proglibs.Common;
namespace Ixvera.IFace.Ssm2i
{
    internal class ShutdownClientStub : IStub
    {
        private readonly byte mModuleId;
        internal IShutdownClient Instance { get; }
        private readonly ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers;

        internal ShutdownClientStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IShutdownClient instance)
        {
            mModuleId = ch.GetModuleId("ssm2i");
            Key = key;
            Id = id;
            mConnection = ch;
            mBrokers = brokers;
            Instance = instance;
        }
        public int Id { get; }
        public object Key { get; }
        public bool LogCall(int methodId)
        {
            return true;
        }
        public ByteStream Receive(ByteStream data, ConnectionHandler ch)
        {
            ByteStream replyData = null;
            // Reading starts at the module id, so the stub id that the proxy writes first has
            // already been consumed before Receive runs.
            ByteMarshaller.Decode(data.Reader, ch); // module id
            int msgId = IntMarshaller.Decode(data.Reader, ch); // msg id
            FunctionID methodId = (FunctionID)msgId;
            switch (methodId)
            {
                case FunctionID.SHUTDOWNCLIENT__REMOVE_REF:
                    int amount = IntMarshaller.Decode(data.Reader, ch);
                    // The amount is the proxy's accumulated reference count. The decrement goes
                    // through the connection rather than calling DecreaseReferenceCount directly.
                    DecreaseReferenceCountLocked(amount);
                    replyData = ch.Allocate(0);
                    ch.Free(data);
                    break;
                case FunctionID.SHUTDOWNCLIENT_PREPARE_FOR_SHUTDOWN:
                    ShutdownMode mode = ShutdownModeMarshaller.Decode(data.Reader, ch);
                    // The request buffer is freed once the mode has been read from it, before the
                    // instance method runs.
                    ch.Free(data);
                    Instance.PrepareForShutdown(mode);
                    int messageSize = 0;
                    replyData = ch.Allocate(messageSize);
                break;

                default:
                    // An unknown id leaves replyData null.
                    Dus.Fatal("Unsupported method: " + msgId);
                    break;
            }

            return replyData;
        }

        public void IncreaseReferenceCount()
        {
            mReferenceCount++;
        }
        /// <summary>
        /// Example: the count starts at 1, two IncreaseReferenceCount calls make it 3, and
        /// DecreaseReferenceCount(3) returns 0. Going below 0 trips the assertion.
        /// </summary>
        public int DecreaseReferenceCount(int amount)
        {
            mReferenceCount-=amount;
            Dus.Assert(mReferenceCount >= 0, "Negative reference count");
            return mReferenceCount;
        }
        private void DecreaseReferenceCountLocked(int amount)
        {
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(IShutdownClient));
        }
        private int mReferenceCount = 1;
    }
}
