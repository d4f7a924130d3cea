/*
 * Serializes a PossibleValues as its sub-key list followed directly by its values list, with no
 * count or tag of its own. SizeOf, Encode and Decode must keep this same field order, because
 * Decode reads the fields by position.
 */
using System.IO;
using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Ipc2;
namespace Ixvera.IFace.Csi
{
    public static class PossibleValuesMarshaller
    {
        /// <summary>
        /// Starts at zero because the struct adds no header, so its size is just the two nested
        /// list sizes.
        /// </summary>
        public static int SizeOf(PossibleValues value)
        {
            return 0
                    + SettingKeysMarshaller.SizeOf(value.SubKeys)
                    + SettingValuesListMarshaller.SizeOf(value.Values);
        }
    
        public static void Encode(BinaryWriter toSend, PossibleValues item, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            // Both fields are required, since each nested Encode copies its list, and copying a
            // null list throws.
            Dus.Assert(item.SubKeys != null, "Marshalling error: Non-optional element 'item.SubKeys' in struct 'PossibleValues' is null!");
            SettingKeysMarshaller.Encode(toSend, item.SubKeys, ch, brokers);
    
            Dus.Assert(item.Values != null, "Marshalling error: Non-optional element 'item.Values' in struct 'PossibleValues' is null!");
            SettingValuesListMarshaller.Encode(toSend, item.Values, ch, brokers);
        }
    
        /// <summary>
        /// Initializer members run in textual order, so SubKeys is read before Values, which
        /// matches Encode.
        /// </summary>
        public static PossibleValues Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            return new PossibleValues
            {
                SubKeys = SettingKeysMarshaller.Decode(data, ch, brokers),
                Values = SettingValuesListMarshaller.Decode(data, ch, brokers),
            };
        }
    }
}
