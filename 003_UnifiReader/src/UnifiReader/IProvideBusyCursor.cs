using System;

namespace UnifiReader
{
    public interface IProvideBusyCursor
    {
        /// <summary>
        /// Shows the busy cursor until the returned object is disposed.
        /// </summary>
        IDisposable GetBusy();
    }
}
