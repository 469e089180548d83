/*
 * Sends a HoGoStatus as its underlying 4-byte int. Decode casts any int it reads back to the enum,
 * even one no member names, and SizeOf is always four.
 */
using System.IO;


using Ixvera.Proglibs.Ipc2;



namespace Ixvera.IFace.Ssm2i
{
    public static class HoGoStatusMarshaller
    {
        public static int SizeOf( HoGoStatus value )
        {
            return sizeof( int );
        }

        public static void Encode( BinaryWriter toSend, HoGoStatus value, ConnectionHandler ch )
        {
            toSend.Write( (int)value );
        }

        public static HoGoStatus Decode( BinaryReader data, ConnectionHandler ch )
        {
            return (HoGoStatus)( data.ReadInt32() );
        }
    }
}
