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
}
