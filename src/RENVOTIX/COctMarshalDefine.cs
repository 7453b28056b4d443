namespace RENVOTIX
{
  /// <summary>
  /// Field accessor for reference types; it marshals the value read through the getter.
  /// </summary>
  internal class CClassField<T_CLASS, T_TYPE> : IObjectField<T_CLASS>
  {
    readonly System.Func<T_CLASS, T_TYPE> m_cbGetter;

    public void MarshalTo(COctStream os, T_CLASS oObject)
    {
      var oTemp = m_cbGetter(oObject);
      COct<T_TYPE>.m_oMarshal.Marshal(os, oTemp);
    }

    public void UnmarshalFrom(COctStream os, T_CLASS oObject)
    {
      // The decoded value stays in a local and is not written back to the object.
      T_TYPE xData = default;
      COct<T_TYPE>.m_oMarshal.Unmarshal(os, ref xData);
    }
  }

  /// <summary>
  /// Field accessor for value-type fields, with a setter alongside the getter.
  /// </summary>
  internal class CStructField<T_CLASS, T_TYPE> : IObjectField<T_CLASS>
  {
    readonly System.Func<T_CLASS, T_TYPE> m_cbGetter;
    readonly System.Action<T_CLASS, T_TYPE> m_cbSetter;

    public void MarshalTo(COctStream os, T_CLASS oObject)
    {
      var oTemp = m_cbGetter(oObject);
      COct<T_TYPE>.m_oMarshal.Marshal(os, oTemp);
    }

    public void UnmarshalFrom(COctStream os, T_CLASS oObject)
    {
      // As in CClassField, the decoded value is not written back to the object.
      T_TYPE xData = default;
      COct<T_TYPE>.m_oMarshal.Unmarshal(os, ref xData);
    }
  }

  /// <summary>
  /// Bool is written as a single byte: 1 for true, 0 for false; on reading, any nonzero byte means
  /// true.
  /// </summary>
  internal class CBoolOctMarshal : IOctMarshal<bool>
  {
    public EOctDataType DataType => EOctDataType.IsBool;

    public void Marshal(COctStream os, bool data)
    {
      os.Push(data);
    }

    public void Unmarshal(COctStream os, ref bool data)
    {
      os.Pop(out data);
    }
  }

  /// <summary>
  /// Each of the following marshallers forwards to the COctStream overload for its exact C# type,
  /// so the byte layout is the stream's: one byte for 8-bit values, big-endian for 16, 32 and 64
  /// bits.
  /// </summary>
  internal class CInt8OctMarshal : IOctMarshal<sbyte>
  {
    public EOctDataType DataType => EOctDataType.IsInt8;

    public void Marshal(COctStream os, sbyte data)
    {
      os.Push(data);
    }

    public void Unmarshal(COctStream os, ref sbyte data)
    {
      os.Pop(out data);
    }
  }

  internal class CUInt8OctMarshal : IOctMarshal<byte>
  {
    public EOctDataType DataType => EOctDataType.IsUInt8;

    public void Marshal(COctStream os, byte data)
    {
      os.Push(data);
    }

    public void Unmarshal(COctStream os, ref byte data)
    {
      os.Pop(out data);
    }
  }

  internal class CInt16OctMarshal : IOctMarshal<short>
  {
    public EOctDataType DataType => EOctDataType.IsInt16;

    public void Marshal(COctStream os, short data)
    {
      os.Push(data);
    }

    public void Unmarshal(COctStream os, ref short data)
    {
      os.Pop(out data);
    }
  }

  internal class CUInt16OctMarshal : IOctMarshal<ushort>
  {
    public EOctDataType DataType => EOctDataType.IsUInt16;

    public void Marshal(COctStream os, ushort data)
    {
      os.Push(data);
    }

    public void Unmarshal(COctStream os, ref ushort data)
    {
      os.Pop(out data);
    }
  }

  internal class CInt32OctMarshal : IOctMarshal<int>
  {
    public EOctDataType DataType => EOctDataType.IsInt32;

    public void Marshal(COctStream os, int data)
    {
      os.Push(data);
    }

    public void Unmarshal(COctStream os, ref int data)
    {
      os.Pop(out data);
    }
  }

  internal class CUInt32OctMarshal : IOctMarshal<uint>
  {
    public EOctDataType DataType => EOctDataType.IsUInt32;

    public void Marshal(COctStream os, uint data)
    {
      os.Push(data);
    }

    public void Unmarshal(COctStream os, ref uint data)
    {
      os.Pop(out data);
    }
  }

  internal class CInt64OctMarshal : IOctMarshal<long>
  {
    public EOctDataType DataType => EOctDataType.IsInt64;

    public void Marshal(COctStream os, long data)
    {
      os.Push(data);
    }

    public void Unmarshal(COctStream os, ref long data)
    {
      os.Pop(out data);
    }
  }

  internal class CUInt64OctMarshal : IOctMarshal<ulong>
  {
    public EOctDataType DataType => EOctDataType.IsUInt64;

    public void Marshal(COctStream os, ulong data)
    {
      os.Push(data);
    }

    public void Unmarshal(COctStream os, ref ulong data)
    {
      os.Pop(out data);
    }
  }

  /// <summary>
  /// Floats and doubles use the stream's raw BitConverter bytes on write but a big-endian integer
  /// read, so both sides must agree on platform byte order.
  /// </summary>
  internal class CFloatOctMarshal : IOctMarshal<float>
  {
    public EOctDataType DataType => EOctDataType.IsFloat;

    public void Marshal(COctStream os, float data)
    {
      os.Push(data);
    }

    public void Unmarshal(COctStream os, ref float data)
    {
      os.Pop(out data);
    }
  }

  internal class CDoubleOctMarshal : IOctMarshal<double>
  {
    public EOctDataType DataType => EOctDataType.IsDouble;

    public void Marshal(COctStream os, double data)
    {
      os.Push(data);
    }

    public void Unmarshal(COctStream os, ref double data)
    {
      os.Pop(out data);
    }
  }
}
