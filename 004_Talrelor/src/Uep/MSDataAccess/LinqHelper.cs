using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Principal;
using System.Windows;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace Talrelor.Uep.MSDataAccess {
  /// <summary>
  /// Returns the receiver from every mutator so the helpers can serve as LINQ Aggregate
  /// accumulators and chain.
  /// </summary>
  internal static class LinqHelper
  {
    // Clear the given dictionary and return the reference to the dictionary
    // An empty accumulator is passed as the first parameter to this function
    public static Dictionary<TKey,TValue> ClearDictionary<TKey,TValue>(this Dictionary<TKey,TValue> d)
    {
        d.Clear();
        return d;
    }

    // Add the given key and value to the dictionary and return the reference to the dictionary
    public static Dictionary<TKey,TValue> AddToDictionary<TKey,TValue>(
        this Dictionary<TKey,TValue> d,
        TKey key,
        TValue value) {
      // First value wins: a duplicate key leaves the stored value unchanged and never throws,
      // unlike the KeyValuePair overload below.
      if (d.ContainsKey(key))
      {
        return d;
      }
      d.Add(key, value);
      return d;
    }

    // Update the given dictionary.
    public static Dictionary<TKey,TValue> UpdateDictionary<TKey,TValue>(this Dictionary<TKey,TValue> d, TKey key, TValue value)
    {
        // Only replaces an existing entry; a missing key is silently ignored rather than added.
        if (d.ContainsKey(key))
        {
            d[key] = value;
        }
        return d;
    }

    // Dictionary based implementation (throws when keys exists)
    public static Dictionary<TKey,TValue> AddToDictionary<TKey,TValue>(
        this Dictionary<TKey,TValue> d,
        KeyValuePair<TKey,TValue> kvpair) {
      d.Add(kvpair.Key, kvpair.Value);
      return d;
    }

    // Clear the given list and return the reference to the list
    // An empty accumulator is passed as the first parameter to this function
    public static List<T> ClearList<T>(this List<T> l)
    {
        l.Clear();
        return l;
    }

    // Add the given item to the list.
    public static List<T> AddToList<T>(
        this List<T> l,
        T item) {
      l.Add(item);
      return l;
    }

    /// <summary>
    /// Looks up key and converts it to T; returns defaultVal when the key is absent, the text fails
    /// to parse, or T is not double, float, int or string.
    /// </summary>
    public static T GetKeyedValue<T>(this Dictionary<string, string> keyValues, string key, T defaultVal)
    {
        string val = "";
        if (!keyValues.TryGetValue(key, out val))
        {
            return defaultVal;
        }
        if (typeof(T) == typeof(Double))
        {
            double dVal;
            // XML values use a decimal point, so they are parsed with the invariant culture.
            if (Double.TryParse(val, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dVal))
                return (T)(Object)dVal;
        }
        else if (typeof(T) == typeof(float))
        {
            float fVal;
            if (float.TryParse(val, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fVal))
                return (T)(Object)fVal;
        }
        else if (typeof(T) == typeof(int))
        {
            int iVal;
            if (int.TryParse(val, out iVal))
                return (T)(Object)iVal;
        }
        else if (typeof(T) == typeof(string))
        {
            // Strings are returned as stored, including empty values.
            return (T)(Object)val;
        }
        return defaultVal;
    }
  }
}
