namespace Nonlinear.Atlanta.Utilities
{
  using System.Linq;

  public static class ValidFileNameGenerator
  {
    /// <summary>
    /// Characters that Windows refuses in a file name, besides the control characters.
    /// </summary>
    private const string InvalidCharacters = "\"<>|:*?\\/";

    /// <summary>
    /// Replaces every character not allowed in a file name by an underscore, so applying it twice
    /// changes nothing. For example, "a/b:c" gives "a_b_c".
    /// </summary>
    public static string GenerateValidFileName(string name)
    {
      return new string(name.Select(c => c < ' ' || InvalidCharacters.IndexOf(c) >= 0 ? '_' : c).ToArray());
    }
  }
}
