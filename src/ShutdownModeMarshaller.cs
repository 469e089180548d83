/*
 * ShutdownMode travels as one Int32 holding the enum's numeric value. SizeOf is fixed at four
 * bytes, and Decode casts whatever int it reads without validation.
 */
using System.IO;


using Ixvera.Proglibs.Ipc2;



namespace Ixvera.IFace.Ssm2i
{
    public static class ShutdownModeMarshaller
    {
        public static int SizeOf( ShutdownMode value )
        {
            return sizeof( int );
        }

        public static void Encode( BinaryWriter toSend, ShutdownMode value, ConnectionHandler ch )
        {
            toSend.Write( (int)value );
        }

        public static ShutdownMode Decode( BinaryReader data, ConnectionHandler ch )
        {
            return (ShutdownMode)( data.ReadInt32() );
        }
    }
}
