/*
 * Null-or-empty checks for any sequence or string, plus a ForEach that runs an action on each item
 * in enumeration order. The null test comes first because Any throws on null.
 */
namespace Nonlinear.Atlanta.Extensions
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  public static class EnumerableExtensions
  {
    public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
    {
      return items == null || !items.Any();
    }

    public static bool IsNullOrEmpty(this string text)
    {
      return string.IsNullOrEmpty(text);
    }

    public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
    {
      foreach (var item in items)
      {
        action(item);
      }
    }
  }
}
