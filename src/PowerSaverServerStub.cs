/*
 * Receives requests for a local power-saver server object and dispatches them by function id to
 * Instance. It builds a reply that is empty for void calls and carries an encoded DateTime for
 * GetWakeupTime. The stub also keeps a count of remote references. A remove-ref request passes its
 * amount to the connection handler along with this stub and the interface type.
 */
using System;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Ssm2i
{
    internal class PowerSaverServerStub : IStub
    {
        private readonly Byte mModuleId;
        private readonly ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers; 
        
        private Int32 mReferenceCount = 1;

        internal PowerSaverServerStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IPowerSaverServer instance)
        {
            this.mModuleId = ch.GetModuleId("ssm2i");
                        
            this.Key = key;
            this.Id = id;
            this.mConnection = ch;
            this.mBrokers = brokers;
            this.Instance = instance;
        }

        internal IPowerSaverServer Instance { get; }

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
            // picks the case.
            ByteMarshaller.Decode(data.Reader, ch);
            int functionId = IntMarshaller.Decode(data.Reader, ch);

            FunctionID function = (FunctionID)functionId;
            switch (function)
            {

                case FunctionID.POWERSAVERSERVER__REMOVE_REF:
                {
                    int amount = IntMarshaller.Decode(data.Reader, ch);
                    DecreaseReferenceCountLocked(amount);
                    ret__ = ch.Allocate(0);
                    ch.Free(data);
                    break;
                }
                
                case FunctionID.POWERSAVERSERVER_GET_WAKEUP_TIME:
                {
                    // No arguments, so the request is freed before the object is called.
                    ch.Free(data);
                    DateTime ret0__ = Instance.GetWakeupTime();
                    int ret_retSize__ = 0;
                    // The reply is sized from the returned value, then the value is encoded into
                    // it.
                    ret_retSize__ += DateTimeMarshaller.SizeOf(ret0__);

                    ret__ = ch.Allocate(ret_retSize__);
                    DateTimeMarshaller.Encode(ret__.Writer, ret0__, ch, mBrokers);
                    
                    break;
                }

                case FunctionID.POWERSAVERSERVER_POWERSAVING_MODE_EXITED:
                {
                    ch.Free(data);
                    Instance.PowersavingModeExited();
                    int ret_retSize__ = 0;
                    ret__ = ch.Allocate(ret_retSize__);
                    
                    break;
                }

                case FunctionID.POWERSAVERSERVER_TIMER_EXPIRED:
                {
                    ch.Free(data);
                    Instance.TimerExpired();
                    int ret_retSize__ = 0;
                    ret__ = ch.Allocate(ret_retSize__);
                    
                    break;
                }

                case FunctionID.POWERSAVERSERVER_WAKEUP_EVENT:
                {
                    // The argument is decoded before data is freed, because the reader works on
                    // that buffer.
                    WakeupReason reason = WakeupReasonMarshaller.Decode(data.Reader, ch);

                    ch.Free(data);
                    Instance.WakeupEvent(reason);
                    int ret_retSize__ = 0;
                    ret__ = ch.Allocate(ret_retSize__);
                    
                    break;
                }

                default:
                    // Unknown ids are fatal, and the reply stays null.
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
            // Removes the released references and returns the remainder. A count of 2 with an
            // amount of 2 leaves 0; going negative trips the assertion.
            mReferenceCount -= amount;
            Ixvera.Proglibs.Dus.Dus.Assert((mReferenceCount >= 0), "Negative reference count");
            return mReferenceCount;
        }

        private void DecreaseReferenceCountLocked(int amount)
        {
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(IPowerSaverServer));
        }
    }
}
