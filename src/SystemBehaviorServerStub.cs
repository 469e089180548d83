/*
 * Receives requests for a local system-behavior server object and dispatches them by function id
 * to Instance. In each setter case the single argument is decoded first, then the request buffer
 * is freed, the object is called, and an empty reply is returned. Remove-ref requests hand their
 * amount to the connection handler along with this stub and the interface type, which lowers the
 * count of remote references.
 */
using System;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Ssm2i
{
    internal class SystemBehaviorServerStub : IStub
    {
        private readonly Byte mModuleId;
        private readonly ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers; 
        
        private Int32 mReferenceCount = 1;

        internal SystemBehaviorServerStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, ISystemBehaviorServer instance)
        {
            this.mModuleId = ch.GetModuleId("ssm2i");
                        
            this.Key = key;
            this.Id = id;
            this.mConnection = ch;
            this.mBrokers = brokers;
            this.Instance = instance;
        }

        internal ISystemBehaviorServer Instance { get; }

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
            // Reads past the module-id byte, whose value is not used, then the function id that
            // selects the case.
            ByteMarshaller.Decode(data.Reader, ch);
            int functionId = IntMarshaller.Decode(data.Reader, ch);

            FunctionID function = (FunctionID)functionId;
            switch (function)
            {

                case FunctionID.SYSTEMBEHAVIORSERVER__REMOVE_REF:
                {
                    // The amount is the proxy's whole local count, sent in one message.
                    int amount = IntMarshaller.Decode(data.Reader, ch);
                    DecreaseReferenceCountLocked(amount);
                    ret__ = ch.Allocate(0);
                    ch.Free(data);
                    break;
                }
                
                case FunctionID.SYSTEMBEHAVIORSERVER_SET_WORK_FOR_ENGINE:
                {
                    // The argument must be read before data is freed, since the reader works on
                    // that buffer.
                    bool workTodo = BoolMarshaller.Decode(data.Reader, ch);

                    ch.Free(data);
                    Instance.SetWorkForEngine(workTodo);
                    int ret_retSize__ = 0;
                    // A void call still answers with an empty stream rather than null.
                    ret__ = ch.Allocate(ret_retSize__);
                    
                    break;
                }

                case FunctionID.SYSTEMBEHAVIORSERVER_SET_HO_GO_STATUS:
                {
                    HoGoStatus status = HoGoStatusMarshaller.Decode(data.Reader, ch);

                    ch.Free(data);
                    Instance.SetHoGoStatus(status);
                    int ret_retSize__ = 0;
                    ret__ = ch.Allocate(ret_retSize__);
                    
                    break;
                }

                case FunctionID.SYSTEMBEHAVIORSERVER_SET_ORE_PRESENT:
                {
                    bool present = BoolMarshaller.Decode(data.Reader, ch);

                    ch.Free(data);
                    Instance.SetOrePresent(present);
                    int ret_retSize__ = 0;
                    ret__ = ch.Allocate(ret_retSize__);
                    
                    break;
                }

                case FunctionID.SYSTEMBEHAVIORSERVER_SET_MRE_PRESENT:
                {
                    bool present = BoolMarshaller.Decode(data.Reader, ch);

                    ch.Free(data);
                    Instance.SetMrePresent(present);
                    int ret_retSize__ = 0;
                    ret__ = ch.Allocate(ret_retSize__);
                    
                    break;
                }

                default:
                    // Any unlisted id is fatal, and ret__ remains null.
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
            // Subtracts released references and returns what remains. A count of 3 with an amount
            // of 1 leaves 2; a negative result trips the assertion.
            mReferenceCount -= amount;
            Ixvera.Proglibs.Dus.Dus.Assert((mReferenceCount >= 0), "Negative reference count");
            return mReferenceCount;
        }

        private void DecreaseReferenceCountLocked(int amount)
        {
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(ISystemBehaviorServer));
        }
    }
}
