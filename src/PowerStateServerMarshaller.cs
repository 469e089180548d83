/*
 * Marshals IPowerStateServer references and calls, with the roles reversed from the client
 * interfaces. Here the server registers the real object as a stub, and the client holds a proxy
 * for it. References cross as a 4-byte id. Each proxy call is packed as stub id, module id,
 * function id and arguments, then sent. IsLowPowerTimerEnabled is the one call whose reply carries
 * data: the stub encodes a bool and the proxy decodes it before freeing the buffer. Reference
 * counts start at 1 on both sides, and the proxy returns its whole count in a single REMOVE_REF.
 */
using System;
using System.IO;

using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Ssm2i
{
    public static class PowerStateServerMarshaller
    {
        public static Int32 SizeOf(IPowerStateServer value)
        {
            return 4; // An integer used to find the stub on the other side.
        }

        /// <summary>
        /// The test is !ch.IsServer because the proxies for this interface live on the client. The
        /// client echoes a proxy's stub id, and a non-IProxy value there makes the cast null and
        /// the write throw. The server registers its object as a stub keyed by itself.
        /// </summary>
        public static void Encode(BinaryWriter toSend, IPowerStateServer powerStateServer, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            if (!ch.IsServer)
            {
                // Client sends a proxy.
                var proxy = powerStateServer as IProxy;
                toSend.Write(proxy.StubId);
            }
            else
            {
                // Server sends a stub.
                var stub = ch.GetOrCreateStub(powerStateServer, typeof(IPowerStateServer), (key, id, handler) => brokers.Ssm2i.MakePowerStateServerStub(key, id, handler, brokers, powerStateServer));

                toSend.Write(stub.Id);

            }
        }
    
        /// <summary>
        /// Reads the 4-byte id; the client turns it into a proxy, cast with as so a proxy of
        /// another type gives null, and the server looks up its own stub and asks the broker for
        /// the wrapped instance.
        /// </summary>
        public static IPowerStateServer Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            IPowerStateServer ret = null;

            var stubId = data.ReadInt32();
            if (!ch.IsServer)
            {
                // Client got something from the server, and it will be a proxy
                ret = ch.GetOrCreateProxy(stubId, (id, handler) => brokers.Ssm2i.MakePowerStateServerProxy(id, handler, brokers)) as IPowerStateServer;
            }
            else
            {
                // Server got something from the client, and it will be a stub
                var stub = ch.GetStub(stubId);
                ret = brokers.Ssm2i.GetPowerStateServerInstance(stub);
            }
            return ret;
        }

    }

    /// <summary>
    /// Client-side forwarder to the server's IPowerStateServer; mModuleId comes from "ssm2i" once
    /// and prefixes the function id in each request.
    /// </summary>
    internal class PowerStateServerProxy : IPowerStateServer, IProxy
    {
        private bool mDisposed = false;
        private ConnectionHandler mConnectionHandler;
        private readonly IInterfaceBrokers mBrokers;
        private byte mModuleId;

        public int StubId { get; }

        // Counter for number of live references.
        private int mReferenceCount = 1;

        internal PowerStateServerProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
        {
            this.StubId = stubId;
            this.mConnectionHandler = connectionHandler;
            this.mBrokers = brokers;
            mModuleId = mConnectionHandler.GetModuleId("ssm2i");
        }

        /// <summary>
        /// Releases the remote reference if ReleaseReferences was skipped; exceptions are discarded
        /// so none escapes the finalizer.
        /// </summary>
        ~PowerStateServerProxy()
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
        /// Setting mDisposed first stops the finalizer from releasing twice. The 13 bytes hold stub
        /// id (4), module id (1), function id (4) and count (4). A proxy increased once sends 2,
        /// all in one message. Offline, only the local proxy entry is removed.
        /// </summary>
        public void ReleaseReferences()
        {
            mDisposed = true;
            if (mConnectionHandler.IsConnected)
            {
                ByteStream remove = mConnectionHandler.Allocate(13);
                IntMarshaller.Encode(remove.Writer, StubId, mConnectionHandler);
                ByteMarshaller.Encode(remove.Writer, this.mModuleId, mConnectionHandler);
                IntMarshaller.Encode(remove.Writer, (int)FunctionID.POWERSTATESERVER__REMOVE_REF, mConnectionHandler);
                IntMarshaller.Encode(remove.Writer, mReferenceCount, mConnectionHandler);
        
                ByteStream receive = mConnectionHandler.Send(remove, true);
                mConnectionHandler.Free(receive);
            }

            mConnectionHandler.RemoveProxy(this.StubId);
        }

        /// <summary>
        /// The lock keeps concurrent increments from overwriting each other.
        /// </summary>
        public void IncreaseReferenceCount()
        {
            lock (this)
            {
                mReferenceCount++;
            }
        }
    
        /// <summary>
        /// Header only, with no arguments. The empty reply is freed unread. KeepAlive holds the
        /// proxy until the round trip ends, so a finalizer release cannot race the call.
        /// </summary>
        public  void ConfirmSystemPowerState()
        {
            Int32 requiredSize = 9; // StubId (4 bytes) + module ID (1 byte) + method ID (4 bytes)
    
    
            ByteStream receive = mConnectionHandler.Allocate(requiredSize);
            IntMarshaller.Encode(receive.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(receive.Writer, this.mModuleId, mConnectionHandler);
            IntMarshaller.Encode(receive.Writer, (int)FunctionID.POWERSTATESERVER_CONFIRM_SYSTEM_POWER_STATE, mConnectionHandler);

            ByteStream ret = mConnectionHandler.Send(receive, true);
            mConnectionHandler.Free(ret);
            GC.KeepAlive(this);


        }
        /// <summary>
        /// Unlike the void calls, this one needs the reply's contents.
        /// </summary>
        public  bool IsLowPowerTimerEnabled()
        {
            Int32 requiredSize = 9; // StubId (4 bytes) + module ID (1 byte) + method ID (4 bytes)
    
    
            ByteStream receive = mConnectionHandler.Allocate(requiredSize);
            IntMarshaller.Encode(receive.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(receive.Writer, this.mModuleId, mConnectionHandler);
            IntMarshaller.Encode(receive.Writer, (int)FunctionID.POWERSTATESERVER_IS_LOW_POWER_TIMER_ENABLED, mConnectionHandler);

            ByteStream ret = mConnectionHandler.Send(receive, true);

            // A null reply is treated as a lost connection, since there is no value to decode.
            Ixvera.Proglibs.Dus.Dus.Assert(ret != null, "The connection was lost unexpectedly during method call but '" + "PowerStateServer.IsLowPowerTimerEnabled" + "' has a return value or out params!", "DUS");

            // The bool is decoded before the reply buffer is freed, and KeepAlive follows both.
            bool returnValue = BoolMarshaller.Decode(ret.Reader, mConnectionHandler);
            mConnectionHandler.Free(ret);
                GC.KeepAlive(this);


            return returnValue;
        }
        /// <summary>
        /// The bool argument's encoded size is added to the 9-byte header, and it is written last,
        /// where the stub decodes it.
        /// </summary>
        public  void SetLowPowerTimerEnabled(bool enabled)
        {
            Int32 requiredSize = 9; // StubId (4 bytes) + module ID (1 byte) + method ID (4 bytes)
    
            requiredSize += BoolMarshaller.SizeOf(enabled);
    
    
            ByteStream receive = mConnectionHandler.Allocate(requiredSize);
            IntMarshaller.Encode(receive.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(receive.Writer, this.mModuleId, mConnectionHandler);
            IntMarshaller.Encode(receive.Writer, (int)FunctionID.POWERSTATESERVER_SET_LOW_POWER_TIMER_ENABLED, mConnectionHandler);
            BoolMarshaller.Encode(receive.Writer, enabled, mConnectionHandler);

            ByteStream ret = mConnectionHandler.Send(receive, true);
            mConnectionHandler.Free(ret);
            GC.KeepAlive(this);


        }
    }

    /// <summary>
    /// Server-side owner of the real IPowerStateServer, registered under Key with the connection's
    /// Id.
    /// </summary>
    internal class PowerStateServerStub : IStub
    {
        private readonly byte mModuleId;
        private readonly ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers;
        internal IPowerStateServer Instance { get; }
        public int Id { get; }
        public object Key { get; }

        // Counter for number of live references.
        private int mReferenceCount = 1;


        internal PowerStateServerStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IPowerStateServer instance)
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
        /// Starts reading at the module id, following the stub id written first by the proxy.
        /// Unsupported function ids reach Dus.Fatal and leave ret null.
        /// </summary>
        public ByteStream Receive(ByteStream data, ConnectionHandler ch)
        {
            ByteStream ret = null;
            var moduleId = ByteMarshaller.Decode(data.Reader, ch);
            var functionId = IntMarshaller.Decode(data.Reader, ch);
            FunctionID fid = (FunctionID)functionId;
            switch(fid)
            {
                case FunctionID.POWERSTATESERVER__REMOVE_REF:
                {

                    // Decodes the amount before freeing data, delegates the decrement, and replies
                    // with an empty buffer.
                    int amount = IntMarshaller.Decode(data.Reader, ch);
                    DecreaseReferenceCountLocked(amount);
                    ret = ch.Allocate(0);
                    ch.Free(data);

                }
                break;

                case FunctionID.POWERSTATESERVER_CONFIRM_SYSTEM_POWER_STATE:
                {

                    ch.Free(data);
            
                    Instance.ConfirmSystemPowerState();
            
                    Int32 requiredSize = 0;
                    ret = ch.Allocate(requiredSize);
            
                }
                break;
                case FunctionID.POWERSTATESERVER_IS_LOW_POWER_TIMER_ENABLED:
                {

                    // No arguments, so data is freed first; the reply is allocated to exactly the
                    // size of the encoded bool and filled with the instance's answer.
                    ch.Free(data);
            
                    var rv = Instance.IsLowPowerTimerEnabled();
            
                    int requiredSize = 0;
                    requiredSize += BoolMarshaller.SizeOf(rv);
                    ret = ch.Allocate(requiredSize);
                    BoolMarshaller.Encode(ret.Writer, rv, ch);
                }
                break;
                case FunctionID.POWERSTATESERVER_SET_LOW_POWER_TIMER_ENABLED:
                {

                    // The flag is read before data is freed, then passed to the instance; the
                    // reply is empty.
                    bool enabled = BoolMarshaller.Decode(data.Reader, ch);
                    ch.Free(data);
            
                    Instance.SetLowPowerTimerEnabled(enabled);
            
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
        /// Subtracts the amount and returns the remainder: a count of 2 less 2 gives 0, and a
        /// negative result fails the assertion.
        /// </summary>
        public int DecreaseReferenceCount(Int32 amount)
        {
            mReferenceCount -= amount;
            Ixvera.Proglibs.Dus.Dus.Assert(mReferenceCount >= 0, "Negative reference count", "DUS");
            return mReferenceCount;
        }

        /// <summary>
        /// The decrement goes through the connection together with the interface type rather than
        /// touching mReferenceCount here.
        /// </summary>
        private void DecreaseReferenceCountLocked(Int32 amount)
        {
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(IPowerStateServer));
        }
    }
}
