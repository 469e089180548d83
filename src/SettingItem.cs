/*
 * Holds one setting as a key string and a value string. Both start as empty strings but can be set
 * to null. Equality compares both strings by content with null matching only null, the hash XORs
 * the hashes of the non-null strings, and ToString prints 'none' for a null field.
 */
using Ixvera.Proglibs.Ipc2;
using System.Text;


namespace Ixvera.IFace.Ssm2i
{
    public class SettingItem
    {
        public string Key { get; set; } = "";
        public string Value { get; set; } = "";

        public SettingItem() {}
        /// <summary>
        /// Copies the string references; because strings are immutable, the copy is still
        /// independent. orig must not be null.
        /// </summary>
        public SettingItem(SettingItem orig)
        {
            Key = orig.Key;
            Value = orig.Value;
        }

        public override int GetHashCode()
        {
            int hashcode = 0;
            if ( Key != null )
            {
                // Equal items have equal strings and therefore equal hashes. An item whose key
                // equals its value XORs to 0.
                hashcode ^= Key.GetHashCode();
            }
            if ( Value != null )
            {
                hashcode ^= Value.GetHashCode();
            }
            return hashcode;
        }

        public override bool Equals(object obj)
        {
            return ( obj is SettingItem ) ? this == (SettingItem)obj : false;
        }

        public static bool operator ==(SettingItem lhs, SettingItem rhs)
        {
            bool result = true;

            if ( ReferenceEquals(lhs,rhs) )
            {
                return true;
            }
            if ( ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null) )
            {
                return false;
            }

            result &= (lhs.Key == rhs.Key);
            result &= (lhs.Value == rhs.Value);

            return result;
        }

        public static bool operator !=(SettingItem lhs, SettingItem rhs)
        {
            return !(lhs == rhs);
        }

        public override string ToString()
        {
           StringBuilder strBuilder = new StringBuilder();

            strBuilder.Append( "SettingItem" );
            if ( Key != null )
            {
                strBuilder.Append( "; key=" );
                strBuilder.Append( Key.ToString() );
            }
            else
            {
                strBuilder.Append( "; key='none'" );
            }

            if ( Value != null )
            {
                strBuilder.Append( "; value=" );
                strBuilder.Append( Value.ToString() );
            }
            else
            {
                strBuilder.Append( "; value='none'" );
            }

            return strBuilder.ToString();
        }
    }
}
