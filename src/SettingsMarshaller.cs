/*
 * Passes an ISettings object by reference as a single Int32 id. On the server, Encode gets or
 * creates a stub for the local object and writes its id, and Decode maps an id back to the stub's
 * instance. On the client, Encode writes the proxy's StubId and Decode gets or creates a proxy for
 * the id.
 */
using Ixvera.Proglibs.Ipc2;
using System.IO;

namespace Ixvera.IFace.Ssm2i
{
    public static class SettingsMarshaller
    {
        public static int SizeOf( ISettings value )
        {
            return sizeof( int );
        }

        public static void Encode( BinaryWriter toSend, ISettings settings, ConnectionHandler ch, IInterfaceBrokers brokers )
        {
            if ( ch.IsServer )
            {
                IStub stub = ch.GetOrCreateStub( settings,
                                                 typeof( ISettings ),
                                                 ( key, id, handler ) => brokers.Ssm2i.MakeSettingsStub(
                                                                         key, id, handler,
                                                                         brokers, settings ) );

                toSend.Write( stub.Id );
            }
            else
            {
                // On the client side the object must be an IProxy. Otherwise as yields null and
                // reading StubId throws.
                IProxy proxy = settings as IProxy;
                toSend.Write( proxy.StubId );
            }
        }

        public static ISettings Decode( BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers )
        {
            ISettings settings = null;

            int id = data.ReadInt32();

            if ( ch.IsServer )
            {
                IStub stub = ch.GetStub( id );
                settings = brokers.Ssm2i.GetSettingsInstance( stub );
            }
            else
            {
                settings = ch.GetOrCreateProxy( id,
                                                ( stubId, handler ) => brokers.Ssm2i.MakeSettingsProxy( stubId, handler, brokers ) ) as ISettings;
            }

            return settings;
        }
    }
}
