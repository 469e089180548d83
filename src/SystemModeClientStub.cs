/*
 * Decodes calls for a local ISystemModeClient and forwards them to the wrapped instance. After
 * skipping the module id byte it switches on the method id. A reference-removal message passes its
 * amount to the connection. Each of the two mode calls decodes one SystemMode, frees the request
 * and invokes the instance. Every handled call answers with an empty reply.
 */
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;
 using Ixvera.Proglibs.Common;
namespace Ixvera.IFace.Ssm2i
{
    internal class SystemModeClientStub : IStub
    {
        private readonly byte mModuleId;
        internal ISystemModeClient Instance { get; }
        private readonly ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers;

        internal SystemModeClientStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, ISystemModeClient instance)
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
            // The value is read only to move past it; the stub does not compare it with its own
            // mModuleId.
            ByteMarshaller.Decode(data.Reader, ch); // module id
            int msgId = IntMarshaller.Decode(data.Reader, ch); // msg id
            FunctionID methodId = (FunctionID)msgId;
            switch (methodId)
            {
                case FunctionID.SYSTEMMODECLIENT__REMOVE_REF:
                    int amount = IntMarshaller.Decode(data.Reader, ch);
                    // Goes through the connection's stub bookkeeping, which receives this stub and
                    // its interface type.
                    DecreaseReferenceCountLocked(amount);
                    replyData = ch.Allocate(0);
                    ch.Free(data);
                    break;
                case FunctionID.SYSTEMMODECLIENT_PREPARE_MODULE_MODE:
                    SystemMode moduleMode = SystemModeMarshaller.Decode(data.Reader, ch);
                    // The request buffer is released once the argument is decoded, before the
                    // instance method runs.
                    ch.Free(data);
                    Instance.PrepareModuleMode(moduleMode);
                    int messageSize = 0;
                    replyData = ch.Allocate(messageSize);
                break;

                case FunctionID.SYSTEMMODECLIENT_SYSTEM_MODE_CHANGED:
                    SystemMode systemMode = SystemModeMarshaller.Decode(data.Reader, ch);
                    ch.Free(data);
                    Instance.SystemModeChanged(systemMode);
                    int messageSize2 = 0;
                    replyData = ch.Allocate(messageSize2);
                break;

                default:
                    // replyData stays null for an unsupported id.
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
        /// Subtracts a whole batch, as sent in one reference-removal message, and returns what
        /// remains; for example, 3 minus 3 gives 0.
        /// </summary>
        public int DecreaseReferenceCount(int amount)
        {
            mReferenceCount-=amount;
            Dus.Assert(mReferenceCount >= 0, "Negative reference count");
            return mReferenceCount;
        }
        private void DecreaseReferenceCountLocked(int amount)
        {
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(ISystemModeClient));
        }
        private int mReferenceCount = 1;
    }
}
