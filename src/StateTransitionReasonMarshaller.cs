/*
 * Encodes a StateTransitionReason as its 32-bit integer value and decodes it by casting the next
 * Int32 back, so undefined numbers pass through unchanged. The size is always four bytes.
 */
using System.IO;


using Ixvera.Proglibs.Ipc2;



namespace Ixvera.IFace.Ssm2i
{
    public static class StateTransitionReasonMarshaller
    {
        public static int SizeOf( StateTransitionReason value )
        {
            return sizeof( int );
        }

        public static void Encode( BinaryWriter toSend, StateTransitionReason value, ConnectionHandler ch )
        {
            toSend.Write( (int)value );
        }

        public static StateTransitionReason Decode( BinaryReader data, ConnectionHandler ch )
        {
            return (StateTransitionReason)( data.ReadInt32() );
        }
    }
}
