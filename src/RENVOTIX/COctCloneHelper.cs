using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using fastoct;

namespace RENVOTIX
{
  /// <summary>
  /// Deep-copy helpers used per element; types not implementing IOctData are returned as the same
  /// reference.
  /// </summary>
  public static class COctCloneHelper
  {
    public static T CloneCommon<T>(T from)
    {
      // The reflected clone method is cached per T once the first non-null IOctData value is seen;
      // until then, values fall back to Clone and are returned unchanged.
      // A T that is not itself IOctData, such as object, cannot fill CloneOct's T, so its IOctData
      // values are cloned as IOctData each time.
      if (COctCloner<T>.CloneFunc == null)
      {
        if (from is IOctData)
        {
          if (!typeof(IOctData).IsAssignableFrom(typeof(T))) { return (T)CloneOct((IOctData)from); }
          COctCloner<T>.CloneFunc =
            typeof(COctCloneHelper).GetMethod(nameof(CloneOct)).MakeGenericMethod(typeof(T));
        }
        else
        {
          return Clone(from);
        }
      }

      // Reflection invoke boxes value types on each call, so this path costs more than calling
      // CloneOct directly.
      return (T)COctCloner<T>.CloneFunc.Invoke(null, new[] { (object)from });
    }

    public static T CloneOct<T>(T from) where T : IOctData
    {
      if (from == null) { return default(T); }

      // NewInstance supplies the target; the cast throws if it returns an object of a different
      // type.
      T to = (T)from.NewInstance();
      from.CloneTo(to);
      return to;
    }

    public static void CloneToOct<T>(T from, T to) where T : IOctData
    {
      if (from == null || to == null) { return; }

      from.CloneTo(to);
    }

    public static KeyValuePair<TKey, TValue> CloneKeyValue<TKey, TValue>(KeyValuePair<TKey, TValue> from)
    {
      TKey key = from.Key;
      TValue value = from.Value;
      return new KeyValuePair<TKey, TValue>(CloneCommon(key), CloneCommon(value));
    }

    public static ICollection<T> CloneCollection<T>(ICollection<T> from)
    {
      if (from == null) { return default(ICollection<T>); }

      var type = from.GetType();
      // Requires the runtime type to have a public parameterless constructor; otherwise
      // CreateInstance throws, or the as-cast yields null and Add throws.
      var to = Activator.CreateInstance(type) as ICollection<T>;
      foreach (var item in from)
      {
        to.Add(CloneCommon(item));
      }
      return to;
    }


    public static void CloneToCollection<T>(ICollection<T> from, ICollection<T> to)
    {
      if (from == null || to == null) { return; }

      // Target is emptied first, so its old items are dropped, not merged.
      to.Clear();
      foreach (var item in from)
      {
        to.Add(CloneCommon(item));
      }
    }

    public static COctStream CloneOctStream(COctStream from)
    {
      if (from == null) { return null; }
      return (COctStream)from.Clone();
    }

    public static void CloneToOctStream(COctStream from, COctStream to)
    {
      if (from == null || to == null) { return; }
      // Clearing first matters because CloneTo appends the source bytes at the target's write
      // position.
      to.Clear(); from.CloneTo(to);
    }

    /// <summary>
    /// Identity copy: reference types come back shared, value types as a plain copy.
    /// </summary>
    public static T Clone<T>(T from)
    {
      return from;
    }

    public static void CloneTo<T>(T from, T to)
    {

    }
  }
}
