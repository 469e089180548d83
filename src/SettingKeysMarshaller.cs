/*
 * Encodes a list of setting keys as an Int32 count, then each string via StringMarshaller. Decode
 * reverses this, checking that the count is non-negative and sizing the list from the bytes still
 * unread. SizeOf gives 4 plus the string sizes.
 */
using System.IO;
using System.Collections.Generic;


using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Ssm2i
{
    public static class SettingKeysMarshaller
    {
        public static int SizeOf( List<string> value )
        {
            // The 4 is the Int32 count that Encode writes first.
            int size = 4;
            foreach ( string item in value )
            {
                size += StringMarshaller.SizeOf( item ); 
            }
            return size;
        }

        public static void Encode( BinaryWriter toSend, List<string> settingKeys, ConnectionHandler ch, IInterfaceBrokers brokers )
        {
            // Encoding a snapshot keeps the count and the strings that follow in agreement.
            List<string> itemList = new List<string>( settingKeys );
            int count = itemList.Count;
            toSend.Write( count );
            foreach ( string item in itemList )
            {
                StringMarshaller.Encode( toSend, item, ch);
            }
        }

        public static List<string> Decode( BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers )
        {
            int numItems = data.ReadInt32();
            List<string> settingKeys;
            settingKeys = new List<string>( InitialCapacity( data, numItems ) );

            for( int i = 0; i < numItems; i++ )
            {       
                settingKeys.Add( StringMarshaller.Decode( data, ch) );
            }

            return settingKeys;
        }

        /// <summary>
        /// Capacity is min(count, remaining bytes) on a seekable stream; for example, count 500
        /// with 12 bytes left gives 12. A negative count throws InvalidDataException, and a
        /// non-seekable stream gives 0.
        /// </summary>
        private static int InitialCapacity( BinaryReader data, int count )
        {
            if ( count < 0 )
            {
                throw new InvalidDataException( "Invalid element count: " + count );
            }
            Stream stream = data.BaseStream;
            if ( !stream.CanSeek )
            {
                return 0;
            }
            long remaining = System.Math.Max( stream.Length - stream.Position, 0 );
            return (int)System.Math.Min( count, remaining );
        }
    }
}
