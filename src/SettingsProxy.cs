using System.Collections.Generic;
using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Ssm2i
{
    internal class SettingsProxy : ISettings, IProxy
    {
        private bool mDisposed = false;
        /// <summary>
        /// Starts at 1 for the reference this proxy was created with; the total is handed back to
        /// the stub in one release message.
        /// </summary>
        private int mReferenceCount = 1;
        private ConnectionHandler mConnectionHandler;
        private readonly IInterfaceBrokers mBrokers;
        private byte mModuleId;
        public int StubId { get; }

        internal SettingsProxy( int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers )
        {
            StubId = stubId;
            mConnectionHandler = connectionHandler;
            mBrokers = brokers;
            mModuleId = mConnectionHandler.GetModuleId( "ssm2i" );
        }

        /// <summary>
        /// Finalizer path: if the proxy was never released explicitly, the references are returned
        /// here, and exceptions are swallowed so they cannot escape the finalizer thread.
        /// </summary>
        ~SettingsProxy()
        {
            try
            {
                if ( !mDisposed )
                {
                    ReleaseReferences();
                }
            }
            catch ( System.Exception )
            {
            }
        }

        public void ReleaseReferences()
        {
            // Set first so that the finalizer does not release a second time.
            mDisposed = true;

            // With the connection gone nothing is sent, but the proxy is still removed from the
            // handler below.
            if ( mConnectionHandler.IsConnected )
            {
                // 13 bytes = 4 stub id + 1 module id + 4 function id + 4 reference count.
                ByteStream toSend = mConnectionHandler.Allocate( usedSize: 13 );

                IntMarshaller.Encode( toSend.Writer, StubId, mConnectionHandler );
                ByteMarshaller.Encode( toSend.Writer, mModuleId, mConnectionHandler );
                // 49 is the release function id that the stub reads as SETTINGS__REMOVE_REF.
                IntMarshaller.Encode( toSend.Writer, 49,
                                      mConnectionHandler );
                // Sends the whole count at once, so the stub drops every reference this proxy
                // holds in one step.
                IntMarshaller.Encode( toSend.Writer, mReferenceCount, mConnectionHandler );

                ByteStream returnTmp = mConnectionHandler.Send( toSend );
                mConnectionHandler.Free( returnTmp );
            }

            mConnectionHandler.RemoveProxy( StubId );
        }

        public void IncreaseReferenceCount()
        {
            // Locked because proxies for the same id can be handed out from several threads;
            // ReleaseReferences reads the count without this lock.
            lock ( this )
            {
                mReferenceCount++;
            }
        }

        public List<SettingItem> GetSetting( List<string> keys )
        {
            // 9 bytes of header = 4 stub id + 1 module id + 4 function id, before the arguments.
            int usedSize = 9;
            usedSize += SettingKeysMarshaller.SizeOf( keys );

            ByteStream toSend = mConnectionHandler.Allocate( usedSize );
            IntMarshaller.Encode( toSend.Writer, StubId, mConnectionHandler );
            ByteMarshaller.Encode( toSend.Writer, mModuleId, mConnectionHandler );
            // Function ids 50, 51 and 52 must match the order of the cases the stub switches on.
            IntMarshaller.Encode( toSend.Writer, 50, mConnectionHandler );
            SettingKeysMarshaller.Encode( toSend.Writer, keys, mConnectionHandler, mBrokers );

            ByteStream returnTmp = mConnectionHandler.Send( toSend );
            // A null reply means the connection dropped; the call returns a value, so it cannot
            // just go on.
            Dus.Assert( returnTmp != null, "The connection was lost unexpectedly during method call but " +
                       "'Settings.GetSetting' has a return value or out params!" );

            List<SettingItem> retVal = SettingItemsMarshaller.Decode( returnTmp.Reader, mConnectionHandler, mBrokers );

            mConnectionHandler.Free( returnTmp );

            // Prevent the finalization of 'this' in the running thread, so AddRef and CloseSession are never 
            // called while processing a method call danger that AddRef or CloseSession are never called if 
            // returning from a method call over the bottom of methods.
            // When a client is calling a method on a interface from a object it has a reference to,
            // there is the risk that the garbage collector will clean up the object while the reply for the
            // method call is still on its way. The solution to this is for the client code to utilize the 
            // supplied keep_alive function to ensure the continued existence of the object over the close 
            // of the methods that are called.
            System.GC.KeepAlive( this );

            return retVal;
        }

        public void SetSetting( List<SettingItem> items )
        {
            int usedSize = 9;
            usedSize += SettingItemsMarshaller.SizeOf( items );

            ByteStream toSend = mConnectionHandler.Allocate( usedSize );
            IntMarshaller.Encode( toSend.Writer, StubId, mConnectionHandler );
            ByteMarshaller.Encode( toSend.Writer, mModuleId, mConnectionHandler );
            IntMarshaller.Encode( toSend.Writer, 51, mConnectionHandler );
            SettingItemsMarshaller.Encode( toSend.Writer, items, mConnectionHandler, mBrokers );

            // Nothing is returned, so a null reply from a lost connection is simply freed.
            ByteStream returnTmp = mConnectionHandler.Send( toSend );
            mConnectionHandler.Free( returnTmp );

            // Prevent the finalization of 'this' in the running thread, so AddRef and CloseSession are never 
            // called while processing a method call danger that AddRef or CloseSession are never called if 
            // returning from a method call over the bottom of methods.
            // When a client is calling a method on a interface from a object it has a reference to,
            // there is the risk that the garbage collector will clean up the object while the reply for the
            // method call is still on its way. The solution to this is for the client code to utilize the 
            // supplied keep_alive function to ensure the continued existence of the object over the close 
            // of the methods that are called.
            System.GC.KeepAlive( this );
        }

        public PossibleValues GetPossibleValues( string key )
        {
            int usedSize = 9;
            usedSize += StringMarshaller.SizeOf( key );

            ByteStream toSend = mConnectionHandler.Allocate( usedSize );
            IntMarshaller.Encode( toSend.Writer, StubId, mConnectionHandler );
            ByteMarshaller.Encode( toSend.Writer, mModuleId, mConnectionHandler );
            IntMarshaller.Encode( toSend.Writer, 52, mConnectionHandler );
            StringMarshaller.Encode( toSend.Writer, key, mConnectionHandler );

            ByteStream returnTmp = mConnectionHandler.Send( toSend );
            Dus.Assert( returnTmp != null, "The connection was lost unexpectedly during method call but " +
                       "'Settings.GetPossibleValues' has a return value or out params!" );

            PossibleValues retVal = PossibleValuesMarshaller.Decode( returnTmp.Reader, mConnectionHandler, mBrokers );

            mConnectionHandler.Free( returnTmp );

            // Prevent the finalization of 'this' in the running thread, so AddRef and CloseSession are never 
            // called while processing a method call danger that AddRef or CloseSession are never called if 
            // returning from a method call over the bottom of methods.
            // When a client is calling a method on a interface from a object it has a reference to,
            // there is the risk that the garbage collector will clean up the object while the reply for the
            // method call is still on its way. The solution to this is for the client code to utilize the 
            // supplied keep_alive function to ensure the continued existence of the object over the close 
            // of the methods that are called.
            System.GC.KeepAlive( this );

            return retVal;
        }
    }
}
