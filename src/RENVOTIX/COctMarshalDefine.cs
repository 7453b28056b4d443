namespace RENVOTIX
{
  /// <summary>
  /// Field accessor for reference types; it marshals the value read through the getter.
  /// </summary>
  internal class CClassField<T_CLASS, T_TYPE> : IObjectField<T_CLASS>
  {
    readonly System.Func<T_CLASS, T_TYPE> m_cbGetter;
    readonly System.Func<T_CLASS, T_TYPE, T_CLASS> m_cbSetter;

    public CClassField(System.Reflection.FieldInfo oField)
    {
      m_cbGetter = oObject => (T_TYPE)oField.GetValue(oObject);
      // Sets the field on one boxed copy and returns it, so a struct keeps the value too.
      m_cbSetter = (oObject, xData) =>
      {
        object oBoxed = oObject;
        oField.SetValue(oBoxed, xData);
        return (T_CLASS)oBoxed;
      };
    }

    public void MarshalTo(COctStream os, T_CLASS oObject)
    {
      var oTemp = m_cbGetter(oObject);
      COct<T_TYPE>.m_oMarshal.Marshal(os, oTemp);
    }

    public void UnmarshalFrom(COctStream os, ref T_CLASS oObject)
    {
      // Starts from the current value, so an existing object or collection is refilled in place.
      T_TYPE xData = m_cbGetter(oObject);
      COct<T_TYPE>.m_oMarshal.Unmarshal(os, ref xData);
      oObject = m_cbSetter(oObject, xData);
    }
  }

  /// <summary>
  /// Field accessor for value-type fields, with a setter alongside the getter.
  /// </summary>
  internal class CStructField<T_CLASS, T_TYPE> : IObjectField<T_CLASS>
  {
    readonly System.Func<T_CLASS, T_TYPE> m_cbGetter;
    readonly System.Func<T_CLASS, T_TYPE, T_CLASS> m_cbSetter;

    public CStructField(System.Reflection.FieldInfo oField)
    {
      m_cbGetter = oObject => (T_TYPE)oField.GetValue(oObject);
      // Sets the field on one boxed copy and returns it, so a struct keeps the value too.
      m_cbSetter = (oObject, xData) =>
      {
        object oBoxed = oObject;
        oField.SetValue(oBoxed, xData);
        return (T_CLASS)oBoxed;
      };
    }

    public void MarshalTo(COctStream os, T_CLASS oObject)
    {
      var oTemp = m_cbGetter(oObject);
      COct<T_TYPE>.m_oMarshal.Marshal(os, oTemp);
    }

    public void UnmarshalFrom(COctStream os, ref T_CLASS oObject)
    {
      T_TYPE xData = default;
      COct<T_TYPE>.m_oMarshal.Unmarshal(os, ref xData);
      oObject = m_cbSetter(oObject, xData);
    }
  }
}
