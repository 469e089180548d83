/*
 * Checks the interface's value types and marshallers without any connection, so it does not derive
 * from SsmTest and needs no server. For each type it checks copy constructors, equality operators,
 * hash codes and the ToString text. It pays particular attention to null lists and fields, which
 * compare, copy and print as values of their own. It also checks that the list decoders refuse a
 * negative count and that encoding refuses a PossibleValues with a null list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ixvera.IFace.Ssm2i;
using Xunit;

namespace Ixvera.IFace.Ssm2i.Tests
{
    public class ValueTypeTests
    {
        [Fact]
        public void PossibleValuesCopyIsDeepAndComparesElementByElement()
        {
            PossibleValues original = new PossibleValues
            {
                SubKeys = new List<string> { "Length" },
                Values = new List<List<string>> { new List<string> { "mm", "inch" } }
            };
            // The copy is expected to equal the original by content and give the same hash.
            PossibleValues copy = new PossibleValues(original);
            Assert.True(copy == original);
            Assert.Equal(original.GetHashCode(), copy.GetHashCode());

            // Changing an inner list of the copy leaves the original as it was, so the copy goes
            // down to the inner lists.
            copy.Values[0][1] = "yard";

            Assert.Equal("inch", original.Values[0][1]);
            Assert.True(copy != original);
            Assert.False(original.Equals(null));
        }

        [Fact]
        public void NullListsEqualOnlyNullLists()
        {
            // A null list equals only another null list, so it differs from a default
            // PossibleValues, whose lists are not null.
            PossibleValues nullKeys = new PossibleValues { SubKeys = null };

            Assert.True(nullKeys == new PossibleValues { SubKeys = null });
            Assert.True(nullKeys != new PossibleValues());
            // Inner null lists work the same way: null equals null but not an empty list.
            Assert.True(new PossibleValues { Values = new List<List<string>> { null } } == new PossibleValues { Values = new List<List<string>> { null } });
            Assert.True(new PossibleValues { Values = new List<List<string>> { null } } != new PossibleValues { Values = new List<List<string>> { new List<string>() } });
            PossibleValues nullLists = new PossibleValues { SubKeys = null, Values = new List<List<string>> { null } };
            Assert.True(new PossibleValues(nullLists) == nullLists);
            // Copying keeps a null list as null instead of making an empty one.
            Assert.Null(new PossibleValues(new PossibleValues { Values = null }).Values);
            // The operators accept null operands.
            Assert.True((SettingItem) null == null);
            Assert.True(new SettingItem() != null);
        }

        [Fact]
        public void SettingItemAndDateTimeCompareEveryField()
        {
            SettingItem item = new SettingItem { Key = "Language", Value = "de" };
            // DateTime is the interface's type with Day to Second, not System.DateTime: within
            // this namespace the enclosing namespace's type is found before the using directives.
            DateTime time = new DateTime { Day = 24, Month = 12, Year = 2026, Hour = 6, Minute = 30, Second = 15 };

            Assert.Equal(item, new SettingItem(item));
            Assert.Equal(item.GetHashCode(), new SettingItem(item).GetHashCode());
            Assert.NotEqual(item, new SettingItem { Key = "Language", Value = "en" });
            Assert.Equal(time, new DateTime(time));
            Assert.Equal(time.GetHashCode(), new DateTime(time).GetHashCode());
            Assert.NotEqual(time, new DateTime(time) { Second = 16 });
        }

        [Fact]
        public void ToStringPrintsNoneForANullField()
        {
            // A null field prints as 'none' in quotes; set strings print without quotes.
            Assert.Equal("SettingItem; key=Language; value='none'", new SettingItem { Key = "Language", Value = null }.ToString());
            Assert.Equal("PossibleValues; sub_keys='none'; values='none'", new PossibleValues { SubKeys = null, Values = null }.ToString());
            // A null inner list prints as 'none' inside the brackets.
            Assert.Equal("PossibleValues; sub_keys=[Length, Weight]; values=[[mm, inch], 'none']", new PossibleValues { SubKeys = new List<string> { "Length", "Weight" }, Values = new List<List<string>> { new List<string> { "mm", "inch" }, null } }.ToString());
            Assert.Equal("DateTime; day=24; month=12; year=2026; hour=6; minute=30; second=15", new DateTime { Day = 24, Month = 12, Year = 2026, Hour = 6, Minute = 30, Second = 15 }.ToString());
        }

        [Fact]
        public void ListMarshallersRejectANegativeCount()
        {
            // The four list decoders, each reading from a stream that holds only the four bytes of
            // the count -1.
            List<Action<BinaryReader>> decoders = new List<Action<BinaryReader>>
            {
                data => SettingKeysMarshaller.Decode(data, null, null),
                data => SettingValuesMarshaller.Decode(data, null, null),
                data => SettingValuesListMarshaller.Decode(data, null, null),
                data => SettingItemsMarshaller.Decode(data, null, null)
            };

            foreach (Action<BinaryReader> decode in decoders)
            {
                // Each decoder is expected to reject the negative count with an
                // InvalidDataException.
                Assert.Throws<InvalidDataException>(() => decode(new BinaryReader(new MemoryStream(BitConverter.GetBytes(-1)))));
            }
        }

        [Fact]
        public void PossibleValuesWithANullListCannotBeEncoded()
        {
            BinaryWriter writer = new BinaryWriter(new MemoryStream());

            // PossibleValues can hold null lists, but encoding one is expected to fail, with a
            // message naming the null field.
            Exception keys = Assert.Throws<InvalidOperationException>(() => PossibleValuesMarshaller.Encode(writer, new PossibleValues { SubKeys = null }, null, null));
            Exception values = Assert.Throws<InvalidOperationException>(() => PossibleValuesMarshaller.Encode(writer, new PossibleValues { Values = null }, null, null));

            Assert.Contains("'item.SubKeys'", keys.Message);
            Assert.Contains("'item.Values'", values.Message);
        }
    }
}
