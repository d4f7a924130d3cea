/*
 * Checks the marshallers' guards on decoding and encoding, and the value equality of SettingItem
 * and PossibleValues.
 */
namespace Ixvera.IFace.Csi.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Xunit;

    public class MarshallerTests
    {
        /// <summary>
        /// Writes the count -1 and rewinds to position 0, so Decode reads it as the first element
        /// count.
        /// </summary>
        private static BinaryReader NegativeCount()
        {
            var stream = new MemoryStream();
            new BinaryWriter(stream).Write(-1);
            stream.Position = 0;
            return new BinaryReader(stream);
        }

        [Fact]
        public void NegativeElementCountIsRefused()
        {
            var brokers = new InterfaceBrokers();
            // Each list decoder must refuse a negative count with InvalidDataException rather than
            // try to read -1 elements.
            Assert.Throws<InvalidDataException>(() => SettingKeysMarshaller.Decode(NegativeCount(), null, brokers));
            Assert.Throws<InvalidDataException>(() => SettingItemsMarshaller.Decode(NegativeCount(), null, brokers));
            Assert.Throws<InvalidDataException>(() => SettingValuesMarshaller.Decode(NegativeCount(), null, brokers));
            Assert.Throws<InvalidDataException>(() => SettingValuesListMarshaller.Decode(NegativeCount(), null, brokers));
        }

        [Fact]
        public void NullSubKeysAreRefused()
        {
            var e = Assert.Throws<InvalidOperationException>(() => PossibleValuesMarshaller.Encode(
                new BinaryWriter(new MemoryStream()), new PossibleValues { SubKeys = null }, null, new InterfaceBrokers()));
            // The message must name the field that was null.
            Assert.Contains("item.SubKeys", e.Message);
        }

        [Fact]
        public void ValuesCompareByValue()
        {
            Assert.True(new SettingItem { Key = "k", Value = "v" } == new SettingItem { Key = "k", Value = "v" });
            Assert.False(new SettingItem { Key = "k", Value = "v" } == new SettingItem { Key = "k", Value = null });
            var values = new PossibleValues { SubKeys = { "k" }, Values = { new List<string> { "a", "b" }, new List<string>() } };
            // A copy made by the constructor must equal the original and hash like it, which the
            // HashSet lookup needs.
            Assert.True(values == new PossibleValues(values));
            Assert.Contains(new PossibleValues(values), new HashSet<PossibleValues> { values });
            var other = new PossibleValues(values);
            // Changing an element of an inner list in the copy leaves the original unequal, so the
            // copy does not share the inner lists.
            other.Values[0][1] = "c";
            Assert.False(values == other);
            Assert.False(values == new PossibleValues { SubKeys = null, Values = values.Values });
        }
    }
}
