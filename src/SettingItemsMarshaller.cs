/*
 * Writes a list of SettingItem as an Int32 element count followed by each item in
 * SettingItemMarshaller's format, and reads the same layout back into a new list. SizeOf follows
 * this layout: four bytes for the count plus each item's own size.
 */
using System.IO;
using Ixvera.Proglibs.Ipc2;
using System.Collections.Generic;
namespace Ixvera.IFace.Csi
{
    public static class SettingItemsMarshaller
    {
        public static int SizeOf(List<SettingItem> value)
        {
            // For example, two items of 10 and 12 bytes give 4 + 10 + 12 = 26.
            int size = sizeof(int);
            foreach (var elementValue in value)
            {
                size += SettingItemMarshaller.SizeOf(elementValue);
            }
            return size;
        }
    
        public static void Encode(BinaryWriter toSend, List<SettingItem> settingItems, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            // Must create a copy to make sure the enumerable count does not change
            var enumList = new List<SettingItem>(settingItems);
            int itmCount = enumList.Count;
            toSend.Write(itmCount);
            foreach (var itm in enumList)
            {
                SettingItemMarshaller.Encode(toSend, itm, ch, brokers);
            }
        }
    
        public static List<SettingItem> Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            int itmCount = data.ReadInt32();
            // A negative count would otherwise skip the loop and return an empty list, hiding
            // corrupt or mismatched input, so it is rejected instead.
            if (itmCount < 0)
            {
                throw new InvalidDataException("Marshalling error: Negative element count for 'settingItems'.");
            }
            var settingItems = new List<SettingItem>();
            for(int i=0; i<itmCount; i++)
            {
                var itm = SettingItemMarshaller.Decode(data, ch, brokers);
                settingItems.Add(itm);
            }
    
            return settingItems;
        }
    }
}
