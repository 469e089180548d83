/*
 * SystemMode is written as a four-byte int and read back by a plain cast, which accepts values
 * outside the declared members. SizeOf is constant.
 */
using System.IO;


using Ixvera.Proglibs.Ipc2;



namespace Ixvera.IFace.Ssm2i
{
    public static class SystemModeMarshaller
    {
        public static int SizeOf( SystemMode value )
        {
            return sizeof( int );
        }

        public static void Encode( BinaryWriter toSend, SystemMode value, ConnectionHandler ch )
        {
            toSend.Write( (int)value );
        }

        public static SystemMode Decode( BinaryReader data, ConnectionHandler ch )
        {
            return (SystemMode)( data.ReadInt32() );
        }
    }
}
