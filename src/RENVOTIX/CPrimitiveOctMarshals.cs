/*
 * Implements IOctMarshal for primitives, strings, enums, key/value tuples, self-serialising
 * IOctData types, collections and objects made of public fields. Primitive marshals forward
 * straight to one COctStream read or write call. Composite marshals fetch the marshal for each
 * part from COct<X>.m_oMarshal, so nested types recurse through those. Every Marshal and Unmarshal
 * pair visits parts in the same order, which a round trip depends on. Unmarshal takes its target
 * by ref: a null reference-type target gets a fresh instance, while an existing one is filled in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RENVOTIX
{
    /// <summary>
    /// Each primitive marshal maps one .NET type to the matching COctStream Write/Read pair;
    /// DataType is only reported and is not written to the stream here.
    /// </summary>
    class CBoolOctMarshal : IOctMarshal<Boolean>
    {
        public EOctDataType DataType => EOctDataType.Bool;

        public void Marshal(COctStream os, Boolean data)
        {
            os.WriteBool(data);
        }

        public void Unmarshal(COctStream os, ref Boolean data)
        {
            data = os.ReadBool();
        }
    }

    class CInt8OctMarshal : IOctMarshal<SByte>
    {
        public EOctDataType DataType => EOctDataType.Int8;

        public void Marshal(COctStream os, SByte data)
        {
            os.WriteInt8(data);
        }

        public void Unmarshal(COctStream os, ref SByte data)
        {
            data = os.ReadInt8();
        }
    }

    class CUInt8OctMarshal : IOctMarshal<byte>
    {
        public EOctDataType DataType => EOctDataType.UInt8;

        public void Marshal(COctStream os, byte data)
        {
            os.WriteUInt8(data);
        }

        public void Unmarshal(COctStream os, ref byte data)
        {
            data = os.ReadUInt8();
        }
    }

    class CInt16OctMarshal : IOctMarshal<Int16>
    {
        public EOctDataType DataType => EOctDataType.Int16;

        public void Marshal(COctStream os, Int16 data)
        {
            os.WriteInt16(data);
        }

        public void Unmarshal(COctStream os, ref Int16 data)
        {
            data = os.ReadInt16();
        }
    }

    class CUInt16OctMarshal : IOctMarshal<UInt16>
    {
        public EOctDataType DataType => EOctDataType.UInt16;

        public void Marshal(COctStream os, UInt16 data)
        {
            os.WriteUInt16(data);
        }

        public void Unmarshal(COctStream os, ref UInt16 data)
        {
            data = os.ReadUInt16();
        }
    }

    class CInt32OctMarshal : IOctMarshal<Int32>
    {
        public EOctDataType DataType => EOctDataType.Int32;

        public void Marshal(COctStream os, Int32 data)
        {
            os.WriteInt32(data);
        }

        public void Unmarshal(COctStream os, ref Int32 data)
        {
            data = os.ReadInt32();
        }
    }
    class CUInt32OctMarshal : IOctMarshal<UInt32>
    {
        public EOctDataType DataType => EOctDataType.UInt32;

        public void Marshal(COctStream os, UInt32 data)
        {
            os.WriteUInt32(data);
        }

        public void Unmarshal(COctStream os, ref UInt32 data)
        {
            data = os.ReadUInt32();
        }
    }

    class CInt64OctMarshal : IOctMarshal<Int64>
    {
        public EOctDataType DataType => EOctDataType.Int64;

        public void Marshal(COctStream os, Int64 data)
        {
            os.WriteInt64(data);
        }

        public void Unmarshal(COctStream os, ref Int64 data)
        {
            data = os.ReadInt64();
        }
    }
    class CUInt64OctMarshal : IOctMarshal<UInt64>
    {
        public EOctDataType DataType => EOctDataType.UInt64;

        public void Marshal(COctStream os, UInt64 data)
        {
            os.WriteUInt64(data);
        }

        public void Unmarshal(COctStream os, ref UInt64 data)
        {
            data = os.ReadUInt64();
        }
    }

    class CFloatOctMarshal : IOctMarshal<Single>
    {
        public EOctDataType DataType => EOctDataType.Float;

        public void Marshal(COctStream os, Single data)
        {
            os.WriteFloat(data);
        }

        public void Unmarshal(COctStream os, ref Single data)
        {
            data = os.ReadFloat();
        }
    }

    class CDoubleOctMarshal : IOctMarshal<Double>
    {
        public EOctDataType DataType => EOctDataType.Double;

        public void Marshal(COctStream os, Double data)
        {
            os.WriteDouble(data);
        }

        public void Unmarshal(COctStream os, ref Double data)
        {
            data = os.ReadDouble();
        }
    }

    /// <summary>
    /// Unmarshal replaces data with the string read rather than filling an existing instance.
    /// </summary>
    class CStringOctMarshal : IOctMarshal<String>
    {
        public EOctDataType DataType => EOctDataType.String;

        public void Marshal(COctStream os, String data)
        {
            os.WriteString(data);
        }

        public void Unmarshal(COctStream os, ref String data)
        {
            data = os.ReadString();
        }
    }

    /// <summary>
    /// CDataOctMarshal drives MarshalTo and UnmarshalFrom, so an implementer controls its own byte
    /// layout and must read fields back in the order it wrote them.
    /// </summary>
    public interface IOctData : ICloneable
    {
        void MarshalTo(COctStream os);
        void UnmarshalFrom(COctStream os);
        void Clear();
        void CloneTo(IOctData oDestination);
        IOctData NewInstance();
    }

    /// <summary>
    /// TUnderlying picks the width written to the stream, and both directions switch on the same
    /// TUnderlying, so writer and reader agree on it; the struct constraints alone let a
    /// non-integral TUnderlying through, and Unmarshal then throws NotSupportedException.
    /// </summary>
    public class CEnumOctMarshal<TEnum, TUnderlying> : IOctMarshal<TEnum> where TEnum : struct where TUnderlying : struct
    {
        public EOctDataType DataType => EOctDataType.Enum;
        public void Marshal(COctStream os, TEnum data)
        {
            // ChangeType goes through the enum's IConvertible, so an enum value that does not fit
            // TUnderlying (for example -1 with TUnderlying Byte) throws OverflowException.
            var value = (TUnderlying)System.Convert.ChangeType(data, typeof(TUnderlying));
            // Generic code cannot cast TUnderlying to a concrete integer directly, so each case
            // reboxes the value as that exact type before the unboxing cast.
            switch (Type.GetTypeCode(typeof(TUnderlying)))
            {
                case TypeCode.SByte: os.WriteInt8((SByte)System.Convert.ChangeType(value, typeof(SByte))); break;
                case TypeCode.Byte: os.WriteUInt8((byte)System.Convert.ChangeType(value, typeof(byte))); break;
                case TypeCode.Int16: os.WriteInt16((Int16)System.Convert.ChangeType(value, typeof(Int16))); break;
                case TypeCode.UInt16: os.WriteUInt16((UInt16)System.Convert.ChangeType(value, typeof(UInt16))); break;
                case TypeCode.Int32: os.WriteInt32((Int32)System.Convert.ChangeType(value, typeof(Int32))); break;
                case TypeCode.UInt32: os.WriteUInt32((UInt32)System.Convert.ChangeType(value, typeof(UInt32))); break;
                case TypeCode.Int64: os.WriteInt64((Int64)System.Convert.ChangeType(value, typeof(Int64))); break;
                case TypeCode.UInt64: os.WriteUInt64((UInt64)System.Convert.ChangeType(value, typeof(UInt64))); break;
                default: throw new System.NotSupportedException();
            }
        }

        public void Unmarshal(COctStream os, ref TEnum data)
        {
            switch (Type.GetTypeCode(typeof(TUnderlying)))
            {
                // Enum.ToObject does not check names, so a number with no matching TEnum member
                // still comes back unchanged.
                case TypeCode.SByte: data = (TEnum)Enum.ToObject(typeof(TEnum), os.ReadInt8()); break;
                case TypeCode.Byte: data = (TEnum)Enum.ToObject(typeof(TEnum), os.ReadUInt8()); break;
                case TypeCode.Int16: data = (TEnum)Enum.ToObject(typeof(TEnum), os.ReadInt16()); break;
                case TypeCode.UInt16: data = (TEnum)Enum.ToObject(typeof(TEnum), os.ReadUInt16()); break;
                case TypeCode.Int32: data = (TEnum)Enum.ToObject(typeof(TEnum), os.ReadInt32()); break;
                case TypeCode.UInt32: data = (TEnum)Enum.ToObject(typeof(TEnum), os.ReadUInt32()); break;
                case TypeCode.Int64: data = (TEnum)Enum.ToObject(typeof(TEnum), os.ReadInt64()); break;
                case TypeCode.UInt64: data = (TEnum)Enum.ToObject(typeof(TEnum), os.ReadUInt64()); break;
                default: throw new System.NotSupportedException();
            }
        }
    }

    public partial class CKeyValuePairOctMarshal<TKey, TValue> : IOctMarshal<KeyValuePair<TKey, TValue>>
    {
        public EOctDataType DataType => EOctDataType.KeyValuePair;
        /// <summary>
        /// Looked up from COct on every access rather than cached in this instance.
        /// </summary>
        private IOctMarshal<TKey> s_pKeyMarshal => COct<TKey>.m_oMarshal;
        private IOctMarshal<TValue> s_pValueMarshal => COct<TValue>.m_oMarshal;

        /// <summary>
        /// Key first, then value; Unmarshal reads in the same order.
        /// </summary>
        public void Marshal(COctStream os, KeyValuePair<TKey, TValue> data)
        {
            this.s_pKeyMarshal.Marshal(os, data.Key);
            this.s_pValueMarshal.Marshal(os, data.Value);
        }

        public void Unmarshal(COctStream os, ref KeyValuePair<TKey, TValue> data)
        {
            // Locals start at default, so element marshals that allocate on null build fresh
            // objects, and the immutable pair is rebuilt from them afterwards.
            TKey key = default(TKey);
            TValue value = default(TValue);

            this.s_pKeyMarshal.Unmarshal(os, ref key);
            this.s_pValueMarshal.Unmarshal(os, ref value);

            data = new KeyValuePair<TKey, TValue>(key, value);
        }
    }

    public partial class CDoubleKeyValueOctMarshal<TKey, TSubKey, TValue> : IOctMarshal<SDoubleKeyValue<TKey, TSubKey, TValue>>
    {
        public EOctDataType DataType => EOctDataType.DoubleKeyValue;
        private IOctMarshal<TKey> s_pKeyMarshal => COct<TKey>.m_oMarshal;
        private IOctMarshal<TSubKey> s_pSubKeyMarshal => COct<TSubKey>.m_oMarshal;
        private IOctMarshal<TValue> s_pValueMarshal => COct<TValue>.m_oMarshal;

        public void Marshal(COctStream os, SDoubleKeyValue<TKey, TSubKey, TValue> data)
        {
            // Order is key, subkey, value, matching the reads in Unmarshal.
            this.s_pKeyMarshal.Marshal(os, data.Key);
            this.s_pSubKeyMarshal.Marshal(os, data.SubKey);
            this.s_pValueMarshal.Marshal(os, data.Value);
        }

        public void Unmarshal(COctStream os, ref SDoubleKeyValue<TKey, TSubKey, TValue> data)
        {
            // Defaults here play the same role as in the two-part pair: each part is read into a
            // fresh local, then a new triple is built.
            TKey key = default(TKey);
            TSubKey subKey = default(TSubKey);
            TValue value = default(TValue);

            this.s_pKeyMarshal.Unmarshal(os, ref key);
            this.s_pSubKeyMarshal.Unmarshal(os, ref subKey);
            this.s_pValueMarshal.Unmarshal(os, ref value);

            data = new SDoubleKeyValue<TKey, TSubKey, TValue>(key, subKey, value);
        }
    }

    /// <summary>
    /// Hands the whole encoding to the type's own MarshalTo and UnmarshalFrom.
    /// </summary>
    public class CDataOctMarshal<T> : IOctMarshal<T> where T : class, IOctData, new()
    {
        public EOctDataType DataType => EOctDataType.IOctData;

        public static T New()
        {
            // Uses the factory cached per T by CNewOctDataHelper instead of new T().
            return CNewOctDataHelper<T>.GetNewMethod()();
        }

        public void Marshal(COctStream os, T data)
        {
            // data must be non-null here; a null reference throws when MarshalTo is called.
            data.MarshalTo(os);
        }

        public void Unmarshal(COctStream os, ref T data)
        {
            // Only a null target is replaced; a non-null instance is reused and UnmarshalFrom
            // fills it.
            if (data == null) data = CDataOctMarshal<T>.New();

            data.UnmarshalFrom(os);
        }
    }

    /// <summary>
    /// Per-T factory built once in the static constructor and shared by every caller for that T.
    /// </summary>
    public static class CNewOctDataHelper<T>
    {
        private static Func<T> m_cbNewMethod;

        static CNewOctDataHelper()
        {
            // String has no parameterless constructor, so its factory returns default, which is
            // null.
            if (Type.GetTypeCode(typeof(T)) == TypeCode.String)
            {
                m_cbNewMethod = CNewOctDataHelper<T>._NewString;
            }
            else if (typeof(T).IsValueType)
            {
                // Value types need no constructor call; default(T) is the all-zero value.
                m_cbNewMethod = CNewOctDataHelper<T>._NewValueType;
            }
            else
            {
                // With no public parameterless constructor, oConstructor is null and Expression.New
                // throws, which fails the type initializer for this T.
                var oConstructor = typeof(T).GetConstructor(new Type[] { });
                // The compiled lambda calls the constructor directly, so later New calls skip
                // reflection.
                m_cbNewMethod = System.Linq.Expressions.Expression.Lambda<Func<T>>(
                    System.Linq.Expressions.Expression.New(oConstructor)).Compile();
            }
        }

        /// <summary>
        /// Hands out the cached delegate so callers can invoke it without going through New.
        /// </summary>
        public static Func<T> GetNewMethod()
        {
            return m_cbNewMethod;
        }

        public static T New()
        {
            return m_cbNewMethod();
        }

        private static T _NewString()
        {
            return default(T);
        }

        private static T _NewValueType()
        {
            return default(T);
        }
    }

    public partial class CCollectionOctMarshal<TCol, T> : IOctMarshal<TCol> where TCol : ICollection<T>, new()
    {
        /// <summary>
        /// Encoding is a size followed by the elements in enumeration order.
        /// </summary>
        public EOctDataType DataType => EOctDataType.Collection;
        private IOctMarshal<T> s_pDataMarshal => COct<T>.m_oMarshal;

        public static TCol New()
        {
            return new TCol();
        }

        public void Marshal(COctStream os, TCol data)
        {
            // The count comes first so Unmarshal knows how many elements to read; a list {4, 7}
            // writes size 2, then 4, then 7.
            os.WriteSize(data.Count);
            foreach (var i in data)
            {
                s_pDataMarshal.Marshal(os, i);
            }
        }

        public void Unmarshal(COctStream os, ref TCol data)
        {
            int nCount;

            // An existing collection is reused but emptied first, so earlier contents never
            // survive a read.
            if (data == null) data = New();

            data.Clear();

            // A count of 0 leaves the collection empty, and a negative count skips the loop as
            // well.
            nCount = os.ReadSize();
            for (int i = 0; i < nCount; ++i)
            {
                // Each element starts at default so the element marshal allocates a new instance
                // per item rather than sharing one.
                T oItem = default(T);

                s_pDataMarshal.Unmarshal(os, ref oItem);

                // What happens to duplicates depends on TCol's Add; a set may drop them and a
                // dictionary may throw.
                data.Add(oItem);
            }
        }
    }

    /// <summary>
    /// UnmarshalFrom takes the owner by ref so that writes to a value-type owner reach the caller's
    /// copy.
    /// </summary>
    interface IObjectField<T_CLASS>
    {
        void MarshalTo(COctStream os, T_CLASS oObject);
        void UnmarshalFrom(COctStream os, ref T_CLASS oObject);
    }
    
    class CObjectOctMarshal<T> : IOctMarshal<T> where T : new()
    {
        /// <summary>
        /// Built once in the constructor and walked in the same order by Marshal and Unmarshal.
        /// </summary>
        private readonly IObjectField<T>[] m_oFields;

        public EOctDataType DataType => EOctDataType.Object;

        /// <summary>
        /// One accessor per public instance field, in declaration order: CStructField for a value
        /// type, CClassField for a reference type.
        /// </summary>
        public CObjectOctMarshal()
        {
            // Only public instance fields take part; properties and non-public fields are neither
            // written nor read. Each accessor is constructed with its FieldInfo as the sole
            // argument.
            m_oFields = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance)
                .OrderBy(oField => oField.MetadataToken)
                .Select(oField => (IObjectField<T>)Activator.CreateInstance(
                    (oField.FieldType.IsValueType ? typeof(CStructField<,>) : typeof(CClassField<,>))
                        .MakeGenericType(typeof(T), oField.FieldType), oField))
                .ToArray();
        }

        public static T New()
        {
            return new T();
        }

        /// <summary>
        /// Fields are written one after another with no count or names, so reader and writer must
        /// see the same field list.
        /// </summary>
        public void Marshal(COctStream os, T data)
        {
            foreach (var i in this.m_oFields)
                i.MarshalTo(os, data);
        }

        public void Unmarshal(COctStream os, ref T data)
        {
            // For a value-type T, data is never null, and each field is written back into data.
            if (data == null) data = New();

            // Passing data by ref lets each field accessor update a struct target, with the result
            // carried back to the caller.
            foreach (var i in this.m_oFields)
                i.UnmarshalFrom(os, ref data);
        }
    }
}
