/*
 * Tests COctStream directly. Every primitive round-trips, and bytes are big-endian, with a string
 * stored as a four-byte length followed by its bytes. A pop past the data throws, and a nested
 * stream reads back byte for byte. Reserve, Resize, Swap, Clear and the copy paths give the
 * expected sizes and independent buffers.
 */
using System;
using Xunit;

namespace RENVOTIX.Tests
{
    public class COctStreamTests
    {
        /// <summary>
        /// Data can be longer than the written content, so only the first Size bytes are compared.
        /// </summary>
        private static byte[] Bytes(COctStream os)
        {
            return os.Data.AsSpan(0, os.Size).ToArray();
        }

        [Fact]
        public void PrimitivesRoundTrip()
        {
            var os = new COctStream();
            os.Push(true).Push((sbyte)-5).Push((byte)200).Push((short)-1234).Push((ushort)0xBEEF)
              .Push(-123456789).Push(0xDEADBEEFu).Push(long.MinValue).Push(ulong.MaxValue)
              .Push(1.5f).Push(-2.25).Push(double.MaxValue);
            // Pops read from PopIndex, so it is set to 0 before reading back.
            os.PopIndex = 0;

            os.Pop(out bool b).Pop(out sbyte i8).Pop(out byte u8).Pop(out short i16).Pop(out ushort u16)
              .Pop(out int i32).Pop(out uint u32).Pop(out long i64).Pop(out ulong u64)
              .Pop(out float f).Pop(out double d).Pop(out double dMax);

            Assert.True(b);
            Assert.Equal((sbyte)-5, i8);
            Assert.Equal((byte)200, u8);
            Assert.Equal((short)-1234, i16);
            Assert.Equal((ushort)0xBEEF, u16);
            Assert.Equal(-123456789, i32);
            Assert.Equal(0xDEADBEEFu, u32);
            Assert.Equal(long.MinValue, i64);
            Assert.Equal(ulong.MaxValue, u64);
            Assert.Equal(1.5f, f);
            Assert.Equal(-2.25, d);
            Assert.Equal(double.MaxValue, dMax);
        }

        [Fact]
        public void LayoutIsBigEndianAndAnyNonzeroByteIsTrue()
        {
            var os = new COctStream();
            os.Push((ushort)0x1234).Push("ab").Push((byte)7);
            // 0x1234 takes two bytes, high first; "ab" is the length 2 in four bytes followed by
            // 0x61 0x62; the byte 7 sits at offset 8.
            Assert.Equal(new byte[] { 0x12, 0x34, 0, 0, 0, 2, 0x61, 0x62, 7 }, Bytes(os));

            os.PopIndex = 8;
            // Reading the byte 7 as a bool gives true.
            os.Pop(out bool b);
            Assert.True(b);
        }

        [Fact]
        public void StringRoundTrip()
        {
            var os = new COctStream();
            os.Push("héllo").Push("");
            os.PopIndex = 0;

            os.Pop(out string s1).Pop(out string s2);

            Assert.Equal("héllo", s1);
            Assert.Equal("", s2);
        }

        [Fact]
        public void ReadingPastTheDataThrows()
        {
            var os = new COctStream();
            os.Push(100).Push((byte)1);
            os.PopIndex = 0;
            // The first four bytes give a string length of 100, but only one byte follows, so the
            // pop throws.
            Assert.Throws<IndexOutOfRangeException>(() => os.Pop(out string _));

            os.PopIndex = 3;
            // An int read from offset 3 needs bytes 3 to 6, yet Size is 5.
            Assert.Throws<IndexOutOfRangeException>(() => os.Pop(out int _));
        }

        [Fact]
        public void NestedStreamThenValueRoundTrip()
        {
            var inner = new COctStream();
            inner.Push(42).Push("in");
            var os = new COctStream();
            os.Push(inner).Push(7);
            os.PopIndex = 0;

            var read = new COctStream();
            // Popping into a stream takes exactly the nested bytes, so the next int read is 7.
            os.Pop(read).Pop(out int after);

            Assert.Equal(Bytes(inner), Bytes(read));
            Assert.Equal(7, after);
        }

        [Fact]
        public void BufferManagement()
        {
            var os = new COctStream();
            os.Reserve(1000);
            Assert.Equal(1000, os.Data.Length);
            Assert.Equal(0, os.Size);

            os.Resize(3);
            Assert.Equal(3, os.Size);

            var other = new COctStream();
            other.Push(9);
            // After the swap, os reports the other stream's four bytes and a PopIndex of 4, so it
            // is rewound before 9 can be read.
            os.Swap(other);
            Assert.Equal(4, os.Size);
            Assert.Equal(4, os.PopIndex);
            Assert.Equal(3, other.Size);
            os.PopIndex = 0;
            os.Pop(out int nine);
            Assert.Equal(9, nine);

            os.Clear();
            Assert.Equal(0, os.Size);
            Assert.Equal(0, os.PopIndex);
            // After Clear, a push writes from offset 0.
            os.Push((short)5);
            Assert.Equal(new byte[] { 0, 5 }, Bytes(os));
        }

        [Fact]
        public void CopiesAreExactAndIndependent()
        {
            var os = new COctStream();
            os.Push(1).Push("copy");

            var clone = (COctStream)os.Clone();
            var helperClone = COctCloneHelper.CloneOctStream(os);
            var target = new COctStream();
            target.Push(99L);
            // The target held the eight bytes of a long beforehand; after copying it has exactly
            // os's size and bytes.
            COctCloneHelper.CloneToOctStream(os, target);
            var direct = new COctStream();
            os.CloneTo(direct);

            foreach (var copy in new[] { clone, helperClone, target, direct })
            {
                Assert.Equal(os.Size, copy.Size);
                Assert.Equal(Bytes(os), Bytes(copy));
            }
            // The clone has its own buffer: changing its first byte leaves os.Data[0], the high
            // byte of the int 1, at 0.
            clone.Data[0] = 0xFF;
            Assert.Equal(0, os.Data[0]);
            Assert.Null(COctCloneHelper.CloneOctStream(null));
        }
    }
}
