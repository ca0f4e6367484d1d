/*
 * Wraps a handle to a native reader in the HPReader library and exposes a channel's scans,
 * retention times and per-scan values as managed arrays. A handle comes either from one of the
 * Open methods, which create and own it, or from the IntPtr constructor, which borrows one that
 * Dispose leaves in place. Once a handle is set, its block size is read: a value above 1 sets
 * isIMS, which makes the non-drift scan calls size buffers by the maximum scan size instead of the
 * requested scan's size. Each array method sizes a managed buffer, pins it with fixed and lets a
 * native call fill it, and the scan methods check Status, the native status of the last operation.
 */
using System;
using System.Runtime.InteropServices;


namespace Talrelor.MSDataAccess
{
    /// <summary>
    /// This class encapsulates access to the contents in a ChannelData file.
    /// </summary>
    internal unsafe class DataReader:IMSChannelReader, IMSResultReader, IDisposable
    {
        /// <summary>
        /// Native reader handle passed to every call below, so an Open method or the IntPtr
        /// constructor has to set it before any other member is used.
        /// </summary>
        private IntPtr _reader;
        /// <summary>
        /// True when the native block size is above 1. The non-drift GetScanSize and GetScan then
        /// size buffers by the maximum scan size.
        /// </summary>
        private bool isIMS = false;
        /// <summary>
        /// Guards Dispose so the native reader is deleted at most once, whether Dispose or the
        /// finalizer runs first.
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// True only for a handle given to the IntPtr constructor. Dispose then skips
        /// DeleteHPReader, so whoever created the handle keeps its lifetime.
        /// </summary>
        private bool _external = false;

        #region Constructors

        /// <summary>
        /// Borrows an existing native reader. blockSize starts at 0, so if the native call leaves
        /// it unwritten the reader is not treated as isIMS. Unlike the Open methods, the mass index
        /// offset is zeroed here only in the non-isIMS case.
        /// </summary>
        public DataReader(IntPtr readerImp)
        {
            _external = true;
            this._reader = readerImp;
            int blockSize = 0;
            HPReaderImport.GetBlockSize(this._reader, &blockSize);
            if (blockSize > 1)
            {
                this.isIMS = true;
            }
            else
            {
                HPReaderImport.SetMassIndexOffsetToZero(this._reader);
            }
        }
        
        /// <summary>
        /// This constructor creates a <see cref="DataReader"/> instance.
        /// </summary>
        public DataReader()
        {
        }

        /// <summary>
        /// Loads the native library from a fixed absolute path before any member runs. The
        /// DllImport declarations name the library only by file name, and they resolve to this
        /// module once it is already loaded in the process.
        /// </summary>
        static DataReader()
        {
            HPReaderImport.LoadLibrary("C:\\Flat\\UNIFI_2.0\\tree\\Bin\\Talrelor.MSDataAccess.HPReader.dll");
        }
        
        #endregion

        #region IReader Members

        /// <summary>
        /// This method opens a reader on a channel in a channels file.
        /// </summary>
        public IMSChannelReader OpenFileReader(string rootDir, string channelsFile, string channelId)
        {
            // The channels file name goes in the native sectionId slot and an empty string in
            // itemId. Setup runs only when Status is 0. On failure the handle is still stored and
            // this is returned, so a caller sees the failure only through Status.
            bool getLockTable = false;
            this._reader = HPReaderImport.CreateFileHPReader(rootDir, string.Empty, channelsFile, channelId, getLockTable);
            if (Status == 0)
            {
                HPReaderImport.SetMassIndexOffsetToZero(this._reader);
                int blockSize = 1;
                HPReaderImport.GetBlockSize(this._reader, &blockSize);
                if (blockSize > 1)
                {
                    this.isIMS = true;
                }
            }
            return this;
        }

        /// <summary>
        /// This method opens a reader on a channel in a work area.
        /// </summary>
        public IMSChannelReader OpenWorkAreaReader(string workId, string itemId, string sectionId, string channelId)
        {
            // Same setup as OpenFileReader, with the host fixed to LOCALHOST.
            bool getLockTable = false;
            this._reader = HPReaderImport.CreateWorkAreaHPReader("LOCALHOST", workId, itemId, sectionId, channelId, getLockTable);
            if (Status == 0)
            {
                HPReaderImport.SetMassIndexOffsetToZero(this._reader);
                int blockSize = 1;
                HPReaderImport.GetBlockSize(this._reader, &blockSize);
                if (blockSize > 1)
                {
                    this.isIMS = true;
                }
            }
            return this;

        }

        /// <summary>
        /// This method opens a reader on a channel of a content item.
        /// </summary>
        public IMSChannelReader OpenContentReader(string itemId, string sectionId, string channelId)
        {
            bool getLockTable = false;
            // The new native handle is passed to Open(IntPtr), which stores it and does the setup.
            return Open(HPReaderImport.CreateContentHPReader("LOCALHOST", itemId, sectionId, channelId, getLockTable));
        }

        /// <summary>
        /// Takes ownership of a newly opened native reader and sets it up.
        /// </summary>
        protected IMSChannelReader Open(IntPtr reader)
        {
            this._reader = reader;
            if (Status == 0)
            {
                HPReaderImport.SetMassIndexOffsetToZero(this._reader);
                // blockSize starts at 1, so if the native call writes nothing the reader stays
                // non-isIMS. A block size of 4 would set isIMS, while 1 leaves it false. The
                // offset is zeroed before the block size is read.
                int blockSize = 1;
                HPReaderImport.GetBlockSize(this._reader, &blockSize);
                if (blockSize > 1)
                {
                    this.isIMS = true;
                }
            }
            return this;
        }
        /// <summary>
        /// This method returns the scan size.
        /// </summary>        
        public int GetScanSize(int whichScan, int whichDrift, bool zeroPad)
        {
            // For an isIMS reader the maximum scan size is returned whatever whichScan is.
            // Otherwise the given scan is sized with drift index 0, so whichDrift has no effect in
            // either branch.
            int size = 0;
            if (this.isIMS)
            {
                HPReaderImport.GetMaxScanSize(this._reader, &size);
            }
            else
            {
                HPReaderImport.GetScanSize(this._reader, &size, whichScan, 0, zeroPad);
            }
            return size;
        }

        /// <summary>
        /// This method returns the scan size.
        /// </summary>        
        public int GetScanSize(ref double rt, int scanOffset, int whichDrift, ref int actualScan, bool zeroPad)
        {
            // For an isIMS reader the maximum scan size is returned and rt and actualScan are left
            // unchanged.
            int size = 0;
            if (this.isIMS)
            {
                HPReaderImport.GetMaxScanSize(this._reader, &size);
            }
            else
            {
                // rt and actualScan are pinned so the native call gets stable addresses, and any
                // value it stores there reaches the caller through the ref parameters.
                fixed (double* pRt = &rt)
                {
                    fixed (int* pActualScan = &actualScan)
                    {
                        HPReaderImport.GetScanSizeAtRt(this._reader, &size, pRt, scanOffset, whichDrift, pActualScan, zeroPad);
                    }
                }
            }
            return size;
        }

        /// <summary>
        /// This method returns the retention times.
        /// </summary>        
        public double[] GetRTs()
        {
            // The array length is the scan count. The zero check is needed because &rts[0] throws
            // on an empty array, so a channel with no scans gives an empty array without a native
            // call.
            int scanCount = HPReaderImport.GetScanCount(this._reader);
            double[] rts = new double[scanCount];
            if (scanCount > 0)
            {
                unsafe
                {
                    fixed (double* pRts = &rts[0])
                    {
                        // No length is passed, so the buffer size depends on GetScanCount having
                        // been read from the same reader just before.
                        HPReaderImport.GetRTs(this._reader, pRts);
                    }
                }
            }
            return rts;
        }

        /// <summary>
        /// This method returns the set masses.
        /// </summary>        
        public double[] GetSetMasses()
        {
            // Same pattern as GetRTs: one value per scan, and an empty array when there are no
            // scans.
            int scanCount = HPReaderImport.GetScanCount(this._reader);
            double[] masses = new double[scanCount];
            if(scanCount>0)
            {
                unsafe
                {
                    fixed(double *pMasses=&masses[0])
                    {
                        HPReaderImport.GetSetMasses(this._reader, pMasses);
                    }
                }
            }
            return masses;
        }

        /// <summary>
        /// This method returns the cone voltages.
        /// </summary>        
        public double[] GetConeVoltages()
        {
            // Same one-per-scan sizing and empty-array rule as GetRTs.
            int scanCount = HPReaderImport.GetScanCount(this._reader);
            double[] voltages = new double[scanCount];
            if (scanCount > 0)
            {
                unsafe
                {
                    fixed (double* pVoltages = &voltages[0])
                    {
                        HPReaderImport.GetConeVoltage(this._reader, pVoltages);
                    }
                }
            }
            return voltages;
        }

        /// <summary>
        /// This method returns the collision energies.
        /// </summary>        
        public double[] GetCollisionEnergies()
        {
            // Same one-per-scan sizing and empty-array rule as GetRTs.
            int scanCount = HPReaderImport.GetScanCount(this._reader);
            double[] energies = new double[scanCount];
            if (scanCount > 0)
            {
                unsafe
                {
                    fixed (double* pEnergies = &energies[0])
                    {
                        HPReaderImport.GetCollisionEnergy(this._reader, pEnergies);
                    }
                }
            }
            return energies;
        }
        /// <summary>
        /// This method returns the values of a scan statistics field.
        /// </summary>        
        public double[] GetScanStatsField(string fieldName)
        {
            int scanCount = HPReaderImport.GetScanCount(this._reader);
         
            // returnCode starts at -1, so a channel with no scans also returns an empty array.
            // With 10 scans and a native return of 0, the 10 filled values are returned; any
            // nonzero code discards them and gives length 0.
            int returnCode=-1;
            double[] fieldValues = new double[scanCount];
            if (scanCount > 0)
            {
                unsafe
                {
                    fixed (double* pFieldValues = &fieldValues[0])
                    {
                        returnCode=HPReaderImport.GetScanStatsField(this._reader, fieldName,pFieldValues);
                    }
                }
              
            }
            if (returnCode==0)
            {
                return fieldValues;
            }
            else
            {
                 return new double[0];
             }
        }

        /// <summary>
        /// This method returns a scan
        /// </summary>        
        public IMSChannelReader GetScan(int whichScan, ref double[] masses, ref double[] intensities, ref byte[] flags,
                                   bool zeroPad)
        {
            // Buffer capacity is the maximum scan size for isIMS readers, otherwise this scan's
            // size with drift index 0.
            int size = 0;
            if (this.isIMS)
            {
                HPReaderImport.GetMaxScanSize(this._reader, &size);
            }
            else
            {
                HPReaderImport.GetScanSize(this._reader, &size, whichScan, 0, zeroPad);
            }
            // Status here reflects the size call just made. A failure or an empty scan returns
            // three empty arrays, which also keeps &masses[0] from being taken on an empty array.
            if (Status != 0 || size == 0)
            {
                masses = new double[0];
                intensities = new double[0];
                flags = new byte[0];
                return this;
            }

            masses = new double[size];
            intensities = new double[size];
            flags = new byte[size];

            unsafe
            {
                // length goes in as the buffer capacity, and the native call writes back the
                // number of points it filled.
                int length = size;
                fixed (double* pMasses = &masses[0])
                {
                    fixed (double* pIntensities = &intensities[0])
                    {
                        fixed (byte* pFlags = &flags[0])
                        {
                            
                            HPReaderImport.GetScanD(this._reader, whichScan, pMasses, pIntensities, pFlags, zeroPad, &length);
                        }
                    }
                }
                // The three arrays are resized together so they stay parallel. For example, a
                // 2000-point maximum buffer with 1500 points filled ends as three 1500-element
                // arrays.
                if (length != masses.Length)
                {
                    Array.Resize<double>(ref masses, length);
                    Array.Resize<double>(ref intensities, length);
                    Array.Resize<byte>(ref flags, length);
                }
            }
            // Returns this so calls can be chained.
            return this;
        }

        /// <summary>
        /// This method returns a scan
        /// </summary>        
        public IMSChannelReader GetScan(int whichScan, ref int[] masses, ref int[] intensities, ref byte[] flags,
                                   bool zeroPad)
        {
            int size = 0;
            if (this.isIMS)
            {
                HPReaderImport.GetMaxScanSize(this._reader, &size);
            }
            else
            {
                HPReaderImport.GetScanSize(this._reader, &size, whichScan, 0, zeroPad);
            }
            // As in the double overload, failure or an empty scan gives three empty arrays.
            if (Status != 0 || size == 0)
            {
                masses = new int[0];
                intensities = new int[0];
                flags = new byte[0];
                return this;
            }

            masses = new int[size];
            intensities = new int[size];
            flags = new byte[size];

            unsafe
            {
                // Same capacity-in, count-out protocol and parallel resize as the double overload;
                // only the element type of masses and intensities differs.
                int length = size;
                fixed (int* pMasses = &masses[0])
                {
                    fixed (int* pIntensities = &intensities[0])
                    {
                        fixed (byte* pFlags = &flags[0])
                        {
                            HPReaderImport.GetScanI(this._reader, whichScan, pMasses, pIntensities, pFlags, zeroPad, &length);
                        }
                    }
                }
                if (length != masses.Length)
                {
                    Array.Resize<int>(ref masses, length);
                    Array.Resize<int>(ref intensities, length);
                    Array.Resize<byte>(ref flags, length);
                }
            }
            return this;
        }

        /// <summary>
        /// This method returns a drift scan
        /// </summary>        
        public IMSChannelReader GetScan(int whichScan, int whichDrift, ref double[] masses, ref double[] intensities, ref byte[] flags,
                                   bool zeroPad)
        {
            // Drift scans are always sized for the given scan and drift, even for isIMS readers,
            // because this overload has no maximum-size branch.
            int size = 0;
            HPReaderImport.GetScanSize(this._reader, &size, whichScan, whichDrift, zeroPad);
            if (Status != 0 || size == 0)
            {
                masses = new double[0];
                intensities = new double[0];
                flags = new byte[0];
                return this;
            }

            masses = new double[size];
            intensities = new double[size];
            flags = new byte[size];

            unsafe
            {
                int length = size;
                fixed (double* pMasses = &masses[0])
                {
                    fixed (double* pIntensities = &intensities[0])
                    {
                        fixed (byte* pFlags = &flags[0])
                        {
                            HPReaderImport.GetDriftScanD(this._reader, whichScan, whichDrift, pMasses, pIntensities, pFlags, zeroPad, &length);
                        }
                    }
                }
                // Trimmed to the reported point count as in the non-drift overloads.
                if (length != masses.Length)
                {
                    Array.Resize<double>(ref masses, length);
                    Array.Resize<double>(ref intensities, length);
                    Array.Resize<byte>(ref flags, length);
                }
            }
            return this;
        }

        /// <summary>
        /// This method returns a drift scan
        /// </summary>        
        public IMSChannelReader GetScan(int whichScan, int whichDrift, ref int[] masses, ref int[] intensities, ref byte[] flags,
                                   bool zeroPad)
        {
            // Integer form of the drift-scan overload. Sizing, the empty result and the resize
            // match the double version.
            int size = 0;
            HPReaderImport.GetScanSize(this._reader, &size, whichScan, whichDrift, zeroPad);
            if (Status != 0 || size == 0)
            {
                masses = new int[0];
                intensities = new int[0];
                flags = new byte[0];
                return this;
            }

            masses = new int[size];
            intensities = new int[size];
            flags = new byte[size];

            unsafe
            {
                int length = size;
                fixed (int* pMasses = &masses[0])
                {
                    fixed (int* pIntensities = &intensities[0])
                    {
                        fixed (byte* pFlags = &flags[0])
                        {
                            HPReaderImport.GetDriftScanI(this._reader, whichScan, whichDrift, pMasses, pIntensities, pFlags, zeroPad, &length);
                        }
                    }
                }
                if (length != masses.Length)
                {
                    Array.Resize<int>(ref masses, length);
                    Array.Resize<int>(ref intensities, length);
                    Array.Resize<byte>(ref flags, length);
                }
            }
            return this;
        }

        /// <summary>
        /// This field returns the status of the last operation that was performed. 0 means success.
        /// </summary>
        public int Status
        {
            get
            {
                // Read from the native reader on each access rather than cached, so it reflects
                // whichever native call ran last on this handle.
                return HPReaderImport.Status(_reader);
            }
        }

        #endregion

        #region IMSResultReader Members

        public IMSResultReader Open(string uepFile, long offset, long size)
        {
            return this;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Deletes an owned native reader now and suppresses the finalizer, which would otherwise
        /// call Dispose(false) later.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                }
                // Owned handles are deleted on both the Dispose and finalizer paths; borrowed ones
                // are never deleted here.
                if (!_external)
                {
                    HPReaderImport.DeleteHPReader(_reader);
                }
                disposed = true;
            }
        }

        /// <summary>
        /// Runs only if Dispose was not called first.
        /// </summary>
        ~DataReader()
        {
            Dispose(false);
        }

        #endregion

        /// <summary>
        /// Exposes the raw handle. For an owned handle it stops being usable once this object is
        /// disposed or finalized, because that deletes the native reader.
        /// </summary>
        internal IntPtr GetImp
        {
            get { return _reader; }
        }

        #region Privates

        /// <summary>
        /// P/Invoke declarations. Every import except LoadLibrary uses the Cdecl convention, and
        /// string arguments marshal as LPStr, null-terminated ANSI strings. Pointer arguments
        /// receive results in caller memory, which is why callers pin managed buffers first.
        /// </summary>
        private class HPReaderImport
        {
            /// <summary>
            /// Windows API call used only by the static constructor.
            /// </summary>
            [DllImport("kernel32.dll")]
            public static extern IntPtr LoadLibrary(string dllToLoad);

            [DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr CreateFileHPReader([MarshalAs(UnmanagedType.LPStr)] string rootDir, [MarshalAs(UnmanagedType.LPStr)] string itemId, [MarshalAs(UnmanagedType.LPStr)] string sectionId,
                [MarshalAs(UnmanagedType.LPStr)] string channelId, bool getLockTable);

            [DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr CreateWorkAreaHPReader([MarshalAs(UnmanagedType.LPStr)] string host, [MarshalAs(UnmanagedType.LPStr)] string workId, [MarshalAs(UnmanagedType.LPStr)] string itemId, [MarshalAs(UnmanagedType.LPStr)] string sectionId,
                [MarshalAs(UnmanagedType.LPStr)] string channelId, bool getLockTable);

            [DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr CreateContentHPReader([MarshalAs(UnmanagedType.LPStr)] string host, [MarshalAs(UnmanagedType.LPStr)] string itemId, [MarshalAs(UnmanagedType.LPStr)] string sectionId,
                [MarshalAs(UnmanagedType.LPStr)] string channelId, bool lockTable);

            [DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern int Status(IntPtr reader);

            [DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern int GetScanCount(IntPtr reader);

            [DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern void DeleteHPReader(IntPtr reader);

            /// <summary>
            /// DataReader passes 0 as whichDrift for non-drift scans and the caller's index for
            /// drift scans.
            /// </summary>
            [DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern unsafe int GetScanSize(IntPtr reader, int* size, int whichScan, int whichDrift, bool zeroPad);

            [DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern unsafe int GetScanSizeAtRt(IntPtr reader, int* size, double* rt, int scanOffset, int whichDrift, int* actualScan, bool zeroPad);

            [DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern unsafe int GetMaxScanSize(IntPtr reader, int* size);

            [DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern unsafe int GetBlockSize(IntPtr reader, int* size);

            [DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern int SetMassIndexOffsetToZero(IntPtr reader);

            [DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern unsafe int GetRTs(IntPtr reader, double* rts);

            [DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern unsafe int GetCollisionEnergy(IntPtr reader, double* collisionEnergies);

            [DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern unsafe int GetScanStatsField(IntPtr reader, [MarshalAs(UnmanagedType.LPStr)] string fieldName, double* fieldValues);



            [DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern unsafe int GetConeVoltage(IntPtr reader, double* coneVoltages);

            [DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern unsafe int GetSetMasses(IntPtr reader, double* masses);

            /// <summary>
            /// size is both input and output here: the capacity on entry and, as GetScan reads it,
            /// the filled point count on return.
            /// </summary>
            [DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern unsafe int GetScanD(IntPtr reader, int whichScan, double* pMasses, double* pIntensities, byte* pFlags, bool zeroPad, int* size);

            [DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern unsafe int GetDriftScanD(IntPtr reader, int whichScan, int whichDrift, double* pMasses, double* pIntensities, byte* pFlags, bool zeroPad, int* size);
            
            [DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern unsafe int GetScanI(IntPtr reader, int whichScan, int* pMasses, int* pIntensities, byte* pFlags, bool zeroPad, int* size);

            [DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern unsafe int GetDriftScanI(IntPtr reader, int whichScan, int whichDrift, int* pMasses, int* pIntensities, byte* pFlags, bool zeroPad, int* size);

        }
        #endregion
    }

}
