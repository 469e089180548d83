/*
 * Receives calls for a local IShutdownServer and dispatches them by the method id read after the
 * module id byte. A reference-removal message passes its amount to the connection's stub
 * bookkeeping. ShutdownPrepared carries no arguments. Both reply with an empty stream.
 */
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;
 using Ixvera.Proglibs.Common;
namespace Ixvera.IFace.Ssm2i
{
    internal class ShutdownServerStub : IStub
    {
        private readonly byte mModuleId;
        /// <summary>
        /// The object that was handed to Encode; calls decoded here are forwarded to it.
        /// </summary>
        internal IShutdownServer Instance { get; }
        private readonly ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers;

        internal ShutdownServerStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IShutdownServer instance)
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
            ByteMarshaller.Decode(data.Reader, ch); // module id
            int msgId = IntMarshaller.Decode(data.Reader, ch); // msg id
            FunctionID methodId = (FunctionID)msgId;
            switch (methodId)
            {
                case FunctionID.SHUTDOWNSERVER__REMOVE_REF:
                    int amount = IntMarshaller.Decode(data.Reader, ch);
                    DecreaseReferenceCountLocked(amount);
                    replyData = ch.Allocate(0);
                    ch.Free(data);
                    break;
                case FunctionID.SHUTDOWNSERVER_SHUTDOWN_PREPARED:
                    // Nothing follows the method id for this call, so the request is freed
                    // straight away.
                    ch.Free(data);
                    Instance.ShutdownPrepared();
                    int messageSize = 0;
                    replyData = ch.Allocate(messageSize);
                break;

                default:
                    // Unsupported ids go to Dus.Fatal, and replyData stays null.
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
            mReferenceCount-=amount;
            Dus.Assert(mReferenceCount >= 0, "Negative reference count");
            return mReferenceCount;
        }
        private void DecreaseReferenceCountLocked(int amount)
        {
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(IShutdownServer));
        }
        /// <summary>
        /// Starts with one reference for the stub's creation. Increments and the amounts from
        /// reference-removal messages change it, and DecreaseReferenceCount asserts that it is not
        /// below zero.
        /// </summary>
        private int mReferenceCount = 1;
    }
}
