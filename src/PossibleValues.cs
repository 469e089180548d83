/*
 * Holds a list of sub-key strings and a list of string lists, with deep value semantics. The copy
 * constructor duplicates every list, equality walks both levels element by element, and ToString
 * prints the nested structure. Either outer list and each inner list may be null, and a null list
 * matches only another null list. Hashing looks only at the outer list counts, which equal objects
 * always share.
 */
using Ixvera.Proglibs.Ipc2;
using System.Text;
using System.Collections.Generic;


namespace Ixvera.IFace.Ssm2i
{
    public class PossibleValues
    {
        /// <summary>
        /// Starts empty rather than null but can be set to null. PossibleValuesMarshaller.Encode
        /// asserts that it is not null.
        /// </summary>
        public List<string> SubKeys { get; set; } = new List<string>();
        /// <summary>
        /// Inner lists may be null as well as the outer one.
        /// </summary>
        public List<List<string>> Values { get; set; } = new List<List<string>>();

        public PossibleValues() {}
        /// <summary>
        /// Deep copy: the outer and inner lists are new, so changing the copy leaves the original
        /// alone. A null list in orig stays null in the copy.
        /// </summary>
        public PossibleValues(PossibleValues orig)
        {
            // orig must not be null. String elements are shared between the copy and the original,
            // which is harmless because strings are immutable.
            if ( orig.SubKeys != null )
            {
                SubKeys = new List<string>(orig.SubKeys.Count);

                foreach(string elem in orig.SubKeys)
                {
                    SubKeys.Add(elem);
                }
            }
            else
            {
                SubKeys = null;
            }
            if ( orig.Values != null )
            {
                Values = new List<List<string>>(orig.Values.Count);

                foreach(List<string> elem in orig.Values)
                {
                    if ( elem == null )
                    {
                        Values.Add(null);
                        continue;
                    }
                    // Presized to the source count so filling it needs no regrowth.
                    List<string> tmp = new List<string>(elem.Count);
                    foreach(string elem2 in elem)
                    {
                        tmp.Add(elem2);
                    }
                    Values.Add(tmp);
                }
            }
            else
            {
                Values = null;
            }
        }

        public override int GetHashCode()
        {
            // Only counts feed the hash, so lists of equal length with different contents collide.
            // For example, SubKeys of 2 and Values of 2 give 2 XOR 2 = 0, the same as both empty.
            // This stays consistent with ==, which requires equal counts.
            int hashcode = 0;
            if ( SubKeys != null )
            {
                hashcode ^= SubKeys.Count.GetHashCode();
            }
            if ( Values != null )
            {
                hashcode ^= Values.Count.GetHashCode();
            }
            return hashcode;
        }

        public override bool Equals(object obj)
        {
            return ( obj is PossibleValues ) ? this == (PossibleValues)obj : false;
        }

        public static bool operator ==(PossibleValues lhs, PossibleValues rhs)
        {
            if ( ReferenceEquals(lhs,rhs) )
            {
                return true;
            }
            if ( ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null) )
            {
                return false;
            }

            // result only ever goes from true to false, and each loop checks it first, so
            // comparison stops at the first mismatch.
            bool result = true;

            // String lists can be null and compared
            result &= ( ( lhs.SubKeys == null && rhs.SubKeys == null ) || ( lhs.SubKeys != null && rhs.SubKeys != null ) );

            if ( result && lhs.SubKeys != null )
            {
                // Counts are compared before any indexing. If they differ, the loop below does not
                // run, so rhs is never indexed out of range.
                result &= ( lhs.SubKeys.Count == rhs.SubKeys.Count );
                int c = 0;
                while ( result && c < lhs.SubKeys.Count )
                {
                    result &= ( lhs.SubKeys[c] == rhs.SubKeys[c] );
                    c++;
                }
            }

            // String lists can be null and compared
            result &= ( ( lhs.Values == null && rhs.Values == null ) || ( lhs.Values != null && rhs.Values != null ) );

            if ( result && lhs.Values != null )
            {
                result &= ( lhs.Values.Count == rhs.Values.Count );

                int c = 0;
                while ( result && c < lhs.Values.Count )
                {
                    // String lists can be null and compared
                    result &= ( ( lhs.Values[c] == null && rhs.Values[c] == null ) || ( lhs.Values[c] != null && rhs.Values[c] != null ) );

                    if ( result && lhs.Values[c] != null )
                    {
                        // The inner count check guards the index loop the same way the outer
                        // counts do.
                        result &= ( lhs.Values[c].Count == rhs.Values[c].Count );

                        int idc = 0;
                        while ( result && idc < lhs.Values[c].Count )
                        {
                            // String == compares contents ordinally, and two null strings count as
                            // equal.
                            result &= ( lhs.Values[c][idc] == rhs.Values[c][idc] );
                            idc++;
                        }
                    }
                    c++;
                }
            }

            return result;
        }

        public static bool operator !=(PossibleValues lhs, PossibleValues rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Prints each list's elements in brackets; a null list is printed as 'none'.
        /// </summary>
        public override string ToString()
        {
            StringBuilder strBuilder = new StringBuilder();

            strBuilder.Append( "PossibleValues" );
            if ( SubKeys != null )
            {
                strBuilder.Append( "; sub_keys=" );
                // string.Join writes a null element as empty text, so a null sub-key shows as
                // nothing between commas.
                strBuilder.Append( "[" + string.Join( ", ", SubKeys ) + "]" );
            }
            else
            {
                strBuilder.Append( "; sub_keys='none'" );
            }

            if ( Values != null )
            {
                strBuilder.Append( "; values=" );
                // Example: Values holding a list of a and b followed by a null list prints
                // values=[[a, b], 'none'].
                strBuilder.Append( "[" + string.Join( ", ", Values.ConvertAll( elem => elem == null ? "'none'" : "[" + string.Join( ", ", elem ) + "]" ) ) + "]" );
            }
            else
            {
                strBuilder.Append( "; values='none'" );
            }

            return strBuilder.ToString();
        }
    }
}
