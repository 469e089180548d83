/*
 * Receives requests aimed at a local power-saver client object, dispatches them by function id to
 * Instance, and returns a reply stream. It also tracks how many remote references point at the
 * object. A remove-ref request hands the sent amount to the connection handler, together with this
 * stub and the interface type.
 */
using System;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Ssm2i
{
    internal class PowerSaverClientStub : IStub
    {
        private readonly Byte mModuleId;
        private readonly ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers; 
        
        private Int32 mReferenceCount = 1;

        internal PowerSaverClientStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IPowerSaverClient instance)
        {
            this.mModuleId = ch.GetModuleId("ssm2i");
                        
            this.Key = key;
            this.Id = id;
            this.mConnection = ch;
            this.mBrokers = brokers;
            this.Instance = instance;
        }

        internal IPowerSaverClient Instance { get; }

        public int Id { get; }
        public object Key { get; }

        public bool LogCall(int methodId)
        {
            // Every method id is logged.
            return true;
        }

        public ByteStream Receive(ByteStream data, ConnectionHandler ch)
        {
            ByteStream ret__ = null;
            // Reads past the module-id byte, whose value is not used, then reads the function id
            // that selects the case.
            ByteMarshaller.Decode(data.Reader, ch);
            int functionId = IntMarshaller.Decode(data.Reader, ch);

            FunctionID function = (FunctionID)functionId;
            switch (function)
            {

                case FunctionID.POWERSAVERCLIENT__REMOVE_REF:
                {
                    int amount = IntMarshaller.Decode(data.Reader, ch);
                    // The amount is the proxy's whole local count, so one message can drop several
                    // references at once.
                    DecreaseReferenceCountLocked(amount);
                    ret__ = ch.Allocate(0);
                    ch.Free(data);
                    break;
                }
                
                case FunctionID.POWERSAVERCLIENT_ENTER_POWERSAVING_MODE:
                {
                    // There are no arguments to read, so the request buffer is freed before the
                    // object is called.
                    ch.Free(data);
                    Instance.EnterPowersavingMode();
                    int ret_retSize__ = 0;
                    // A void call still answers with an empty stream rather than null.
                    ret__ = ch.Allocate(ret_retSize__);
                    
                    break;
                }

                default:
                    // Any other id is reported as fatal, and ret__ stays null.
                    Ixvera.Proglibs.Dus.Dus.Fatal("Unsupported method: " + functionId);
                    break;
            }
            return ret__;
        }

        public void IncreaseReferenceCount()
        {
            ++mReferenceCount;
        }

        public int DecreaseReferenceCount(int amount)
        {
            // Subtracts the released references and returns what is left. For example, a count of
            // 1 and an amount of 1 leaves 0; a result below zero trips the assertion.
            mReferenceCount -= amount;
            Ixvera.Proglibs.Dus.Dus.Assert((mReferenceCount >= 0), "Negative reference count");
            return mReferenceCount;
        }

        private void DecreaseReferenceCountLocked(int amount)
        {
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(IPowerSaverClient));
        }
    }
}
