using System.Collections.Concurrent;

namespace RENVOTIX
{
  /// <summary>
  /// Per-type slot holding the marshaller that the generic Push&lt;T&gt;, Pop&lt;T&gt; and field
  /// helpers dispatch through; it is never assigned here, so those calls need it set first.
  /// </summary>
  internal class COct<T>
  {
    internal static IOctMarshal<T> m_oMarshal;

    static COct()
    {
    }
  }
}
