/*
 * Holds a date and time of day as six plain int fields with no range checks, and gives them value
 * semantics. Equality, hashing and text all use the same six fields, and the copy constructor
 * makes an independent instance.
 */
using Ixvera.Proglibs.Ipc2;
using System;
using System.Text;


namespace Ixvera.IFace.Ssm2i
{
    public class DateTime
    {
        public int Day { get; set; }
        public int Month { get; set; }
        public int Year { get; set; }
        public int Hour { get; set; }
        public int Minute { get; set; }
        public int Second { get; set; }

        public DateTime() {}
        /// <summary>
        /// Copies all six fields. orig must not be null, or reading orig.Day throws
        /// NullReferenceException.
        /// </summary>
        public DateTime(DateTime orig)
        {
            Day = orig.Day;
            Month = orig.Month;
            Year = orig.Year;
            Hour = orig.Hour;
            Minute = orig.Minute;
            Second = orig.Second;
        }

        public override int GetHashCode()
        {
            // GetBytes followed by ToInt32 at offset 0 returns the same int, so the hash is just
            // the six fields XORed together. For example, Day 3 and Month 3 cancel to 0, so
            // collisions are expected, but equal objects still hash alike.
            return BitConverter.ToInt32( BitConverter.GetBytes( Day ), 0 )
                    ^ BitConverter.ToInt32( BitConverter.GetBytes( Month ), 0 )
                    ^ BitConverter.ToInt32( BitConverter.GetBytes( Year ), 0 )
                    ^ BitConverter.ToInt32( BitConverter.GetBytes( Hour ), 0 )
                    ^ BitConverter.ToInt32( BitConverter.GetBytes( Minute ), 0 )
                    ^ BitConverter.ToInt32( BitConverter.GetBytes( Second ), 0 );
        }

        public override bool Equals(object obj)
        {
            return ( obj is DateTime ) ? this == (DateTime)obj : false;
        }

        public static bool operator ==(DateTime lhs, DateTime rhs)
        {
            // The same reference, including both null, is equal, and exactly one null is unequal.
            // ReferenceEquals is used because == here would call this operator again.
            if ( ReferenceEquals(lhs,rhs) )
            {
                return true;
            }
            if ( ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null) )
            {
                return false;
            }

            return   true && 
                        ( lhs.Day == rhs.Day ) &&
                        ( lhs.Month == rhs.Month ) &&
                        ( lhs.Year == rhs.Year ) &&
                        ( lhs.Hour == rhs.Hour ) &&
                        ( lhs.Minute == rhs.Minute ) &&
                        ( lhs.Second == rhs.Second );
        }

        public static bool operator !=(DateTime lhs, DateTime rhs)
        {
            return !(lhs == rhs);
        }

        public override string ToString()
        {
            StringBuilder strBuilder = new StringBuilder();

            // Produces text of the form DateTime; day=…; month=… and so on, with no padding or
            // validation.
            strBuilder.Append( "DateTime" );
            strBuilder.Append( "; day=" );
              strBuilder.Append( Day.ToString() );
            strBuilder.Append( "; month=" );
              strBuilder.Append( Month.ToString() );
            strBuilder.Append( "; year=" );
              strBuilder.Append( Year.ToString() );
            strBuilder.Append( "; hour=" );
              strBuilder.Append( Hour.ToString() );
            strBuilder.Append( "; minute=" );
              strBuilder.Append( Minute.ToString() );
            strBuilder.Append( "; second=" );
              strBuilder.Append( Second.ToString() );

            return strBuilder.ToString();
        }
    }
}
