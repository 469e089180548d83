/*
 * Stands in for a remote ISystemModeServer. Its single call, ModuleModePrepared, sends one
 * SystemMode after the stub id, module id byte and method id. The proxy counts the references
 * handed out to it and gives them all back to the remote stub in one message, from
 * ReleaseReferences or otherwise from the finalizer. After that it unregisters itself from the
 * connection.
 */
using System;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;
 using Ixvera.Proglibs.Common;
namespace Ixvera.IFace.Ssm2i
{
    internal class SystemModeServerProxy : ISystemModeServer, IProxy
    {
        public int StubId { get; }
        bool mDisposed = false;
        private int mReferenceCount = 1;
        private ConnectionHandler mConnectionHandler;
        private readonly IInterfaceBrokers mBrokers;
        byte mModuleId;

        internal SystemModeServerProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
	{
           StubId = stubId;
           mConnectionHandler = connectionHandler;
           mBrokers = brokers;
           // Looked up once by name here and written into every outgoing message.
           mModuleId = mConnectionHandler.GetModuleId("ssm2i");
       }

        ~SystemModeServerProxy()
        {
            // Any exception is swallowed, since one escaping a finalizer would end the process.
            try
            {
                if (!mDisposed)
                {
                    ReleaseReferences();
                }
            }
            catch (Exception)
            {
            }
        }

        public void ReleaseReferences()
        {
            mDisposed = true;
            if (mConnectionHandler.IsConnected)
            {
                // 13 bytes: 4 for the stub id, 1 for the module id, 4 for the method id and 4 for
                // the reference count.
                ByteStream toSend = mConnectionHandler.Allocate(13);
                IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
                ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
                IntMarshaller.Encode(toSend.Writer, 28, mConnectionHandler);
                IntMarshaller.Encode(toSend.Writer, mReferenceCount, mConnectionHandler);
                ByteStream dummy = mConnectionHandler.Send(toSend, true);
                mConnectionHandler.Free(dummy);
            }
            mConnectionHandler.RemoveProxy(StubId);
        }

        public void IncreaseReferenceCount()
        {
            lock(this)
            {
                mReferenceCount++;
            }
        }

public void ModuleModePrepared(SystemMode moduleMode)
        {
            // The 9-byte header plus whatever SystemModeMarshaller.SizeOf reports for the mode.
            int messageSize = 9;
            messageSize += SystemModeMarshaller.SizeOf(moduleMode);
            ByteStream toSend = mConnectionHandler.Allocate(messageSize);
            IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(toSend.Writer, 29, mConnectionHandler);
            SystemModeMarshaller.Encode(toSend.Writer, moduleMode, mConnectionHandler);
            ByteStream dummy = mConnectionHandler.Send(toSend, true);
            mConnectionHandler.Free(dummy);
            // Keeps the proxy alive until the send returns, so the finalizer cannot release it
            // mid-call.
            GC.KeepAlive(this);
        }

    }
}
