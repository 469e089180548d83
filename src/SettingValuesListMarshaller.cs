/*
 * Writes a list of string lists as an Int32 count followed by each inner list in order via
 * SettingValuesMarshaller, reads that layout back, and computes its encoded byte size. Decode must
 * read exactly what Encode wrote, so both keep the same count-then-items order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Ipc2.Serialization;

namespace Ixvera.IFace.Ssm2i
{
    public static class SettingValuesListMarshaller
    {
        public static int SizeOf(List<List<String>> value)
        {
            // Four bytes for the count prefix; inner lists sized 10 and 6 give a total of 20.
            int sizeofError = 4;
            foreach(var item in value)
            {
                sizeofError += SettingValuesMarshaller.SizeOf(item);
            }
            return(sizeofError);
        }

        public static void Encode(System.IO.BinaryWriter toSend, List<List<String>> settingValuesList, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            // The count and the items come from one copy, so they match.
            var values = new List<List<String>>(settingValuesList);
            int count = values.Count;
            toSend.Write(count);
            foreach(var value in values)
            {
                SettingValuesMarshaller.Encode(toSend, value, ch, brokers);
            }
        }

        public static List<List<String>> Decode(System.IO.BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            int count = data.ReadInt32();
            // A zero count returns an empty list, while a negative count throws.
            if(count < 0)
            {
                throw new InvalidDataException("Negative setting values list count: " + count);
            }
            List<List<String>> resultError = new List<List<String>>();
            for(int i = 0; i < count; i++)
            {
                resultError.Add(SettingValuesMarshaller.Decode(data, ch, brokers));
            }
            return(resultError);
        }

    }
}
