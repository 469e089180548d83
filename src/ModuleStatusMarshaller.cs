/*
 * Writes ModuleStatus as the raw Int32 of the enum and reads it back by casting, with no check
 * that the value is defined. SizeOf reports a fixed four bytes.
 */
using System.IO;


using Ixvera.Proglibs.Ipc2;



namespace Ixvera.IFace.Ssm2i
{
    public static class ModuleStatusMarshaller
    {
        public static int SizeOf( ModuleStatus value )
        {
            return sizeof( int );
        }

        public static void Encode( BinaryWriter toSend, ModuleStatus value, ConnectionHandler ch )
        {
            toSend.Write( (int)value );
        }

        public static ModuleStatus Decode( BinaryReader data, ConnectionHandler ch )
        {
            return (ModuleStatus)( data.ReadInt32() );
        }
    }
}
