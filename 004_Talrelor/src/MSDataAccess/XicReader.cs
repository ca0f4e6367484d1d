/*
 * Wraps a native Xic reader handle and returns intensity-versus-time traces for a mass window. An
 * Open overload creates the handle, from a channels file or from a work area on LOCALHOST, and has
 * to run before the other members. GetXic, Status and GetRTs each fetch the data reader held
 * inside the Xic handle and wrap it through Factory.CreateDataReader only for that call. Dispose,
 * or the finalizer, deletes the Xic handle.
 */
using System;
using System.Runtime.InteropServices;
using Talrelor.MSDataAccess;

namespace Talrelor.MSDataAccess
{
    internal class XicReader:IXicReader, IDisposable
    {
        /// <summary>
        /// Native Xic handle. Its inner data reader is fetched again on each call rather than
        /// stored.
        /// </summary>
        private IntPtr _reader;
        private bool disposed = false;

        #region IXicReader Members

        public IXicReader GetXic(double mass, double window, ref double[] times, ref double[] intensities)
        {
            IntPtr hpImp=HPXicReaderImport.GetXicHPDataReader(_reader);
            using(IMSChannelReader r=Factory.CreateDataReader(hpImp))
            {
                // One point per scan: both arrays take the inner reader's scan count as their
                // length, so times share the axis that GetRTs returns.
                int nPoints = r.GetRTs().Length;
                int status = 0;
                times = new double[nPoints];
                intensities = new double[nPoints];
                // Skipped for zero scans because taking &times[0] on an empty array throws; both
                // arrays come back empty instead.
                if (nPoints > 0)
                {
                    unsafe
                    {
                        fixed (double* pTimes = &times[0])
                        {
                            fixed (double* pIntensities = &intensities[0])
                            {
                                // The native call reads mass and window as given and writes times
                                // and intensities straight into the pinned arrays.
                                status = HPXicReaderImport.GetSingleXic(_reader, mass, window, pTimes, pIntensities, &nPoints);
                            }
                        }
                    }
                }
                // A failed extraction gives empty arrays, not zero-filled ones.
                if (status != 0)
                {
                    times = new double[0];
                    intensities = new double[0];
                }
                return this;
            }
        }

        public int Status
        {
            get 
            {
                // Reports the status of the inner data reader, not a status taken from the Xic
                // handle itself.
                using (IMSChannelReader r = Factory.CreateDataReader(HPXicReaderImport.GetXicHPDataReader(_reader)))
                {
                    return r.Status;
                }
            }
        }

        public double[] GetRTs()
        {
            IntPtr hpImp = HPXicReaderImport.GetXicHPDataReader(_reader);
            // Retention times come from the inner data reader, the same source GetXic uses to size
            // its arrays.
            using(IMSChannelReader r=Factory.CreateDataReader(hpImp))
            {
                return r.GetRTs();
            }
        }

        public IXicReader Open(string rootDir, string channelsFileName, string channelId)
        {
            int dataLocation = 3;
            // As in DataReader.OpenFileReader, the channels file name is passed in the native
            // sectionId slot with an empty itemId.
            this._reader=HPXicReaderImport.CreateFileXicReader(rootDir, string.Empty, channelsFileName, channelId,dataLocation);
            IntPtr hpImp=HPXicReaderImport.GetXicHPDataReader(_reader);
            using (IMSChannelReader r = Factory.CreateDataReader(hpImp))
            {
                
            }
            return this;
        }

        public IXicReader Open(Guid workId, Guid itemId, Guid sectionId, Guid channelId)
        {
            // Each Guid is formatted with "N" (32 hex digits, no hyphens) and upper-cased before
            // being passed as a string.
            this._reader = HPXicReaderImport.CreateWorkAreaXicReader("LOCALHOST", workId.ToString("N").ToUpper(), itemId.ToString("N").ToUpper(), sectionId.ToString("N").ToUpper(), channelId.ToString("N").ToUpper());
            HPXicReaderImport.GetXicHPDataReader(_reader);

            return this;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag keeps the Xic handle from being deleted twice when Dispose runs
            // before the finalizer.
            if (!disposed)
            {
                if (disposing)
                {
                }
                //dispose unmanaged resources
                HPXicReaderImport.DeleteXicReader(_reader);
                disposed = true;
            }
        }

        ~XicReader()
        {
            Dispose(false);
        }

        #endregion

        #region Privates
        /// <summary>
        /// Cdecl imports from the same native library as DataReader. GetXicHPDataReader returns the
        /// data reader held inside an Xic handle.
        /// </summary>
        private class HPXicReaderImport
        {
            [DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr CreateFileXicReader([MarshalAs(UnmanagedType.LPStr)] string rootDir, [MarshalAs(UnmanagedType.LPStr)] string itemId, [MarshalAs(UnmanagedType.LPStr)] string sectionId, [MarshalAs(UnmanagedType.LPStr)] string channelId, int dataLocation);

            [DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr CreateWorkAreaXicReader([MarshalAs(UnmanagedType.LPStr)] string host, [MarshalAs(UnmanagedType.LPStr)] string workId, [MarshalAs(UnmanagedType.LPStr)] string itemId, [MarshalAs(UnmanagedType.LPStr)] string sectionId, [MarshalAs(UnmanagedType.LPStr)] string channelId);

            [DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern void DeleteXicReader(IntPtr xicReader);

            [DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr GetXicHPDataReader(IntPtr xicReader);

            [DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern unsafe int GetSingleXic(IntPtr xicReader, double mass, double window, double* pTimes, double* pIntensities, int* size);
        }
        #endregion
    }
}
