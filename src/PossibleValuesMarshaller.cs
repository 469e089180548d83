/*
 * Puts PossibleValues on the wire as SubKeys, written by SettingKeysMarshaller, followed by
 * Values, written by SettingValuesListMarshaller. Decode reads them in that order, and SizeOf adds
 * the two list sizes so the buffer can be allocated before Encode runs.
 */
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;
using System.IO;
using System.Collections.Generic;

namespace Ixvera.IFace.Ssm2i
{
    public static class PossibleValuesMarshaller
    {
        public static int SizeOf( PossibleValues value )
        {
            int size = 0;
            size += SettingKeysMarshaller.SizeOf( value.SubKeys );
            size += SettingValuesListMarshaller.SizeOf( value.Values );
            return size;
        }

        public static void Encode( BinaryWriter toSend, PossibleValues item, ConnectionHandler ch, IInterfaceBrokers brokers )
        {
            List<string> subKeys = item.SubKeys;
            // The count-then-strings format of SettingKeysMarshaller has no way to express null,
            // so each list is asserted non-null before it is written.
            Dus.Assert( subKeys != null, "Marshalling error: Non-optional element 'item.SubKeys' in struct 'PossibleValues' is null!" );

            SettingKeysMarshaller.Encode( toSend, subKeys, ch, brokers );

            List<List<string>> values = item.Values;
            Dus.Assert( values != null, "Marshalling error: Non-optional element 'item.Values' in struct 'PossibleValues' is null!" );

            SettingValuesListMarshaller.Encode( toSend, values, ch, brokers );
        }

        public static PossibleValues Decode( BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers )
        {
            // Decoded SubKeys is never null, since SettingKeysMarshaller.Decode always constructs
            // a new list.
            var item = new PossibleValues
            {
                SubKeys = SettingKeysMarshaller.Decode( data, ch, brokers ),
                Values = SettingValuesListMarshaller.Decode( data, ch, brokers )
            };

            return item;
        }
    }
}
