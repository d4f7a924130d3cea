/*
 * Serializes a list of value lists as an Int32 outer count followed by each inner list in
 * SettingValuesMarshaller's count-plus-strings form, and decodes it the same way. Because every
 * inner list carries its own count, inner lists of different lengths round-trip.
 */
using System.IO;
using Ixvera.Proglibs.Ipc2;
using System.Collections.Generic;
namespace Ixvera.IFace.Csi
{
    public static class SettingValuesListMarshaller
    {
        public static int SizeOf(List<List<string>> value)
        {
            // Example: inner lists holding one string of s bytes and zero strings cost 4 + (4 + s)
            // + 4 = 12 + s.
            int size = sizeof(int);
            foreach (var elementValue in value)
            {
                size += SettingValuesMarshaller.SizeOf(elementValue);
            }
            return size;
        }
    
        public static void Encode(BinaryWriter toSend, List<List<string>> settingValuesList, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            // Must create a copy to make sure the enumerable count does not change
            var enumList = new List<List<string>>(settingValuesList);
            int itmCount = enumList.Count;
            toSend.Write(itmCount);
            foreach (var itm in enumList)
            {
                // The outer copy is shallow, but SettingValuesMarshaller.Encode copies each inner
                // list in turn, which fixes that list's count as well.
                SettingValuesMarshaller.Encode(toSend, itm, ch, brokers);
            }
        }
    
        public static List<List<string>> Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            int itmCount = data.ReadInt32();
            if (itmCount < 0)
            {
                throw new InvalidDataException("Marshalling error: Negative element count for 'settingValuesList'.");
            }
            var settingValuesList = new List<List<string>>();
            for(int i=0; i<itmCount; i++)
            {
                var itm = SettingValuesMarshaller.Decode(data, ch, brokers);
                settingValuesList.Add(itm);
            }
    
            return settingValuesList;
        }
    }
}
