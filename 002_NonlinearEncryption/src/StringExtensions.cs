namespace Nonlinear.Encryption
{
    public static class StringExtensions
    {
		/// <summary>
		/// Hashes the specified string.
		/// </summary>
		/// <returns>The hash.</returns>
		/// <param name="value">String to be hashed.</param>
        public static string ToMd5Hash(this string value)
        {
            // The text is hashed as UTF-8 and returned as 32 uppercase hex digits.
            return Md5Hasher.HexRepresentation(Md5Hasher.HashString(value));
        }
    }
}
