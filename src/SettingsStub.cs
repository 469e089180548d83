/*
 * Receives ISettings calls on the server side and runs them against Instance. Receive reads a
 * module byte and a function id. For each call it then decodes the arguments, frees the request
 * buffer and calls Instance. It returns a reply buffer sized by the matching marshaller's SizeOf
 * and filled by its Encode. The stub also keeps a reference count: release requests go through the
 * connection handler with an amount, and DecreaseReferenceCount asserts the count never drops
 * below zero.
 */
using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Ipc2;
using System.Collections.Generic;

namespace Ixvera.IFace.Ssm2i
{
    internal class SettingsStub : IStub
    {
        private readonly byte mModuleId;
        private int mReferenceCount = 1;
        private readonly ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers;

        internal ISettings Instance { get; }

        internal SettingsStub( object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, ISettings instance )
        {
            mModuleId = ch.GetModuleId( "ssm2i" );
            Key = key;
            Id = id;
            mConnection = ch;
            mBrokers = brokers;
            Instance = instance;
        }
        public int Id { get; }
        public object Key { get; }

        public bool LogCall( int methodId )
        {
            return true;
        }

        /// <summary>
        /// The reader must already be past the stub id, since SettingsProxy writes the stub id
        /// first and this method starts at the module byte.
        /// </summary>
        public ByteStream Receive( ByteStream data, ConnectionHandler ch )
        {
            ByteStream toSend = null;

            // The module byte is read only to move the reader on to the function id.
            ByteMarshaller.Decode( data.Reader, ch );
            int functionId = IntMarshaller.Decode( data.Reader, ch );
            FunctionID funcId = (FunctionID)functionId;

            switch ( funcId )
            {
                case FunctionID.SETTINGS__REMOVE_REF:
                    {
                        // amount is the whole count a proxy sends when it releases, so a proxy
                        // holding 3 references lowers the count by 3 at once.
                        int amount = IntMarshaller.Decode( data.Reader, ch );
                        DecreaseReferenceCountLocked( amount );

                        // A zero-size reply is still allocated so the caller gets an answer.
                        toSend = ch.Allocate( usedSize: 0 );
                        ch.Free( data );
                        break;
                    }

                case FunctionID.SETTINGS_GET_SETTING:
                    {
                        List<string> keys = SettingKeysMarshaller.Decode( data.Reader, ch, mBrokers );
                        // The request is freed once its arguments are decoded and before the call
                        // into Instance, so data must not be touched after this.
                        ch.Free( data );

                        List<SettingItem> retVal = Instance.GetSetting( keys );

                        int usedSize = 0;
                        // The size is computed first so the buffer is allocated to fit the encoded
                        // list.
                        usedSize += SettingItemsMarshaller.SizeOf( retVal );

                        toSend = ch.Allocate( usedSize );

                        SettingItemsMarshaller.Encode( toSend.Writer,
                                                       retVal,
                                                       ch,
                                                       mBrokers );

                        break;
                    }

                case FunctionID.SETTINGS_SET_SETTING:
                    {
                        List<SettingItem> items = SettingItemsMarshaller.Decode( data.Reader, ch, mBrokers );
                        ch.Free( data );

                        Instance.SetSetting( items );

                        int usedSize = 0;

                        // SetSetting returns nothing, so the reply is empty.
                        toSend = ch.Allocate( usedSize );
                        break;
                    }

                case FunctionID.SETTINGS_GET_POSSIBLE_VALUES:
                    {
                        string key = StringMarshaller.Decode( data.Reader, ch );
                        ch.Free( data );

                        PossibleValues retVal = Instance.GetPossibleValues( key );

                        int usedSize = 0;
                        usedSize += PossibleValuesMarshaller.SizeOf( retVal );

                        toSend = ch.Allocate( usedSize );

                        PossibleValuesMarshaller.Encode( toSend.Writer,
                                                         retVal,
                                                         ch,
                                                         mBrokers );

                        break;
                    }

                default:
                    // Ids outside the four handled cases are passed to Dus.Fatal along with the
                    // number.
                    Dus.Fatal( "Unsupported method: " + functionId );
                    break;
            }

            return toSend;
        }

        public void IncreaseReferenceCount()
        {
            mReferenceCount++;
        }

        public int DecreaseReferenceCount( int amount )
        {
            mReferenceCount -= amount;
            Dus.Assert( mReferenceCount >= 0, "Negative reference count" );
            return mReferenceCount;
        }

        private void DecreaseReferenceCountLocked( int amount )
        {
            mConnection.DecreaseStubReferenceCount( this, amount, typeof( ISettings ) );
        }
    }
}
