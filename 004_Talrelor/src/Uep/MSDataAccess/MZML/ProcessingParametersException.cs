using System;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    /// <summary>
    /// A processing parameters document that cannot be read into a parameter set.
    /// </summary>
    public class ProcessingParametersException : Exception
    {
        public ProcessingParametersException(string message) : base(message)
        {
        }

        public ProcessingParametersException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// An output a parameter set does not offer.
    /// </summary>
    public class UnsupportedOperationException : NotSupportedException
    {
        public UnsupportedOperationException(string message) : base(message)
        {
        }
    }
}
