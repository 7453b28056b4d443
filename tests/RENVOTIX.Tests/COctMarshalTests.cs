/*
 * Round-trips values of many shapes through COctStream: the caller's IOctData class, an enum,
 * lists, dictionaries, key-value pairs, SDoubleKeyValue, and a plain class and struct that
 * implement no interface. The tests check that an existing target is refilled in place and that a
 * null reference gets a new instance. They also check that an enum is written at its underlying
 * width and that a collection inside an existing object is cleared before it is refilled.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace RENVOTIX.Tests
{
    /// <summary>
    /// The short base type puts each value in two bytes; Blue, at 300, would not fit in one.
    /// </summary>
    public enum EColor : short { Red = 1, Blue = 300 }

    /// <summary>
    /// The caller's own IOctData class: an id and a name.
    /// </summary>
    public class CItem : IOctData
    {
        public int Id;
        public string Name;

        public CItem() { }
        public CItem(int id, string name) { Id = id; Name = name; }

        public void MarshalTo(COctStream os) { os.Push(Id).Push(Name); }
        public void UnmarshalFrom(COctStream os) { os.Pop(out Id).Pop(out Name); }
        public void Clear() { Id = 0; Name = null; }
        /// <summary>
        /// The destination must be a CItem; any other IOctData makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public void CloneTo(IOctData oDestination) { var o = (CItem)oDestination; o.Id = Id; o.Name = Name; }
        public IOctData NewInstance() { return new CItem(); }
        public object Clone() { return new CItem(Id, Name); }
    }

    public class CPlain
    {
        public int Number;
        public string Text;
        public List<int> Values;
        public EColor Color;
    }

    public struct SPoint
    {
        public int X;
        public string Label;
    }

    public class COctMarshalTests
    {
        [Fact]
        public void OctDataRoundTripRefillsOrCreates()
        {
            var item = new CItem(7, "seven");
            var os = new COctStream();
            // Both calls write the same item, so the stream holds two identical copies, and the
            // pop after rewinding to 0 reads the first one again.
            os.Push(item).Push(ref item);
            os.PopIndex = 0;

            var direct = new CItem();
            os.Pop(direct);
            var existing = new CItem(1, "old");
            var same = existing;
            // A non-null ref target is refilled rather than replaced, so the same object is still
            // referenced afterwards; a null one, below, gets a new instance.
            os.Pop(ref existing);
            os.PopIndex = 0;
            CItem created = null;
            os.Pop(ref created);

            Assert.Equal((7, "seven"), (direct.Id, direct.Name));
            Assert.Same(same, existing);
            Assert.Equal((7, "seven"), (existing.Id, existing.Name));
            Assert.Equal((7, "seven"), (created.Id, created.Name));
        }

        [Fact]
        public void TypedValuesRoundTrip()
        {
            var color = EColor.Blue;
            var items = new List<CItem> { new CItem(1, "a"), new CItem(2, "b") };
            var map = new Dictionary<string, int> { ["x"] = 1, ["y"] = 2 };
            var pair = new KeyValuePair<int, string>(3, "three");
            var triple = new SDoubleKeyValue<int, string, double>(4, "sub", 0.5);
            var plain = new CPlain { Number = -9, Text = "plain", Values = new List<int> { 5, 6 }, Color = EColor.Red };
            var point = new SPoint { X = 3, Label = "p" };
            var text = "text";
            var number = 12L;

            var os = new COctStream();
            // The reads below follow this push order exactly, type for type.
            os.Push(ref color).Push(ref items).Push(ref map).Push(ref pair).Push(ref triple).Push(ref plain)
              .Push(ref point).Push(ref text).Push(ref number);
            os.PopIndex = 0;

            Assert.Equal(EColor.Blue, os.PopNew<EColor>());
            var readItems = os.PopNew<List<CItem>>();
            Assert.Equal(new[] { (1, "a"), (2, "b") }, readItems.ConvertAll(i => (i.Id, i.Name)));
            Assert.Equal(map, os.PopNew<Dictionary<string, int>>());
            Assert.Equal(pair, os.PopNew<KeyValuePair<int, string>>());
            Assert.Equal(triple, os.PopNew<SDoubleKeyValue<int, string, double>>());
            var readPlain = os.PopNew<CPlain>();
            Assert.Equal((-9, "plain", EColor.Red), (readPlain.Number, readPlain.Text, readPlain.Color));
            Assert.Equal(new[] { 5, 6 }, readPlain.Values);
            Assert.Equal(point, os.PopNew<SPoint>());
            Assert.Equal("text", os.PopNew<string>());
            Assert.Equal(12L, os.PopNew<long>());
            // PopIndex equal to Size shows that the reads consumed every byte written, with none
            // left over.
            Assert.Equal(os.Size, os.PopIndex);
        }

        [Fact]
        public void EnumTakesItsUnderlyingWidth()
        {
            var color = EColor.Blue;
            var os = new COctStream();
            os.Push(ref color);

            Assert.Equal(2, os.Size);
            // 300 is 0x012C, so the high byte 0x01 comes first, then 0x2C, which is 44: 256 + 44 =
            // 300.
            Assert.Equal(new byte[] { 0x01, 0x2C }, os.Data.AsSpan(0, 2).ToArray());
        }

        [Fact]
        public void PopIntoExistingClassRefillsItsCollectionAfterClearingIt()
        {
            var plain = new CPlain { Number = 1, Text = "t", Values = new List<int> { 3 } };
            var os = new COctStream();
            os.Push(ref plain);
            os.PopIndex = 0;

            var values = new List<int> { 8, 8 };
            var target = new CPlain { Values = values };
            // The target's list already holds 8, 8; after the pop the same list holds only 3, so
            // it was cleared before the read items were added.
            os.Pop(ref target);

            Assert.Same(values, target.Values);
            Assert.Equal(new[] { 3 }, values);
            Assert.Equal((1, "t"), (target.Number, target.Text));
        }
    }
}
