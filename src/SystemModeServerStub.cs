/*
 * Receives calls for a local ISystemModeServer and dispatches them by the method id read after the
 * module id byte. A reference-removal message hands its amount to the connection's stub
 * bookkeeping. ModuleModePrepared decodes one SystemMode, frees the request and calls the wrapped
 * instance. Each handled message returns an empty reply.
 */
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;
 using Ixvera.Proglibs.Common;
namespace Ixvera.IFace.Ssm2i
{
    internal class SystemModeServerStub : IStub
    {
        private readonly byte mModuleId;
        /// <summary>
        /// The object this stub was created for; decoded calls are forwarded to it.
        /// </summary>
        internal ISystemModeServer Instance { get; }
        private readonly ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers;

        internal SystemModeServerStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, ISystemModeServer instance)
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
        /// <summary>
        /// Returns true for every method id.
        /// </summary>
        public bool LogCall(int methodId)
        {
            return true;
        }
        public ByteStream Receive(ByteStream data, ConnectionHandler ch)
        {
            ByteStream replyData = null;
            ByteMarshaller.Decode(data.Reader, ch); // module id
            int msgId = IntMarshaller.Decode(data.Reader, ch); // msg id
            FunctionID methodId = (FunctionID)msgId;
            switch (methodId)
            {
                case FunctionID.SYSTEMMODESERVER__REMOVE_REF:
                    int amount = IntMarshaller.Decode(data.Reader, ch);
                    // The amount is the reference count that the proxy accumulated and sent when
                    // it released.
                    DecreaseReferenceCountLocked(amount);
                    replyData = ch.Allocate(0);
                    ch.Free(data);
                    break;
                case FunctionID.SYSTEMMODESERVER_MODULE_MODE_PREPARED:
                    SystemMode moduleMode = SystemModeMarshaller.Decode(data.Reader, ch);
                    ch.Free(data);
                    Instance.ModuleModePrepared(moduleMode);
                    int messageSize = 0;
                    replyData = ch.Allocate(messageSize);
                break;

                default:
                    // An unknown method id is reported through Dus.Fatal, and replyData is left
                    // null.
                    Dus.Fatal("Unsupported method: " + msgId);
                    break;
            }

            return replyData;
        }

        public void IncreaseReferenceCount()
        {
            mReferenceCount++;
        }
        public int DecreaseReferenceCount(int amount)
        {
            // Example: from the initial 1, one IncreaseReferenceCount gives 2, and a removal of 2
            // brings it to 0, which is returned to the caller.
            mReferenceCount-=amount;
            Dus.Assert(mReferenceCount >= 0, "Negative reference count");
            return mReferenceCount;
        }
        private void DecreaseReferenceCountLocked(int amount)
        {
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(ISystemModeServer));
        }
        private int mReferenceCount = 1;
    }
}
