/*
 * Marshals SystemPowerStatus as a single Int32 of the enum value. SizeOf ignores its argument and
 * returns four, and Decode casts the int it reads without range checks.
 */
using System.IO;


using Ixvera.Proglibs.Ipc2;



namespace Ixvera.IFace.Ssm2i
{
    public static class SystemPowerStatusMarshaller
    {
        public static int SizeOf( SystemPowerStatus value )
        {
            return sizeof( int );
        }

        public static void Encode( BinaryWriter toSend, SystemPowerStatus value, ConnectionHandler ch )
        {
            toSend.Write( (int)value );
        }

        public static SystemPowerStatus Decode( BinaryReader data, ConnectionHandler ch )
        {
            return (SystemPowerStatus)( data.ReadInt32() );
        }
    }
}
