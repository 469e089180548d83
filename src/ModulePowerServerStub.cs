/*
 * Server-side endpoint that receives calls for one local IModulePowerServer instance and
 * dispatches them by method id. It decodes the arguments, frees the request buffer, invokes the
 * instance and returns an empty reply buffer. Remove-ref requests go to the connection handler,
 * which adjusts this stub's reference count.
 */
namespace Ixvera.IFace.Ssm2i
{
    using System.Linq;

    using Ixvera.Proglibs.Ipc2;
    using Ixvera.Proglibs.Dus;

    internal class ModulePowerServerStub : IStub
    {
        private readonly byte mModuleId;
        private readonly ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers;
        /// <summary>
        /// Starts at 1 for the stub's creation; DecreaseReferenceCount returns the remaining count
        /// to its caller.
        /// </summary>
        private int mReferenceCount = 1;

        internal ModulePowerServerStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IModulePowerServer instance)
        {
			this.mModuleId = ch.GetModuleId("ssm2i");
            this.Key = key;
            this.Id = id;
            this.mConnection = ch;
            this.mBrokers = brokers;
            this.Instance = instance;
        }

        internal IModulePowerServer Instance { get; }

        public int Id { get; }
        public object Key { get; }
        public bool LogCall(int methodId)
        {
            return true;
        }

        public ByteStream Receive(ByteStream data, ConnectionHandler ch)
        {
            ByteStream result = null;
            // The module id byte is read and discarded so the reader is positioned at the method
            // id the proxy wrote after it.
            ByteMarshaller.Decode(data.Reader, ch);
            int methodId = IntMarshaller.Decode(data.Reader, ch);

            FunctionID functionId = (FunctionID)methodId;
            switch (functionId)
            {
                case FunctionID.MODULEPOWERSERVER__REMOVE_REF:
                    {
                        // The proxy sends its accumulated count, so a single message may remove
                        // several references.
                        int referencesToRemove = IntMarshaller.Decode(data.Reader, ch);
                        // Since we got to this point, the stub instance is still accessible from the outside (i.e. lifetime is ensured) and we can rely on the instance as the lifetime
                        DecreaseReferenceCountLocked(referencesToRemove);
                        result = ch.Allocate(0);
                        ch.Free(data);
                        break;
                    }
                case FunctionID.MODULEPOWERSERVER_MODULE_STATE_CHANGED:
                    {

                        ModuleStatus moduleStatus = ModuleStatusMarshaller.Decode(data.Reader, ch);
                        // The request is freed before calling the instance; only the decoded
                        // status is used after this point.
                        ch.Free(data);

                        Instance.ModuleStateChanged(moduleStatus);
                        int size = 0;
                        result = ch.Allocate(size);
                        break;
                    }
                default:
                    // An unknown id reports a fatal error, and result stays null.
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
            // Example: a count of 3 reduced by 3 gives 0, while an amount of 4 would fail this
            // assertion at -1.
            Dus.Assert(this.mReferenceCount >= 0, "Negative reference count");
            return this.mReferenceCount;
        }

        private void DecreaseReferenceCountLocked(int amount)
        {
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(IModulePowerServer));
        }
    }

}
