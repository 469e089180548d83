/*
 * Carries a WakeupReason as the raw 4-byte int behind the enum. Decode turns any int it reads into
 * the enum by cast, and SizeOf is four regardless of value.
 */
using System.IO;


using Ixvera.Proglibs.Ipc2;



namespace Ixvera.IFace.Ssm2i
{
    public static class WakeupReasonMarshaller
    {
        public static int SizeOf( WakeupReason value )
        {
            return sizeof( int );
        }

        public static void Encode( BinaryWriter toSend, WakeupReason value, ConnectionHandler ch )
        {
            toSend.Write( (int)value );
        }

        public static WakeupReason Decode( BinaryReader data, ConnectionHandler ch )
        {
            return (WakeupReason)( data.ReadInt32() );
        }
    }
}
