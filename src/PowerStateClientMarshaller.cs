/*
 * Marshals IPowerStateClient references and calls between the two ends of a ConnectionHandler. A
 * reference crosses as a 4-byte id. The server holds a proxy for it, and the client holds a stub
 * around the real object. The proxy's single call, SystemPowerStateChanged, is sent as stub id,
 * module id, function id, power status and reason. The stub decodes them in that order, invokes
 * the instance and returns an empty reply. REMOVE_REF messages carry the proxy's accumulated
 * reference count, which the stub subtracts through the connection.
 */
using System;
using System.IO;

using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Ssm2i
{
    public static class PowerStateClientMarshaller
    {
        public static Int32 SizeOf(IPowerStateClient value)
        {
            return 4; // An integer used to find the stub on the other side.
        }

        /// <summary>
        /// Writes the 4 bytes SizeOf promises: the server echoes the stub id of a proxy it
        /// received, and the client registers the object as a stub keyed by itself and writes that
        /// stub's id. A server-side value that is not an IProxy makes the cast null and the write
        /// throw.
        /// </summary>
        public static void Encode(BinaryWriter toSend, IPowerStateClient powerStateClient, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            if (ch.IsServer)
            {
                // Server sends a proxy.
                var proxy = powerStateClient as IProxy;
                toSend.Write(proxy.StubId);
            }
            else
            {
                // Client sends a stub.
                var stub = ch.GetOrCreateStub(powerStateClient, typeof(IPowerStateClient), (key, id, handler) => brokers.Ssm2i.MakePowerStateClientStub(key, id, handler, brokers, powerStateClient));

                toSend.Write(stub.Id);

            }
        }
    
        /// <summary>
        /// The id read here is the one Encode wrote on the other side; the server maps it to a
        /// proxy, with the as-cast giving null for a mismatched type, and the client finds its stub
        /// and lets the broker return the wrapped instance.
        /// </summary>
        public static IPowerStateClient Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            IPowerStateClient ret = null;

            var stubId = data.ReadInt32();
            if (ch.IsServer)
            {
                // Server got something from the client, and it will be a proxy
                ret = ch.GetOrCreateProxy(stubId, (id, handler) => brokers.Ssm2i.MakePowerStateClientProxy(id, handler, brokers)) as IPowerStateClient;
            }
            else
            {
                // Client got something from the server, and it will be a stub
                var stub = ch.GetStub(stubId);
                ret = brokers.Ssm2i.GetPowerStateClientInstance(stub);
            }
            return ret;
        }

    }

    /// <summary>
    /// Server-side forwarder to a client's IPowerStateClient, addressed by StubId and tagged with
    /// the "ssm2i" module id in every request.
    /// </summary>
    internal class PowerStateClientProxy : IPowerStateClient, IProxy
    {
        private bool mDisposed = false;
        private ConnectionHandler mConnectionHandler;
        private readonly IInterfaceBrokers mBrokers;
        private byte mModuleId;

        public int StubId { get; }

        // Counter for number of live references.
        private int mReferenceCount = 1;

        internal PowerStateClientProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
        {
            this.StubId = stubId;
            this.mConnectionHandler = connectionHandler;
            this.mBrokers = brokers;
            mModuleId = mConnectionHandler.GetModuleId("ssm2i");
        }

        /// <summary>
        /// Sends the release if nobody did; any exception is discarded since it must not leave a
        /// finalizer.
        /// </summary>
        ~PowerStateClientProxy()
        {
            try
            {
                if (!mDisposed)
                {
                    ReleaseReferences();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Marks the proxy released before sending, so the finalizer skips it. The message is 13
        /// bytes (stub id 4, module id 1, function id 4, count 4) and returns the full count at
        /// once. Local removal happens even when the connection is down.
        /// </summary>
        public void ReleaseReferences()
        {
            mDisposed = true;
            if (mConnectionHandler.IsConnected)
            {
                ByteStream remove = mConnectionHandler.Allocate(13);
                IntMarshaller.Encode(remove.Writer, StubId, mConnectionHandler);
                ByteMarshaller.Encode(remove.Writer, this.mModuleId, mConnectionHandler);
                IntMarshaller.Encode(remove.Writer, (int)FunctionID.POWERSTATECLIENT__REMOVE_REF, mConnectionHandler);
                IntMarshaller.Encode(remove.Writer, mReferenceCount, mConnectionHandler);
        
                ByteStream receive = mConnectionHandler.Send(remove, true);
                mConnectionHandler.Free(receive);
            }

            mConnectionHandler.RemoveProxy(this.StubId);
        }

        /// <summary>
        /// Guarded by a lock so concurrent increments all count.
        /// </summary>
        public void IncreaseReferenceCount()
        {
            lock (this)
            {
                mReferenceCount++;
            }
        }
    
        /// <summary>
        /// Size is 9 header bytes plus both arguments' encoded sizes. Arguments are written power
        /// status first, then reason, matching the stub's decode order. KeepAlive prevents
        /// finalization, and thus a REMOVE_REF, until the reply has been received and freed.
        /// </summary>
        public  void SystemPowerStateChanged(SystemPowerStatus powerStatus, StateTransitionReason reason)
        {
            Int32 requiredSize = 9; // StubId (4 bytes) + module ID (1 byte) + method ID (4 bytes)
    
            requiredSize += SystemPowerStatusMarshaller.SizeOf(powerStatus);
    
            requiredSize += StateTransitionReasonMarshaller.SizeOf(reason);
    
    
            ByteStream receive = mConnectionHandler.Allocate(requiredSize);
            IntMarshaller.Encode(receive.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(receive.Writer, this.mModuleId, mConnectionHandler);
            IntMarshaller.Encode(receive.Writer, (int)FunctionID.POWERSTATECLIENT_SYSTEM_POWER_STATE_CHANGED, mConnectionHandler);
            SystemPowerStatusMarshaller.Encode(receive.Writer, powerStatus, mConnectionHandler);
            StateTransitionReasonMarshaller.Encode(receive.Writer, reason, mConnectionHandler);

            ByteStream ret = mConnectionHandler.Send(receive, true);
            mConnectionHandler.Free(ret);
            GC.KeepAlive(this);


        }
    }

    /// <summary>
    /// Client-side end that owns the real IPowerStateClient, registered under Key with
    /// connection-assigned Id.
    /// </summary>
    internal class PowerStateClientStub : IStub
    {
        private readonly byte mModuleId;
        private readonly ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers;
        internal IPowerStateClient Instance { get; }
        public int Id { get; }
        public object Key { get; }

        // Counter for number of live references.
        private int mReferenceCount = 1;


        internal PowerStateClientStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IPowerStateClient instance)
        {
            this.mModuleId = ch.GetModuleId("ssm2i");
            this.Key = key;
            this.Id = id;
            this.mConnection = ch;
            this.mBrokers = brokers;
            Instance = instance;
        }

        public bool LogCall(int methodId)
        {

            return true;




        }

        /// <summary>
        /// Parsing begins at the module id, past the stub id that precedes it in the proxy's
        /// message. Unknown function ids are reported through Dus.Fatal and produce a null reply.
        /// </summary>
        public ByteStream Receive(ByteStream data, ConnectionHandler ch)
        {
            ByteStream ret = null;
            var moduleId = ByteMarshaller.Decode(data.Reader, ch);
            var functionId = IntMarshaller.Decode(data.Reader, ch);
            FunctionID fid = (FunctionID)functionId;
            switch(fid)
            {
                case FunctionID.POWERSTATECLIENT__REMOVE_REF:
                {

                    // The count is taken from the message, the decrement is delegated to the
                    // connection, and an empty buffer acknowledges it.
                    int amount = IntMarshaller.Decode(data.Reader, ch);
                    DecreaseReferenceCountLocked(amount);
                    ret = ch.Allocate(0);
                    ch.Free(data);

                }
                break;

                case FunctionID.POWERSTATECLIENT_SYSTEM_POWER_STATE_CHANGED:
                {

                    // Both arguments are decoded before data is freed, and the instance is called
                    // after the request buffer is released.
                    SystemPowerStatus powerStatus = SystemPowerStatusMarshaller.Decode(data.Reader, ch);
                    StateTransitionReason reason = StateTransitionReasonMarshaller.Decode(data.Reader, ch);
                    ch.Free(data);
            
                    Instance.SystemPowerStateChanged(powerStatus, reason);
            
                    Int32 requiredSize = 0;
                    ret = ch.Allocate(requiredSize);
            
                }
                break;
                default:
                    Ixvera.Proglibs.Dus.Dus.Fatal("Unsupported method: " + functionId, "DUS");
                    break;
            }

            return ret;
        }

        public void IncreaseReferenceCount()
        {
            mReferenceCount++;
        }
        /// <summary>
        /// Example: with a count of 2, an amount of 2 leaves 0, which is returned; going below 0
        /// fails the assertion.
        /// </summary>
        public int DecreaseReferenceCount(Int32 amount)
        {
            mReferenceCount -= amount;
            Ixvera.Proglibs.Dus.Dus.Assert(mReferenceCount >= 0, "Negative reference count", "DUS");
            return mReferenceCount;
        }

        /// <summary>
        /// Passes the stub and interface type to the connection instead of adjusting the count
        /// here.
        /// </summary>
        private void DecreaseReferenceCountLocked(Int32 amount)
        {
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(IPowerStateClient));
        }
    }
}
