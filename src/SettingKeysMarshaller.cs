/*
 * Serializes a list of setting key strings as an Int32 count followed by each string in
 * StringMarshaller's format, and decodes that layout back. The wire layout is identical to
 * SettingValuesMarshaller's. Its string calls pass only the connection handler, not the brokers.
 */
using System.IO;
using Ixvera.Proglibs.Ipc2;
using System.Collections.Generic;
namespace Ixvera.IFace.Csi
{
    public static class SettingKeysMarshaller
    {
        public static int SizeOf(List<string> value)
        {
            // Each string adds whatever StringMarshaller.SizeOf reports, so an empty list costs
            // just the four count bytes.
            int size = sizeof(int);
            foreach (var elementValue in value)
            {
                size += StringMarshaller.SizeOf(elementValue);
            }
            return size;
        }
    
        public static void Encode(BinaryWriter toSend, List<string> settingKeys, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            // Must create a copy to make sure the enumerable count does not change
            var enumList = new List<string>(settingKeys);
            int itmCount = enumList.Count;
            // The count is taken from the copy, so it always matches the number of strings the
            // loop writes.
            toSend.Write(itmCount);
            foreach (var itm in enumList)
            {
                StringMarshaller.Encode(toSend, itm, ch);
            }
        }
    
        public static List<string> Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            // If the stream ends before four bytes are available, ReadInt32 throws
            // EndOfStreamException.
            int itmCount = data.ReadInt32();
            if (itmCount < 0)
            {
                throw new InvalidDataException("Marshalling error: Negative element count for 'settingKeys'.");
            }
            var settingKeys = new List<string>();
            for(int i=0; i<itmCount; i++)
            {
                var itm = StringMarshaller.Decode(data, ch);
                settingKeys.Add(itm);
            }
    
            return settingKeys;
        }
    }
}
