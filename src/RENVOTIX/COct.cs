/*
 * Chooses, once per element type, the marshaller object that the generic stream reads and writes
 * go through. The static constructor runs the first time COct<T> is touched. It maps T to a closed
 * marshaller type through an ordered chain of checks and creates that type with its parameterless
 * constructor. The order matters: enums come before primitives, and IOctData types before pairs
 * and collections. A type that matches nothing gets the object marshaller.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace RENVOTIX
{
  /// <summary>
  /// Per-type slot holding the marshaller that the generic Push&lt;T&gt;, Pop&lt;T&gt; and field
  /// helpers dispatch through; the static constructor picks it by T, as the EOctDataType tags list
  /// them.
  /// </summary>
  internal class COct<T>
  {
    internal static IOctMarshal<T> m_oMarshal;

    static COct()
    {
      // Runs once per T. If the chosen type cannot be built or cast, the failure surfaces as a
      // TypeInitializationException on every later use of COct<T>.
      m_oMarshal = (IOctMarshal<T>)Activator.CreateInstance(MarshalType__(typeof(T)));
    }

    private static Type MarshalType__(Type oType)
    {
      // An enum reports its underlying type's code, so it is taken before the primitives.
      if (oType.IsEnum)
        return typeof(CEnumOctMarshal<,>).MakeGenericType(oType, Enum.GetUnderlyingType(oType));

      // TypeCode values that are not listed here, such as Char, Decimal or DateTime, fall through
      // to the checks below.
      switch (Type.GetTypeCode(oType))
      {
        case TypeCode.Boolean: return typeof(CBoolOctMarshal);
        case TypeCode.SByte: return typeof(CInt8OctMarshal);
        case TypeCode.Byte: return typeof(CUInt8OctMarshal);
        case TypeCode.Int16: return typeof(CInt16OctMarshal);
        case TypeCode.UInt16: return typeof(CUInt16OctMarshal);
        case TypeCode.Int32: return typeof(CInt32OctMarshal);
        case TypeCode.UInt32: return typeof(CUInt32OctMarshal);
        case TypeCode.Int64: return typeof(CInt64OctMarshal);
        case TypeCode.UInt64: return typeof(CUInt64OctMarshal);
        case TypeCode.Single: return typeof(CFloatOctMarshal);
        case TypeCode.Double: return typeof(CDoubleOctMarshal);
        case TypeCode.String: return typeof(CStringOctMarshal);
      }

      // This check comes before the pair and collection checks, so a type that implements IOctData
      // and also ICollection<T> uses its own MarshalTo/UnmarshalFrom.
      if (typeof(IOctData).IsAssignableFrom(oType))
        return typeof(CDataOctMarshal<>).MakeGenericType(oType);

      var oDefinition = oType.IsGenericType ? oType.GetGenericTypeDefinition() : null;
      if (oDefinition == typeof(KeyValuePair<,>))
        return typeof(CKeyValuePairOctMarshal<,>).MakeGenericType(oType.GetGenericArguments());
      if (oDefinition == typeof(SDoubleKeyValue<,,>))
        return typeof(CDoubleKeyValueOctMarshal<,,>).MakeGenericType(oType.GetGenericArguments());

      // The first ICollection<T> interface that GetInterfaces reports supplies the element type.
      // For example, List<int> gives CCollectionOctMarshal<List<int>, int>, and an array also
      // matches here.
      var oCollection = oType.GetInterfaces().FirstOrDefault(
        oFace => oFace.IsGenericType && oFace.GetGenericTypeDefinition() == typeof(ICollection<>));
      if (oCollection != null)
        return typeof(CCollectionOctMarshal<,>).MakeGenericType(oType, oCollection.GetGenericArguments()[0]);

      return typeof(CObjectOctMarshal<>).MakeGenericType(oType);
    }
  }
}
