/*
 * Puts a DateTime on the wire as six ints through IntMarshaller, in the order Day, Month, Year,
 * Hour, Minute, Second. SizeOf adds up their sizes so a buffer can be allocated before Encode
 * writes, and Decode reads the ints back in the same order.
 */
using Ixvera.Proglibs.Ipc2;
using System.IO;
using System;

namespace Ixvera.IFace.Ssm2i
{
    public static class DateTimeMarshaller
    {
        public static int SizeOf( DateTime value )
        {
            int size = 0;
            size += IntMarshaller.SizeOf( value.Day );
            size += IntMarshaller.SizeOf( value.Month );
            size += IntMarshaller.SizeOf( value.Year );
            size += IntMarshaller.SizeOf( value.Hour );
            size += IntMarshaller.SizeOf( value.Minute );
            size += IntMarshaller.SizeOf( value.Second );
            return size;
        }

        public static void Encode( BinaryWriter toSend, DateTime item, ConnectionHandler ch, IInterfaceBrokers brokers )
        {
            // This order is the wire layout. It must match Decode, or fields arrive swapped
            // without any error.
            IntMarshaller.Encode( toSend, item.Day, ch );
            IntMarshaller.Encode( toSend, item.Month, ch );
            IntMarshaller.Encode( toSend, item.Year, ch );
            IntMarshaller.Encode( toSend, item.Hour, ch );
            IntMarshaller.Encode( toSend, item.Minute, ch );
            IntMarshaller.Encode( toSend, item.Second, ch );
        }

        public static DateTime Decode( BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers )
        {
            // Object initializer assignments run top to bottom, so each Decode call consumes the
            // next int in wire order.
            var item = new DateTime
            {
                Day = IntMarshaller.Decode( data, ch ),
                Month = IntMarshaller.Decode( data, ch ),
                Year = IntMarshaller.Decode( data, ch ),
                Hour = IntMarshaller.Decode( data, ch ),
                Minute = IntMarshaller.Decode( data, ch ),
                Second = IntMarshaller.Decode( data, ch )
            };

            return item;
        }
    }
}
