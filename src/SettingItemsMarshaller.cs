/*
 * Serializes a List<SettingItem> as an Int32 count followed by each item in
 * SettingItemMarshaller's format. SizeOf returns 4 plus the item sizes, matching what Encode
 * writes. Decode reads the count, rejects a negative one, presizes the list from the bytes left
 * and decodes that many items.
 */
using System.IO;
using System.Collections.Generic;


using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Ssm2i
{
    public static class SettingItemsMarshaller
    {
        public static int SizeOf( List<SettingItem> value )
        {
            // The 4 covers the Int32 count that Encode writes first.
            int size = 4;
            foreach ( SettingItem item in value )
            {
                size += SettingItemMarshaller.SizeOf( item ); 
            }
            return size;
        }

        public static void Encode( BinaryWriter toSend, List<SettingItem> settingItems, ConnectionHandler ch, IInterfaceBrokers brokers )
        {
            // The count and the items come from one copy, so the written count matches the number
            // of items that follow it.
            List<SettingItem> itemList = new List<SettingItem>( settingItems );
            int count = itemList.Count;
            toSend.Write( count );
            foreach ( SettingItem item in itemList )
            {
                SettingItemMarshaller.Encode( toSend, item, ch, brokers );
            }
        }

        public static List<SettingItem> Decode( BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers )
        {
            int numItems = data.ReadInt32();
            List<SettingItem> settingItems;
            settingItems = new List<SettingItem>( InitialCapacity( data, numItems ) );

            for( int i = 0; i < numItems; i++ )
            {       
                settingItems.Add( SettingItemMarshaller.Decode( data, ch, brokers ) );
            }

            return settingItems;
        }

        /// <summary>
        /// For a seekable stream, capacity is the count capped by the remaining bytes, so a large
        /// count cannot allocate a huge list up front. For example, count 1,000,000 with 40 bytes
        /// left gives capacity 40. A non-seekable stream starts at 0 and the list grows.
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
