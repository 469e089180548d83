/*
 * Carries IModulePowerClient references and calls across a ConnectionHandler link. The static
 * marshaller turns a reference into a 4-byte id and back. On the server that id belongs to a
 * proxy, and on the client it belongs to a stub wrapping the real object. A server-side proxy
 * packs each call as stub id, module id, function id and arguments, sends it and frees the reply.
 * The client-side stub reads the same layout, calls the real instance and answers with an empty
 * reply. Both ends count references from 1, and the proxy hands its whole count back in one
 * REMOVE_REF message when released.
 */
using System;
using System.IO;

using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Ssm2i
{
    public static class ModulePowerClientMarshaller
    {
        public static Int32 SizeOf(IModulePowerClient value)
        {
            return 4; // An integer used to find the stub on the other side.
        }

        /// <summary>
        /// Always writes exactly the 4 bytes SizeOf reports. On the server the object is expected
        /// to be a proxy decoded earlier, so its stub id is echoed back; any other object makes the
        /// as-cast yield null and the StubId read throw. On the client the object itself is the key
        /// passed to GetOrCreateStub, which supplies the stub whose id is written.
        /// </summary>
        public static void Encode(BinaryWriter toSend, IModulePowerClient modulePowerClient, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            if (ch.IsServer)
            {
                // Server sends a proxy.
                var proxy = modulePowerClient as IProxy;
                toSend.Write(proxy.StubId);
            }
            else
            {
                // Client sends a stub.
                var stub = ch.GetOrCreateStub(modulePowerClient, typeof(IModulePowerClient), (key, id, handler) => brokers.Ssm2i.MakeModulePowerClientStub(key, id, handler, brokers, modulePowerClient));

                toSend.Write(stub.Id);

            }
        }
    
        /// <summary>
        /// Mirrors Encode on the other end. The server turns the id into a proxy through
        /// GetOrCreateProxy, and the as-cast gives null if the proxy held for that id is of another
        /// type. The client looks up its own stub by id and lets the broker unwrap the local
        /// instance.
        /// </summary>
        public static IModulePowerClient Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            IModulePowerClient ret = null;

            var stubId = data.ReadInt32();
            if (ch.IsServer)
            {
                // Server got something from the client, and it will be a proxy
                ret = ch.GetOrCreateProxy(stubId, (id, handler) => brokers.Ssm2i.MakeModulePowerClientProxy(id, handler, brokers)) as IModulePowerClient;
            }
            else
            {
                // Client got something from the server, and it will be a stub
                var stub = ch.GetStub(stubId);
                ret = brokers.Ssm2i.GetModulePowerClientInstance(stub);
            }
            return ret;
        }

    }

    internal class ModulePowerClientProxy : IModulePowerClient, IProxy
    {
        private bool mDisposed = false;
        private ConnectionHandler mConnectionHandler;
        private readonly IInterfaceBrokers mBrokers;
        private byte mModuleId;

        public int StubId { get; }

        // Counter for number of live references.
        private int mReferenceCount = 1;

        internal ModulePowerClientProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
        {
            this.StubId = stubId;
            this.mConnectionHandler = connectionHandler;
            this.mBrokers = brokers;
            mModuleId = mConnectionHandler.GetModuleId("ssm2i");
        }

        /// <summary>
        /// Returns the remote reference if ReleaseReferences was never called; exceptions are
        /// swallowed because one escaping a finalizer would end the process.
        /// </summary>
        ~ModulePowerClientProxy()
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
        /// mDisposed is set first so the finalizer will not send a second release. The 13 bytes are
        /// stub id (4), module id (1), function id (4) and count (4). The whole count goes in one
        /// message: a proxy increased twice holds 3, and the stub subtracts 3. When disconnected no
        /// message is sent, but the proxy is still dropped from the handler.
        /// </summary>
        public void ReleaseReferences()
        {
            mDisposed = true;
            if (mConnectionHandler.IsConnected)
            {
                ByteStream remove = mConnectionHandler.Allocate(13);
                IntMarshaller.Encode(remove.Writer, StubId, mConnectionHandler);
                ByteMarshaller.Encode(remove.Writer, this.mModuleId, mConnectionHandler);
                IntMarshaller.Encode(remove.Writer, (int)FunctionID.MODULEPOWERCLIENT__REMOVE_REF, mConnectionHandler);
                IntMarshaller.Encode(remove.Writer, mReferenceCount, mConnectionHandler);
        
                ByteStream receive = mConnectionHandler.Send(remove, true);
                mConnectionHandler.Free(receive);
            }

            mConnectionHandler.RemoveProxy(this.StubId);
        }

        /// <summary>
        /// Locked so increments arriving from several threads are not lost.
        /// </summary>
        public void IncreaseReferenceCount()
        {
            lock (this)
            {
                mReferenceCount++;
            }
        }
    
        /// <summary>
        /// The reply carries no data for a void method, so it is freed unread. GC.KeepAlive keeps
        /// the proxy reachable until the reply is back, so its finalizer cannot send REMOVE_REF
        /// while the call is still in flight.
        /// </summary>
        public  void PrepareForPowerSaving()
        {
            Int32 requiredSize = 9; // StubId (4 bytes) + module ID (1 byte) + method ID (4 bytes)
    
            ByteStream receive = mConnectionHandler.Allocate(requiredSize);
            IntMarshaller.Encode(receive.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(receive.Writer, this.mModuleId, mConnectionHandler);
            IntMarshaller.Encode(receive.Writer, (int)FunctionID.MODULEPOWERCLIENT_PREPARE_FOR_POWER_SAVING, mConnectionHandler);

            ByteStream ret = mConnectionHandler.Send(receive, true);
            mConnectionHandler.Free(ret);
            GC.KeepAlive(this);


        }
        public  void Wakeup()
        {
            Int32 requiredSize = 9; // StubId (4 bytes) + module ID (1 byte) + method ID (4 bytes)
    
            ByteStream receive = mConnectionHandler.Allocate(requiredSize);
            IntMarshaller.Encode(receive.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(receive.Writer, this.mModuleId, mConnectionHandler);
            IntMarshaller.Encode(receive.Writer, (int)FunctionID.MODULEPOWERCLIENT_WAKEUP, mConnectionHandler);

            ByteStream ret = mConnectionHandler.Send(receive, true);
            mConnectionHandler.Free(ret);
            GC.KeepAlive(this);


        }
        public  void SleepRequested(StateTransitionReason reason)
        {
            Int32 requiredSize = 9; // StubId (4 bytes) + module ID (1 byte) + method ID (4 bytes)
    
            // The reason's encoded size is added to the 9-byte header, and it is written after the
            // header in the order the stub decodes it.
            requiredSize += StateTransitionReasonMarshaller.SizeOf(reason);
    
    
            ByteStream receive = mConnectionHandler.Allocate(requiredSize);
            IntMarshaller.Encode(receive.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(receive.Writer, this.mModuleId, mConnectionHandler);
            IntMarshaller.Encode(receive.Writer, (int)FunctionID.MODULEPOWERCLIENT_SLEEP_REQUESTED, mConnectionHandler);
            StateTransitionReasonMarshaller.Encode(receive.Writer, reason, mConnectionHandler);

            ByteStream ret = mConnectionHandler.Send(receive, true);
            mConnectionHandler.Free(ret);
            GC.KeepAlive(this);


        }
    }

    /// <summary>
    /// Client-side holder of the real IModulePowerClient; Key is the object it was registered under
    /// through GetOrCreateStub.
    /// </summary>
    internal class ModulePowerClientStub : IStub
    {
        private readonly byte mModuleId;
        private readonly ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers;
        internal IModulePowerClient Instance { get; }
        public int Id { get; }
        public object Key { get; }

        // Counter for number of live references.
        private int mReferenceCount = 1;


        internal ModulePowerClientStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IModulePowerClient instance)
        {
            this.mModuleId = ch.GetModuleId("ssm2i");
            this.Key = key;
            this.Id = id;
            this.mConnection = ch;
            this.mBrokers = brokers;
            Instance = instance;
        }

        /// <summary>
        /// Every method id is reported as loggable.
        /// </summary>
        public bool LogCall(int methodId)
        {

            return true;




        }

        /// <summary>
        /// Reading starts at the module id byte, after the stub id the proxy wrote first. Any
        /// function id not handled here goes to Dus.Fatal and leaves ret null.
        /// </summary>
        public ByteStream Receive(ByteStream data, ConnectionHandler ch)
        {
            ByteStream ret = null;
            var moduleId = ByteMarshaller.Decode(data.Reader, ch);
            var functionId = IntMarshaller.Decode(data.Reader, ch);
            FunctionID fid = (FunctionID)functionId;
            switch(fid)
            {
                case FunctionID.MODULEPOWERCLIENT__REMOVE_REF:
                {

                    // The count is read before data is freed, and the acknowledgement is an empty
                    // buffer.
                    int amount = IntMarshaller.Decode(data.Reader, ch);
                    DecreaseReferenceCountLocked(amount);
                    ret = ch.Allocate(0);
                    ch.Free(data);

                }
                break;

                case FunctionID.MODULEPOWERCLIENT_PREPARE_FOR_POWER_SAVING:
                {

                    // There are no arguments, so the request is freed before the possibly long
                    // call into the instance.
                    ch.Free(data);
            
                    Instance.PrepareForPowerSaving();
            
                    Int32 requiredSize = 0;
                    ret = ch.Allocate(requiredSize);
            
                }
                break;
                case FunctionID.MODULEPOWERCLIENT_WAKEUP:
                {

                    ch.Free(data);
            
                    Instance.Wakeup();
            
                    Int32 requiredSize = 0;
                    ret = ch.Allocate(requiredSize);
            
                }
                break;
                case FunctionID.MODULEPOWERCLIENT_SLEEP_REQUESTED:
                {

                    // The argument must be decoded before data is handed to Free.
                    StateTransitionReason reason = StateTransitionReasonMarshaller.Decode(data.Reader, ch);
                    ch.Free(data);
            
                    Instance.SleepRequested(reason);
            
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
        /// Returns what is left so the caller can act at zero: a count of 3 less an amount of 3
        /// gives 0, and anything below 0 trips the assertion.
        /// </summary>
        public int DecreaseReferenceCount(Int32 amount)
        {
            mReferenceCount -= amount;
            Ixvera.Proglibs.Dus.Dus.Assert(mReferenceCount >= 0, "Negative reference count", "DUS");
            return mReferenceCount;
        }

        /// <summary>
        /// Routed through the connection with the interface type rather than changing
        /// mReferenceCount directly.
        /// </summary>
        private void DecreaseReferenceCountLocked(Int32 amount)
        {
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(IModulePowerClient));
        }
    }
}
