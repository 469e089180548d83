/*
 * Writes a SettingItem as two strings, Key then Value, through StringMarshaller, and reads them
 * back in that order. SizeOf is the sum of both string sizes.
 */
using Ixvera.Proglibs.Ipc2;
using System.IO;

namespace Ixvera.IFace.Ssm2i
{
    public static class SettingItemMarshaller
    {
        public static int SizeOf( SettingItem value )
        {
            int size = 0;
            size += StringMarshaller.SizeOf( value.Key );
            size += StringMarshaller.SizeOf( value.Value );
            return size;
        }

        public static void Encode( BinaryWriter toSend, SettingItem item, ConnectionHandler ch, IInterfaceBrokers brokers )
        {
            // Key must stay first here and in Decode below, since the wire carries no field names.
            StringMarshaller.Encode( toSend, item.Key, ch );
            StringMarshaller.Encode( toSend, item.Value, ch );
        }

        public static SettingItem Decode( BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers )
        {
            var item = new SettingItem
            {
                Key = StringMarshaller.Decode( data, ch ),
                Value = StringMarshaller.Decode( data, ch )
            };

            return item;
        }
    }
}
