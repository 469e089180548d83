/*
 * Stands in for a system-behavior server that lives across the connection. Each setter writes the
 * 9-byte header (stub id, module id byte, function id) followed by its one argument, sends it, and
 * waits for an empty reply, which it frees. The local reference count goes back to the stub in one
 * remove-ref message, from ReleaseReferences or the finalizer, after which the handler forgets the
 * proxy.
 */
using System;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Ssm2i
{
    internal class SystemBehaviorServerProxy : ISystemBehaviorServer, IProxy
    {
        private bool mDisposed = false;
        private ConnectionHandler mConnectionHandler;
        private readonly IInterfaceBrokers mBrokers;
        private Byte mModuleId;

        public int StubId { get; }

        /// <summary>
        /// Starts at 1 for the creating reference. Each IncreaseReferenceCount adds one under a
        /// lock; after two increments, release sends 3.
        /// </summary>
        private Int32 mReferenceCount = 1;

        internal SystemBehaviorServerProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
        {
            this.StubId = stubId;
            this.mConnectionHandler = connectionHandler;
            this.mBrokers = brokers;
            this.mModuleId = mConnectionHandler.GetModuleId("ssm2i");
        }

        ~SystemBehaviorServerProxy()
        {
            try
            {
                // ReleaseReferences sets mDisposed, so the finalizer does nothing after an
                // explicit release. Exceptions are swallowed because one escaping a finalizer
                // would end the process.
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
                // 13 bytes: the 9-byte header plus the 4-byte count. The message is only sent
                // while connected, but the proxy is always removed from the handler.
                ByteStream msg = mConnectionHandler.Allocate(13);
                IntMarshaller.Encode(msg.Writer, StubId, mConnectionHandler);
                ByteMarshaller.Encode(msg.Writer, mModuleId, mConnectionHandler);
                IntMarshaller.Encode(msg.Writer, (int)FunctionID.SYSTEMBEHAVIORSERVER__REMOVE_REF, mConnectionHandler);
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

        public void SetWorkForEngine(bool workTodo)
        {
            int size = 9;
            // The 9-byte header plus BoolMarshaller's size for the flag, which is written after
            // the function id.
            size += BoolMarshaller.SizeOf(workTodo);

            ByteStream message = mConnectionHandler.Allocate(size);
            IntMarshaller.Encode(message.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(message.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(message.Writer, (int)FunctionID.SYSTEMBEHAVIORSERVER_SET_WORK_FOR_ENGINE, mConnectionHandler);
            BoolMarshaller.Encode(message.Writer, workTodo, mConnectionHandler);

            ByteStream ret__ = mConnectionHandler.Send(message, true);
            mConnectionHandler.Free(ret__);

            // Keeps the proxy reachable until the reply is back, so its finalizer cannot release
            // the stub during the call.
            GC.KeepAlive(this);
        }

        public void SetHoGoStatus(HoGoStatus status)
        {
            int size = 9;
            // The header size plus HoGoStatusMarshaller's size for this status.
            size += HoGoStatusMarshaller.SizeOf(status);

            ByteStream message = mConnectionHandler.Allocate(size);
            IntMarshaller.Encode(message.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(message.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(message.Writer, (int)FunctionID.SYSTEMBEHAVIORSERVER_SET_HO_GO_STATUS, mConnectionHandler);
            HoGoStatusMarshaller.Encode(message.Writer, status, mConnectionHandler);

            ByteStream ret__ = mConnectionHandler.Send(message, true);
            mConnectionHandler.Free(ret__);

            GC.KeepAlive(this);
        }

        public void SetOrePresent(bool present)
        {
            int size = 9;
            size += BoolMarshaller.SizeOf(present);

            ByteStream message = mConnectionHandler.Allocate(size);
            IntMarshaller.Encode(message.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(message.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(message.Writer, (int)FunctionID.SYSTEMBEHAVIORSERVER_SET_ORE_PRESENT, mConnectionHandler);
            BoolMarshaller.Encode(message.Writer, present, mConnectionHandler);

            ByteStream ret__ = mConnectionHandler.Send(message, true);
            mConnectionHandler.Free(ret__);

            GC.KeepAlive(this);
        }

        public void SetMrePresent(bool present)
        {
            int size = 9;
            size += BoolMarshaller.SizeOf(present);

            ByteStream message = mConnectionHandler.Allocate(size);
            IntMarshaller.Encode(message.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(message.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(message.Writer, (int)FunctionID.SYSTEMBEHAVIORSERVER_SET_MRE_PRESENT, mConnectionHandler);
            BoolMarshaller.Encode(message.Writer, present, mConnectionHandler);

            ByteStream ret__ = mConnectionHandler.Send(message, true);
            mConnectionHandler.Free(ret__);

            GC.KeepAlive(this);
        }
    }
}
