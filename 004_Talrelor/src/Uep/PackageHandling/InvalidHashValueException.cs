namespace Talrelor.Uep.PackageHandling
{
    using System;

    /// <summary>
    /// An exception generated when validation of the data within 
    /// a package fails
    /// </summary>
    [Serializable]
    internal class InvalidHashValueException : Exception
    {
        /// <summary>
        /// Creates an instance of this exception
        /// </summary>
        /// <param name="message">Message representing conditions of the exception</param>
        public InvalidHashValueException(string message)
            : base(message)
        {
        }
    }
}
