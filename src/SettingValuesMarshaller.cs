/*
 * Marshals a list of setting values in exactly the same layout as SettingKeysMarshaller: an Int32
 * count, then each string from StringMarshaller. Decode checks the count and presizes the list
 * from the unread bytes before reading that many strings.
 */
using System.IO;
using System.Collections.Generic;


using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Ssm2i
{
    public static class SettingValuesMarshaller
    {
        public static int SizeOf( List<string> value )
        {
            // The leading 4 is the count field.
            int size = 4;
            foreach ( string item in value )
            {
                size += StringMarshaller.SizeOf( item ); 
            }
            return size;
        }

        public static void Encode( BinaryWriter toSend, List<string> settingValues, ConnectionHandler ch, IInterfaceBrokers brokers )
        {
            List<string> itemList = new List<string>( settingValues );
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
            List<string> settingValues;
            // A negative count throws in InitialCapacity instead of quietly running the loop zero
            // times and returning an empty list.
            settingValues = new List<string>( InitialCapacity( data, numItems ) );

            for( int i = 0; i < numItems; i++ )
            {       
                settingValues.Add( StringMarshaller.Decode( data, ch) );
            }

            return settingValues;
        }

        /// <summary>
        /// On a seekable stream, count 8 with 100 bytes left stays 8, while count 300 with 100 left
        /// is capped to 100. Without seeking, the list starts at capacity 0.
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
