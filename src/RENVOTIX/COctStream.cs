/*
 * Keeps a growable byte buffer that values are written to in big-endian order and read back from
 * in the same order. One cursor, PopIndex, serves both directions. A write lands at PopIndex and
 * sets Size to the new end, and a read takes bytes from PopIndex but may not pass Size. After
 * writing, PopIndex must be set back, for example to 0, before the data can be read. Strings and
 * nested streams carry an Int32 length prefix, and the generic Push/Pop go through the marshaller
 * that COct<T> picks.
 */
using System;
using System.Collections.Concurrent;

namespace RENVOTIX
{
  public partial class COctStream : ICloneable
  {
    private int m_dwSize;
    private int m_dwPopIndex;
    public int Size { get { return m_dwSize; } private set { m_dwSize = value; } }
    /// <summary>
    /// This is public so a caller can rewind after writing: a stream just filled by Push has
    /// PopIndex equal to Size, so any Pop would throw.
    /// </summary>
    public int PopIndex { get { return m_dwPopIndex; } set { m_dwPopIndex = value; } }
    public byte[] Data { get; private set; }

    public COctStream()
    {
      Data = new byte[0];
    }

    /// <summary>
    /// This sets the array to exactly dwSize, so it can shrink and truncate the data. PopIndex is
    /// left alone, which is why Clear resets it separately.
    /// </summary>
    public void Resize(int dwSize)
    {
      Reserve(dwSize);
      Size = dwSize;
    }

    /// <summary>
    /// Array.Resize gives exactly dwCapacity elements, keeping the leading bytes and dropping any
    /// beyond the new length; a negative value throws.
    /// </summary>
    public void Reserve(int dwCapacity)
    {
      var xData = Data;
      Array.Resize(ref xData, dwCapacity);
      Data = xData;
    }

    public void Clear()
    {
      Resize(0);
      PopIndex = 0;
    }

    public void Swap(COctStream dst)
    {
      var iTempSize = Size;
      var iTempPopIndex = PopIndex;
      var xTempData = Data;

      Size = dst.Size;
      PopIndex = dst.PopIndex;
      Data = dst.Data;

      dst.Size = iTempSize;
      dst.PopIndex = iTempPopIndex;
      dst.Data = xTempData;
    }

    public COctStream Push(bool data)
    {
      Push((byte)(data ? 1 : 0));
      return this;
    }

    public COctStream Push(byte data)
    {
      // Capacity grows in 256-byte steps. With Size 0, for example, Reserve((0 + 1 + 255) / 256 *
      // 256) gives 256 bytes.
      if ((Data.Length - PopIndex) < 1)
        Reserve((Size + 1 + 255) / 256 * 256);

      Data[PopIndex] = data;
      PopIndex += 1;
      // Size follows the write cursor, so writing after a partial read moves the end back to the
      // write position.
      Size = PopIndex;

      return this;
    }

    public COctStream Push(byte[] data)
    {
      return Push(data, 0, data.Length);
    }

    public COctStream Push(byte[] data, int dwOffset, int dwCount)
    {
      // Rounds up to a multiple of 256 that covers the write. For example, with PopIndex 250 and
      // 10 bytes to write, (250 + 10 + 255) / 256 * 256 = 512.
      if ((Data.Length - PopIndex) < dwCount)
        Reserve((PopIndex + dwCount + 255) / 256 * 256);

      Array.Copy(data, dwOffset, Data, PopIndex, dwCount);
      PopIndex += dwCount;
      Size = PopIndex;

      return this;
    }

    public COctStream Push(sbyte data)
    {
      Push((byte)data);
      return this;
    }

    public COctStream Push(ushort data)
    {
      // High byte first: 0x1234 is written as 0x12 then 0x34. Pop(out ushort) rebuilds it in the
      // same order.
      Push((byte)((data >> 8) & 0xFF));
      Push((byte)((data >> 0) & 0xFF));
      return this;
    }

    public COctStream Push(short data)
    {
      // Signed values are written as their two's-complement bit pattern, so -1 becomes 0xFF 0xFF.
      Push((ushort)data);
      return this;
    }

    public COctStream Push(uint data)
    {
      Push((byte)((data >> 24) & 0xFF));
      Push((byte)((data >> 16) & 0xFF));
      Push((byte)((data >> 8) & 0xFF));
      Push((byte)((data >> 0) & 0xFF));
      return this;
    }

    public COctStream Push(int data)
    {
      Push((uint)data);
      return this;
    }

    public COctStream Push(ulong data)
    {
      Push((byte)(data >> 56));
      Push((byte)((data >> 48) & 0xFF));
      Push((byte)((data >> 40) & 0xFF));
      Push((byte)((data >> 32) & 0xFF));
      Push((byte)((data >> 24) & 0xFF));
      Push((byte)((data >> 16) & 0xFF));
      Push((byte)((data >> 8) & 0xFF));
      Push((byte)((data >> 0) & 0xFF));
      return this;
    }

    public COctStream Push(long data)
    {
      Push((ulong)data);
      return this;
    }

    public COctStream Push(float data)
    {
      // Negative zero compares equal to 0, so this assignment replaces it with positive zero, and
      // both zeros encode to the same bits.
      if (data == 0) data = 0;
      // Written as its bits in a big-endian integer, the order Pop reads them back in.
      Push(System.BitConverter.SingleToUInt32Bits(data));
      return this;
    }

    public COctStream Push(double data)
    {
      if (data == 0) data = 0;
      Push(System.BitConverter.DoubleToUInt64Bits(data));
      return this;
    }

    public COctStream Push(string data)
    {
      // The prefix counts UTF-8 bytes, not characters, so "é" is written as the length 2 followed
      // by two bytes.
      byte[] xBytes = System.Text.Encoding.UTF8.GetBytes(data);
      int dwCount = xBytes.Length;
      Push(dwCount);
      Push(xBytes);
      return this;
    }

    public COctStream Push(IOctData data)
    {
      data.MarshalTo(this);
      return this;
    }

    public COctStream Push(COctStream data)
    {
      // Copies only the used bytes, after the length prefix that Pop(COctStream) reads.
      Push(data.Size);
      // Data can be longer than Size because of the 256-byte rounding, so only Size bytes are
      // copied.
      Push(data.Data, 0, data.Size);
      return this;
    }

    public COctStream Push<T>(ref T data)
    {
      // The first call for a given T runs COct<T>'s static constructor, which picks the
      // marshaller.
      COct<T>.m_oMarshal.Marshal(this, data);
      return this;
    }

    public COctStream Pop(out bool data)
    {
      // Any nonzero byte reads as true, although Push(bool) only ever writes 0 or 1.
      data = PopByte__() != 0;
      return this;
    }

    public COctStream Pop(out byte data)
    {
      data = PopByte__();
      return this;
    }

    public COctStream Pop(out sbyte data)
    {
      data = (sbyte)PopByte__();
      return this;
    }

    public COctStream Pop(out ushort data)
    {
      var data1 = PopByte__();
      var data2 = PopByte__();
      // Each byte is widened to int before the shift, so data1 << 8 keeps the high byte.
      data = (ushort)((data1 << 8) | (data2));
      return this;
    }

    public COctStream Pop(out short data)
    {
      ushort temp;
      Pop(out temp);
      data = (short)temp;
      return this;
    }

    public COctStream Pop(out uint data)
    {
      var data1 = PopByte__();
      var data2 = PopByte__();
      var data3 = PopByte__();
      var data4 = PopByte__();
      data = (((uint)data1) << 24) | (((uint)data2) << 16) | (((uint)data3) << 8) | (((uint)data4) << 0);
      return this;
    }

    public COctStream Pop(out int data)
    {
      uint temp;
      Pop(out temp);
      data = (int)temp;
      return this;
    }

    public COctStream Pop(out ulong data)
    {
      var data1 = PopByte__();
      var data2 = PopByte__();
      var data3 = PopByte__();
      var data4 = PopByte__();
      var data5 = PopByte__();
      var data6 = PopByte__();
      var data7 = PopByte__();
      var data8 = PopByte__();
      data = (((ulong)data1) << 56) | (((ulong)data2) << 48) | (((ulong)data3) << 40) | (((ulong)data4) << 32) |
            (((ulong)data5) << 24) | (((ulong)data6) << 16) | (((ulong)data7) << 8) | (((ulong)data8) << 0);
      return this;
    }

    public COctStream Pop(out long data)
    {
      ulong temp;
      Pop(out temp);
      data = (long)temp;
      return this;
    }

    public COctStream Pop(out float data)
    {
      Pop(out uint dwBits);
      // GetBytes and ToSingle both use machine order, so the bits pass through unchanged.
      var xTemp = System.BitConverter.GetBytes(dwBits);
      data = System.BitConverter.ToSingle(xTemp, 0);
      return this;
    }

    /// <summary>
    /// This decodes the same way as float: the 64 bits written by Push(double) are reinterpreted
    /// through a byte array in machine order.
    /// </summary>
    public COctStream Pop(out double data)
    {
      Pop(out ulong qwBits);
      var xTemp = System.BitConverter.GetBytes(qwBits);
      data = System.BitConverter.ToDouble(xTemp, 0);
      return this;
    }

    public COctStream Pop(out string data)
    {
      int length;
      Pop(out length);
      // The prefix is checked against the remaining bytes before anything is allocated, so a
      // negative or oversized length throws instead of reading past Size.
      CheckPopLength__(length);
      var t = Read(length);
      data = System.Text.Encoding.UTF8.GetString(t, 0, length);
      return this;
    }

    public COctStream Pop(IOctData data)
    {
      data.UnmarshalFrom(this);
      return this;
    }

    public COctStream Pop(COctStream data)
    {
      int length;
      Pop(out length);
      CheckPopLength__(length);
      var t = Read(length);
      // The popped bytes are appended at the target's PopIndex without clearing it first, and the
      // target's cursor ends just after them.
      data.Push(t);
      return this;
    }

    private void CheckPopLength__(int length)
    {
      // The bound is Size minus PopIndex, not the array length, so spare capacity past Size is
      // never read. For example, with Size 10 and PopIndex 8, a length of 3 throws.
      if (length < 0 || length > m_dwSize - m_dwPopIndex)
        throw new IndexOutOfRangeException("length prefix exceeds remaining data");
    }

    /// <summary>
    /// Returns the next dwCount bytes and moves PopIndex past them; callers check the count first.
    /// </summary>
    public byte[] Read(int dwCount)
    {
      var xBytes = new byte[dwCount];
      Array.Copy(Data, PopIndex, xBytes, 0, dwCount);
      PopIndex += dwCount;
      return xBytes;
    }

    private byte PopByte__()
    {
      // Every single-byte read goes through this check, so a multi-byte Pop that runs out of data
      // throws partway through and leaves PopIndex advanced.
      CheckPopLength__(1);
      return Data[PopIndex++];
    }

    public COctStream Pop<T>(ref T data)
    {
      COct<T>.m_oMarshal.Unmarshal(this, ref data);
      return this;
    }

    public T PopNew<T>()
    {
      // This starts from default, so the marshaller gets no existing instance to refill, unlike
      // Pop<T>(ref) called with a live value.
      T data = default(T);
      Pop(ref data);
      return data;
    }

    public object Clone()
    {
      // The copy's PopIndex ends at Size because Push advances it, so the clone must be rewound
      // before it is read.
      COctStream stream = new COctStream();
      CloneTo(stream);
      return stream;
    }

    public void CloneTo(COctStream oDestination)
    {
      // This appends at the destination's PopIndex rather than replacing its contents;
      // CloneToOctStream calls Clear first to get a plain copy.
      oDestination.Push(Data, 0, Size);
    }

    /// <summary>
    /// The face the primitive marshallers call: each has the layout of the matching Push/Pop, and a
    /// size is an Int32.
    /// </summary>
    public COctStream WriteBool(bool data) { return Push(data); }
    public COctStream WriteInt8(sbyte data) { return Push(data); }
    public COctStream WriteUInt8(byte data) { return Push(data); }
    public COctStream WriteInt16(short data) { return Push(data); }
    public COctStream WriteUInt16(ushort data) { return Push(data); }
    public COctStream WriteInt32(int data) { return Push(data); }
    public COctStream WriteUInt32(uint data) { return Push(data); }
    public COctStream WriteInt64(long data) { return Push(data); }
    public COctStream WriteUInt64(ulong data) { return Push(data); }
    public COctStream WriteFloat(float data) { return Push(data); }
    public COctStream WriteDouble(double data) { return Push(data); }
    public COctStream WriteString(string data) { return Push(data); }
    /// <summary>
    /// A size uses the same 4-byte big-endian layout as WriteInt32, so ReadSize and ReadInt32 read
    /// it the same way.
    /// </summary>
    public COctStream WriteSize(int data) { return Push(data); }

    public bool ReadBool() { Pop(out bool data); return data; }
    public sbyte ReadInt8() { Pop(out sbyte data); return data; }
    public byte ReadUInt8() { Pop(out byte data); return data; }
    public short ReadInt16() { Pop(out short data); return data; }
    public ushort ReadUInt16() { Pop(out ushort data); return data; }
    public int ReadInt32() { Pop(out int data); return data; }
    public uint ReadUInt32() { Pop(out uint data); return data; }
    public long ReadInt64() { Pop(out long data); return data; }
    public ulong ReadUInt64() { Pop(out ulong data); return data; }
    public float ReadFloat() { Pop(out float data); return data; }
    public double ReadDouble() { Pop(out double data); return data; }
    public string ReadString() { Pop(out string data); return data; }
    /// <summary>
    /// Negative values are returned as is; only the string and stream Pops check a length prefix
    /// against the remaining data.
    /// </summary>
    public int ReadSize() { Pop(out int data); return data; }
  }
}
