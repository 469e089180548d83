/*
 * Server-side endpoint that dispatches incoming IServerSession calls to one local instance.
 * Receive skips the module id byte, reads the method id, decodes any argument, frees the request
 * buffer, calls the instance and builds the reply. Register calls encode the returned server
 * object as a stub id so the caller can reach it. Remove-ref requests hand the received count to
 * the connection handler, which adjusts this stub's reference count.
 */
namespace Ixvera.IFace.Ssm2i
{
    using System.Linq;

    using Ixvera.Proglibs.Ipc2;
    using Ixvera.Proglibs.Dus;

    internal class ServerSessionStub : IStub
    {
        private readonly byte mModuleId;
        private readonly ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers;
        /// <summary>
        /// Starts at 1 for creation; it is raised by IncreaseReferenceCount and lowered through
        /// DecreaseReferenceCount.
        /// </summary>
        private int mReferenceCount = 1;

        internal ServerSessionStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IServerSession instance)
        {
			this.mModuleId = ch.GetModuleId("ssm2i");
            this.Key = key;
            this.Id = id;
            this.mConnection = ch;
            this.mBrokers = brokers;
            this.Instance = instance;
        }

        internal IServerSession Instance { get; }

        public int Id { get; }
        public object Key { get; }
        /// <summary>
        /// Every method id is reported as loggable.
        /// </summary>
        public bool LogCall(int methodId)
        {
            return true;
        }

        public ByteStream Receive(ByteStream data, ConnectionHandler ch)
        {
            ByteStream result = null;
            // Discards the module id byte that the proxy writes before the method id.
            ByteMarshaller.Decode(data.Reader, ch);
            int methodId = IntMarshaller.Decode(data.Reader, ch);

            // The numbers the proxy sends (4 for remove-ref, 5 to 15 for calls) are interpreted
            // here as FunctionID members.
            FunctionID functionId = (FunctionID)methodId;
            switch (functionId)
            {
                case FunctionID.SERVERSESSION__REMOVE_REF:
                    {
                        // The proxy sends its accumulated reference count, so one message can drop
                        // several references.
                        int referencesToRemove = IntMarshaller.Decode(data.Reader, ch);
                        // Since we got to this point, the stub instance is still accessible from the outside (i.e. lifetime is ensured) and we can rely on the instance as the lifetime
                        DecreaseReferenceCountLocked(referencesToRemove);
                        // The reply carries no payload.
                        result = ch.Allocate(0);
                        ch.Free(data);
                        break;
                    }
                case FunctionID.SERVERSESSION_REGISTER_POWER_MANAGEMENT:
                    {

                        // The client reference must be decoded before data is freed, since the
                        // reader reads from that buffer.
                        IModulePowerClient client = ModulePowerClientMarshaller.Decode(data.Reader, ch, mBrokers);
                        // The request is freed before the instance runs, so the implementation
                        // works only on decoded values.
                        ch.Free(data);
                        IModulePowerServer result_ = Instance.RegisterPowerManagement(client);
                        int size = 0;
                        // The reply holds only the stub id of the returned server, which is 4
                        // bytes for ModulePowerServerMarshaller.
                        size += ModulePowerServerMarshaller.SizeOf(result_);
                        result = ch.Allocate(size);
                        // When this handler is the server side, Encode reuses or creates a stub
                        // for result_ and writes its id, which the caller then decodes into a
                        // proxy.
                        ModulePowerServerMarshaller.Encode(result.Writer, result_, ch, mBrokers);

                        break;
                    }
                case FunctionID.SERVERSESSION_REGISTER_SYSTEM_POWER_STATE:
                    {

                        IPowerStateClient client = PowerStateClientMarshaller.Decode(data.Reader, ch, mBrokers);
                        ch.Free(data);
                        // Same pattern as above: decode the client, free the request, call the
                        // instance, then size and encode the returned server reference.
                        IPowerStateServer result_ = Instance.RegisterSystemPowerState(client);
                        int size = 0;
                        size += PowerStateServerMarshaller.SizeOf(result_);
                        result = ch.Allocate(size);
                        PowerStateServerMarshaller.Encode(result.Writer, result_, ch, mBrokers);

                        break;
                    }
                case FunctionID.SERVERSESSION_REGISTER_SYSTEM_MODE:
                    {

                        ISystemModeClient client = SystemModeClientMarshaller.Decode(data.Reader, ch, mBrokers);
                        ch.Free(data);
                        // The reply is allocated only once the result is known, because its size
                        // comes from the returned object.
                        ISystemModeServer result_ = Instance.RegisterSystemMode(client);
                        int size = 0;
                        size += SystemModeServerMarshaller.SizeOf(result_);
                        result = ch.Allocate(size);
                        SystemModeServerMarshaller.Encode(result.Writer, result_, ch, mBrokers);

                        break;
                    }
                case FunctionID.SERVERSESSION_REGISTER_PREPARE_SHUTDOWN:
                    {

                        IShutdownClient client = ShutdownClientMarshaller.Decode(data.Reader, ch, mBrokers);
                        ch.Free(data);
                        IShutdownServer result_ = Instance.RegisterPrepareShutdown(client);
                        int size = 0;
                        size += ShutdownServerMarshaller.SizeOf(result_);
                        result = ch.Allocate(size);
                        ShutdownServerMarshaller.Encode(result.Writer, result_, ch, mBrokers);

                        break;
                    }
                case FunctionID.SERVERSESSION_REGISTER_SYSTEM_BEHAVIOR:
                    {
                        // No argument is sent for this method, so the request is freed straight
                        // away.
                        ch.Free(data);
                        ISystemBehaviorServer result_ = Instance.RegisterSystemBehavior();
                        int size = 0;
                        size += SystemBehaviorServerMarshaller.SizeOf(result_);
                        result = ch.Allocate(size);
                        SystemBehaviorServerMarshaller.Encode(result.Writer, result_, ch, mBrokers);



                        break;
                    }
                case FunctionID.SERVERSESSION_TOGGLE_SYSTEM_POWER_STATUS:
                    {
                        // Void method: there is no argument, and the reply is allocated with zero
                        // size.
                        ch.Free(data);

                        Instance.ToggleSystemPowerStatus();
                        int size = 0;
                        result = ch.Allocate(size);
                        break;
                    }
                case FunctionID.SERVERSESSION_SYSTEM_MODE_REQUEST:
                    {

                        // The requested mode is the only argument after the method id.
                        SystemMode requestedSystemMode = SystemModeMarshaller.Decode(data.Reader, ch);
                        ch.Free(data);

                        Instance.SystemModeRequest(requestedSystemMode);
                        int size = 0;
                        result = ch.Allocate(size);
                        break;
                    }
                case FunctionID.SERVERSESSION_SHUTDOWN_REQUEST:
                    {

                        ShutdownMode requestedShutdownMode = ShutdownModeMarshaller.Decode(data.Reader, ch);
                        ch.Free(data);

                        Instance.ShutdownRequest(requestedShutdownMode);
                        int size = 0;
                        result = ch.Allocate(size);
                        break;
                    }
                case FunctionID.SERVERSESSION_REQUEST_REBOOT_REGARDLESS_OF_JOB_IN_QUEUE:
                    {
                        ch.Free(data);

                        Instance.RequestRebootRegardlessOfJobInQueue();
                        int size = 0;
                        result = ch.Allocate(size);
                        break;
                    }
                case FunctionID.SERVERSESSION_REGISTER_POWER_SAVER:
                    {

                        IPowerSaverClient client = PowerSaverClientMarshaller.Decode(data.Reader, ch, mBrokers);
                        ch.Free(data);
                        // Power saver registration follows the same decode, free, call and encode
                        // order as the other Register cases.
                        IPowerSaverServer result_ = Instance.RegisterPowerSaver(client);
                        int size = 0;
                        size += PowerSaverServerMarshaller.SizeOf(result_);
                        result = ch.Allocate(size);
                        PowerSaverServerMarshaller.Encode(result.Writer, result_, ch, mBrokers);

                        break;
                    }
                case FunctionID.SERVERSESSION_UNREGISTER_CLIENT:
                    {
                        ch.Free(data);

                        Instance.UnregisterClient();
                        int size = 0;
                        result = ch.Allocate(size);
                        break;
                    }
                default:
                    // Unknown method ids report a fatal error and leave result null.
                    Dus.Fatal("Unsupported method: " + methodId);
                    break;
            }
            return result;
        }

        public void IncreaseReferenceCount()
        {
            ++this.mReferenceCount;
        }

        public int DecreaseReferenceCount(int amount)
        {
            this.mReferenceCount -= amount;
            // Example: a count of 2 reduced by 2 yields 0, while reducing it by 3 trips this
            // assertion at -1.
            Dus.Assert(this.mReferenceCount >= 0, "Negative reference count");
            return this.mReferenceCount;
        }

        private void DecreaseReferenceCountLocked(int amount)
        {
            // Routes the decrement through the connection handler, passing this stub and the
            // IServerSession type, instead of calling DecreaseReferenceCount directly.
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(IServerSession));
        }
    }

}
