/*
 * Stands in for a power-saver server that lives across the connection. Each call writes the 9-byte
 * header (stub id, module id byte, function id) plus any argument, sends it, and waits for the
 * reply before freeing it. GetWakeupTime is the only call that reads data back. The local
 * reference count is returned to the stub in one remove-ref message, from ReleaseReferences or
 * from the finalizer, and the proxy is then removed from the connection handler.
 */
using System;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Ssm2i
{
    internal class PowerSaverServerProxy : IPowerSaverServer, IProxy
    {
        private bool mDisposed = false;
        private ConnectionHandler mConnectionHandler;
        private readonly IInterfaceBrokers mBrokers;
        private Byte mModuleId;

        public int StubId { get; }

        /// <summary>
        /// Begins at 1 for the creating reference. Each IncreaseReferenceCount adds one under a
        /// lock, so with three references the release message carries 3.
        /// </summary>
        private Int32 mReferenceCount = 1;

        internal PowerSaverServerProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
        {
            this.StubId = stubId;
            this.mConnectionHandler = connectionHandler;
            this.mBrokers = brokers;
            this.mModuleId = mConnectionHandler.GetModuleId("ssm2i");
        }

        ~PowerSaverServerProxy()
        {
            try
            {
                // Skipped after an explicit ReleaseReferences, which prevents a double release.
                // Exceptions are swallowed because one escaping a finalizer would end the process.
                if (!mDisposed)
                {
                    ReleaseReferences();
                }
            }
            catch (System.Exception)
            {
                return;
            }   
        }

        public void ReleaseReferences()
        {
            mDisposed = true;
            if (mConnectionHandler.IsConnected)
            {
                // 13 bytes: the 9-byte header plus a 4-byte count. The message is sent only while
                // connected, while RemoveProxy always runs.
                ByteStream msg = mConnectionHandler.Allocate(13);
                IntMarshaller.Encode(msg.Writer, StubId, mConnectionHandler);
                ByteMarshaller.Encode(msg.Writer, mModuleId, mConnectionHandler);
                IntMarshaller.Encode(msg.Writer, (int)FunctionID.POWERSAVERSERVER__REMOVE_REF, mConnectionHandler);
                IntMarshaller.Encode(msg.Writer, mReferenceCount, mConnectionHandler);
                ByteStream ret__ = mConnectionHandler.Send(msg, true);
                mConnectionHandler.Free(ret__);
            }
            mConnectionHandler.RemoveProxy(StubId);
        }

        public void IncreaseReferenceCount()
        {
            lock (this)
            {
                ++mReferenceCount;
            }
        }

        public DateTime GetWakeupTime()
        {
            // 9 bytes: 4 for the stub id, 1 for the module id, 4 for the function id; this call
            // has no arguments.
            int size = 9;

            ByteStream message = mConnectionHandler.Allocate(size);
            IntMarshaller.Encode(message.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(message.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(message.Writer, (int)FunctionID.POWERSAVERSERVER_GET_WAKEUP_TIME, mConnectionHandler);

            ByteStream ret__ = mConnectionHandler.Send(message, true);
            // Send can hand back null, and a null reply would leave no DateTime to decode, so this
            // is asserted before reading.
            Ixvera.Proglibs.Dus.Dus.Assert(ret__ != null, "The connection was lost unexpectedly during method call but 'PowerSaverServer.GetWakeupTime' has a return value or out params!");
            // The value is decoded before the reply buffer is freed, because the reader points
            // into that buffer.
            DateTime ret0__ = DateTimeMarshaller.Decode(ret__.Reader, mConnectionHandler, mBrokers);
            mConnectionHandler.Free(ret__);

            // Holds the proxy alive until the reply is handled, so the finalizer cannot release
            // the stub mid-call.
            GC.KeepAlive(this);
            return ret0__;
        }

        public void PowersavingModeExited()
        {
            int size = 9;

            ByteStream message = mConnectionHandler.Allocate(size);
            IntMarshaller.Encode(message.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(message.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(message.Writer, (int)FunctionID.POWERSAVERSERVER_POWERSAVING_MODE_EXITED, mConnectionHandler);

            ByteStream ret__ = mConnectionHandler.Send(message, true);
            mConnectionHandler.Free(ret__);

            GC.KeepAlive(this);
        }

        public void TimerExpired()
        {
            int size = 9;

            ByteStream message = mConnectionHandler.Allocate(size);
            IntMarshaller.Encode(message.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(message.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(message.Writer, (int)FunctionID.POWERSAVERSERVER_TIMER_EXPIRED, mConnectionHandler);

            ByteStream ret__ = mConnectionHandler.Send(message, true);
            mConnectionHandler.Free(ret__);

            GC.KeepAlive(this);
        }

        public void WakeupEvent(WakeupReason reason)
        {
            int size = 9;
            // The header size plus whatever WakeupReasonMarshaller reports for this reason; the
            // argument is written after the function id.
            size += WakeupReasonMarshaller.SizeOf(reason);

            ByteStream message = mConnectionHandler.Allocate(size);
            IntMarshaller.Encode(message.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(message.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(message.Writer, (int)FunctionID.POWERSAVERSERVER_WAKEUP_EVENT, mConnectionHandler);
            WakeupReasonMarshaller.Encode(message.Writer, reason, mConnectionHandler);

            ByteStream ret__ = mConnectionHandler.Send(message, true);
            mConnectionHandler.Free(ret__);

            GC.KeepAlive(this);
        }
    }
}
