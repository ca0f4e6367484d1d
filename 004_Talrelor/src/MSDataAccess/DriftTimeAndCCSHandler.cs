/*
 * Wraps a native drift-time and CCS calibrator, created either from an open reader or from a
 * settings string, and converts arrays between raw drift bins, raw drift times, aligned drift
 * times, reduced CCS and CCS. It does this by pinning managed arrays and passing them to functions
 * exported from the HPReader library. One of the Open overloads must run first, because every
 * conversion and the settings read pass the handle stored in _calibrator. Each conversion
 * allocates its result with the length of its first input array and lets the native code fill it
 * in place. Dispose, or the finalizer if Dispose is never called, deletes the native calibrator
 * once.
 */
using System;
using System.Text;

namespace Talrelor.MSDataAccess
{
    /// <summary>
    /// The class implements IDisposable because the calibrator lives in native memory that the
    /// garbage collector never frees; this object owns that handle from Open until Dispose or
    /// finalization.
    /// </summary>
    internal class DriftTimeAndCCSHandler : IDriftTimeAndCCSHandler, IDisposable
    {
        /// <summary>
        /// Holds the native calibrator handle, which stays zero until an Open overload assigns it;
        /// it is passed as void* to the conversion imports and as nint to the settings and delete
        /// imports.
        /// </summary>
        nint _calibrator;

        /// <summary>
        /// Builds the calibrator from the native handle exposed by GetImp. The cast uses as, so a
        /// reader that is not an AccurateMassReader becomes null and the GetImp access throws
        /// NullReferenceException. The method returns this so a caller can chain a conversion onto
        /// the open call.
        /// </summary>
        public IDriftTimeAndCCSHandler Open(IAccurateMassChannelReader reader)
        {
           _calibrator =  DriftAndCCSCalibratorImport.CreateDriftAndCCSCalibratorFromReader((reader as AccurateMassReader).GetImp);
           return this;
        }

        /// <summary>
        /// Builds the calibrator from settings text, such as the string that
        /// GetDriftAndCCSCalibrationSettings returns; the import marshals it as LPStr, a
        /// NUL-terminated ANSI string.
        /// </summary>
        public IDriftTimeAndCCSHandler Open(string settings)
        {
            _calibrator = DriftAndCCSCalibratorImport.CreateDriftAndCCSCalibratorFromSettings(settings);
            return this;
        }

        /// <summary>
        /// Reads the calibrator's settings, starting with a 25000-byte buffer; the private overload
        /// grows the buffer when the native side reports that it needs more.
        /// </summary>
        public string GetDriftAndCCSCalibrationSettings()
        {
            int bufferSize = 25000;
            byte[] data = GetDriftAndCCSCalibrationSettings(bufferSize);
            // ASCII decoding maps any byte above 127 to '?', so settings text should stay 7-bit to
            // survive a round trip through Open(string). The text ends at the native side's NUL.
            int length = Array.IndexOf(data, (byte)0);
            // If no zero byte is found, IndexOf returns -1 and the whole buffer is decoded. For
            // example, 120 characters followed by a zero give a length of 120, and only those 120
            // bytes become the string.
            return Encoding.ASCII.GetString(data, 0, length < 0 ? data.Length : length);
        }

        /// <summary>
        /// Converts each raw drift bin, paired with the m/z at the same index, to an aligned drift
        /// time. The result has rawDriftBins.Length entries, and mzVals must have at least that
        /// many because the single count is used for every array. An empty or null input array
        /// throws at &amp;x[0] before the native call is reached.
        /// </summary>
        public double[] RawDriftBinToAlignedDriftTime(double[] rawDriftBins, double[] mzVals)
        {
            double[] alignedDriftTime = new double[rawDriftBins.Length];
            unsafe
            {
                // Pinning with fixed keeps the garbage collector from moving the arrays while the
                // native code reads and writes through raw pointers. The pins last until the
                // nested blocks close, which is after the call returns.
                fixed (double* pDriftBins = &rawDriftBins[0])
                {
                    fixed (double* pMzVal = &mzVals[0])
                    {
                        fixed (double* pAlignedDriftTime = &alignedDriftTime[0])
                        {
                            // The native code writes its results straight into alignedDriftTime,
                            // so the output array is allocated and pinned here rather than
                            // returned by the import.
                            DriftAndCCSCalibratorImport.RawDriftBinToAlignedDriftTime((void*)_calibrator, pDriftBins, pMzVal, rawDriftBins.Length, pAlignedDriftTime);
                        }
                    }   
                }                  
            }
            return alignedDriftTime; 
        }

        /// <summary>
        /// Maps aligned drift times back to raw drift bins through the native calibrator, one
        /// output per input element, using the m/z value at the same index.
        /// </summary>
        public double[] AlignedDriftTimeToRawDriftBin(double[] alignedDriftTime, double[] mzVals)
        {
            // Same contract as RawDriftBinToAlignedDriftTime: the length comes from
            // alignedDriftTime, and mzVals must have at least that many entries.
            double[] rawDriftBin = new double[alignedDriftTime.Length];
            unsafe
            {
                fixed (double* pAlignedDriftTime = &alignedDriftTime[0])
                {
                    fixed (double* pMzVal = &mzVals[0])
                    {
                        fixed (double* pRawDriftBin = &rawDriftBin[0])
                        {
                            DriftAndCCSCalibratorImport.AlignedDriftTimeToRawDriftBin((void*)_calibrator,
                                                                                    pAlignedDriftTime,
                                                                                    pMzVal,
                                                                                    alignedDriftTime.Length,
                                                                                    pRawDriftBin);
                        }
                    }
                }
            }
            return rawDriftBin;
        }

        /// <summary>
        /// Converts raw drift times to raw drift bins without any m/z input. The output length
        /// equals rwDriftTime.Length, and an empty or null input throws before native code runs.
        /// </summary>
        public double[] RawDriftTimeToRawDriftBin(double[] rwDriftTime)
        {
            double[] rawDriftBin = new double[rwDriftTime.Length];
            unsafe
            {
                fixed (double* pRawDriftTime = &rwDriftTime[0])
                {
                    fixed (double* pRawDriftBin = &rawDriftBin[0])
                    {
                        DriftAndCCSCalibratorImport.RawDriftTimeToRawDriftBin((void*)_calibrator,
                                                                      pRawDriftTime,
                                                                      rwDriftTime.Length,
                                                                      pRawDriftBin);
                    }
                }
            }
            return rawDriftBin;
        }

        /// <summary>
        /// Converts raw drift bins to raw drift times, element by element, into a new array of the
        /// same length. Like every conversion here, it needs a prior Open so that _calibrator is a
        /// live handle.
        /// </summary>
        public double[] RawDriftBinToRawDriftTime(double[] rwDriftBin)
        {
            double[] rawDriftTime = new double[rwDriftBin.Length];
            unsafe
            {
                fixed (double* pRawDriftBin = &rwDriftBin[0])
                {
                    fixed (double* pRawDriftTime = &rawDriftTime[0])
                    {
                        DriftAndCCSCalibratorImport.RawDriftBinToRawDriftTime((void*)_calibrator,
                                                                        pRawDriftBin,
                                                                        rwDriftBin.Length,
                                                                        pRawDriftTime);
                    }
                }
            }
            return rawDriftTime;
        }

        /// <summary>
        /// Returns one raw drift time per aligned time. The three pinned arrays are handed to the
        /// native function together with alignedTime.Length as the element count.
        /// </summary>
        public double[] AlignedDriftTimeToRawDriftTime(double[] alignedTime, double[] mzVals)
        {
            // mzVals must be at least as long as alignedTime, because the native side reads
            // alignedTime.Length values from each.
            double[] rawTime = new double[alignedTime.Length];
            unsafe
            {
                fixed (double* pAlignedTime = &alignedTime[0])
                {
                    fixed (double* pMzVals = &mzVals[0])
                    {
                        fixed (double* pRawTime = &rawTime[0])
                        {
                            DriftAndCCSCalibratorImport.AlignedDriftTimeToRawDriftTime((void*)_calibrator,
                                                                               pAlignedTime,
                                                                               pMzVals,
                                                                               alignedTime.Length,
                                                                               pRawTime);
                        }
                    }
                }
            }
            return rawTime;
        }

        /// <summary>
        /// Converts raw drift time to aligned drift time, using the m/z value per element. The
        /// method name has no "To", but the import is declared with the same name, so renaming it
        /// means changing both to keep the export lookup working.
        /// </summary>
        public double[] RawDriftTimeAlignedDriftTime(double[] rawDriftTime, double[] mzVals)
        {
            double[] alignedTime = new double[rawDriftTime.Length];
            unsafe
            {
                fixed (double* pDriftTime = &rawDriftTime[0])
                {
                    fixed (double* pMzVals = &mzVals[0])
                    {
                        fixed (double* pAlignedTime = &alignedTime[0])
                        {
                            DriftAndCCSCalibratorImport.RawDriftTimeAlignedDriftTime(
                                                                        (void*)_calibrator,
                                                                        pDriftTime,
                                                                        pMzVals,
                                                                        rawDriftTime.Length,
                                                                        pAlignedTime);
                        }
                    }
                }
            }
            return alignedTime;
        }

        /// <summary>
        /// Takes three parallel inputs: drift bins, mzVals and rts. Both mzVals and rts must hold
        /// at least rawDriftBins.Length values, since only that count reaches the native side.
        /// </summary>
        public double[] RawDriftBinToReducedCCS(double[] rawDriftBins, double[] mzVals, double[] rts)
        {
            double[] reducedCCS = new double[rawDriftBins.Length];
            unsafe
            {
                fixed (double* pDriftBins = &rawDriftBins[0])
                {
                    fixed (double* pMzVal = &mzVals[0])
                    {
                        fixed (double* pRts = &rts[0])
                        {
                            // Four nested pins are needed because the import takes three input
                            // pointers and one output pointer, all of which must stay fixed for
                            // the duration of the call.
                            fixed (double* pReducedCCS = &reducedCCS[0])
                            {
                                DriftAndCCSCalibratorImport.RawDriftBinToReducedCCS((void*)_calibrator,
                                                                                pDriftBins,
                                                                                pMzVal,
                                                                                pRts,
                                                                                rawDriftBins.Length,
                                                                                pReducedCCS);
                            }   
                        }
                    }
                }
            }
            return reducedCCS;
        }

        /// <summary>
        /// Reverses the inputs of RawDriftBinToReducedCCS in signature: reduced CCS values with
        /// their mzVals and rts yield raw drift bins, and reducedCCS.Length sets the count.
        /// </summary>
        public double[] ReducedCCSToRawDriftBin(double[] reducedCCS, double[] mzVals, double[] rts)
        {
            double[] rawDriftBin = new double[reducedCCS.Length];
            unsafe
            {
                fixed (double* pReducedCCS = &reducedCCS[0])
                {
                    fixed (double* pMzVal = &mzVals[0])
                    {
                        fixed (double* pRts = &rts[0])
                        {
                            fixed (double* pRawDriftBin = &rawDriftBin[0])
                            {
                                DriftAndCCSCalibratorImport.ReducedCCSToRawDriftBin((void*)_calibrator,
                                                                                    pReducedCCS,
                                                                                    pMzVal,
                                                                                    pRts,
                                                                                    reducedCCS.Length,
                                                                                    pRawDriftBin);
                            }
                        }
                    }
                }
            }
            return rawDriftBin;
        }

        /// <summary>
        /// The charge array is int[] and is pinned as int*, matching the import's int* parameter.
        /// Its length, like that of mzVals, must reach ccs.Length.
        /// </summary>
        public double[] CCSToReducedCCS(double[] ccs, double[] mzVals, int[] charge)
        {
            double[] reducedCCS = new double[ccs.Length];
            unsafe
            {
                fixed (double* pCCS = &ccs[0])
                {
                    fixed (double* pMzVal = &mzVals[0])
                    {
                        fixed (int* pCharge = &charge[0])
                        {
                            fixed (double* pReducedCCS = &reducedCCS[0])
                            {
                                DriftAndCCSCalibratorImport.CCSToReducedCCS((void*)_calibrator,
                                                                     pCCS,
                                                                     pMzVal,
                                                                     pCharge,
                                                                     ccs.Length,
                                                                     pReducedCCS);
                            }
                        }
                    }
                }
            }
            return reducedCCS;
        }

        /// <summary>
        /// Converts reduced CCS to CCS for each element, using the m/z and charge at the same
        /// index. The output array is sized from reducedCCS.
        /// </summary>
        public double[] ReducedCCSToCCS(double[] reducedCCS, double[] mzVals, int[] charge)
        {
            double[] ccs = new double[reducedCCS.Length];
            unsafe
            {
                fixed (double* pRedCCS = &reducedCCS[0])
                {
                    fixed (double* pMzVal = &mzVals[0])
                    {
                        fixed (int* pCharge = &charge[0])
                        {
                            fixed (double* pCCS = &ccs[0])
                            {
                                DriftAndCCSCalibratorImport.ReducedCCSToCCS((void*)_calibrator,
                                                                            pRedCCS,
                                                                            pMzVal,
                                                                            pCharge,
                                                                            reducedCCS.Length,
                                                                            pCCS);
                            }
                        }
                    }
                }
            }
            return ccs;
        }

        /// <summary>
        /// Fills a buffer of the requested size with settings bytes. It calls itself with a larger
        /// size whenever the native side reports that the buffer was too small.
        /// </summary>
        private byte[] GetDriftAndCCSCalibrationSettings(int bufferSize)
        {
            byte[] data = new byte[bufferSize];
            unsafe
            {
                fixed (byte* ptr = &data[0])
                {
                    // The native function returns the size it needs, and comparing that with
                    // bufferSize decides whether the current buffer was large enough.
                    int nBufferSizeRequired = DriftAndCCSCalibratorImport.GetDriftAndCCSCalibrationSettings(_calibrator, ptr, bufferSize);
                    if (nBufferSizeRequired > bufferSize)
                    {
                        // Asks again with one byte more than the reported requirement; for
                        // example, a reported 30000 leads to a 30001-byte buffer, and the first,
                        // too-small buffer is dropped.
                        return GetDriftAndCCSCalibrationSettings(nBufferSizeRequired + 1);
                    }
                }
            }
            // When the first buffer was large enough, the whole array is returned, including bytes
            // past the text; the public method then trims at the first zero byte.
            return data;
        }

        #region IDisposable Members

        /// <summary>
        /// Frees the native calibrator and then suppresses finalization, so the finalizer does not
        /// attempt the delete a second time.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag turns repeated calls into no-ops, so DeleteDriftAndCCSCalibrator runs
        /// at most once, whether Dispose or the finalizer gets there first. The delete sits outside
        /// the disposing check because the handle is unmanaged and must be freed on the finalizer
        /// path too.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                }
                DriftAndCCSCalibratorImport.DeleteDriftAndCCSCalibrator(_calibrator);
                disposed = true;
            }
        }

        /// <summary>
        /// This finalizer runs only when Dispose was never called, and it frees the native
        /// calibrator through Dispose(false).
        /// </summary>
        ~DriftTimeAndCCSHandler()
        {
            Dispose(false);
        }
        /// <summary>
        /// Set after the native delete; both Dispose and the finalizer read this flag.
        /// </summary>
        private bool disposed = false;
        #endregion

        #region importclass
        /// <summary>
        /// Holds the P/Invoke declarations. The calibrator functions use the Cdecl calling
        /// convention, and their names and parameter lists must match the HPReader exports exactly,
        /// or the call fails or corrupts the stack.
        /// </summary>
        class DriftAndCCSCalibratorImport
        {
            [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
            public static extern nint LoadLibrary(string libname);

            /// <summary>
            /// Takes the reader's native handle and returns a new calibrator handle, which this
            /// class then owns and later passes to DeleteDriftAndCCSCalibrator.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            public static extern nint CreateDriftAndCCSCalibratorFromReader(nint hpReader);

            [System.Runtime.InteropServices.DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            public static extern nint CreateDriftAndCCSCalibratorFromSettings([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string data);

            /// <summary>
            /// Writes into data using a buffer of bufferSize bytes and returns the size it needs,
            /// which drives the retry in the private settings method.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            public static extern unsafe int GetDriftAndCCSCalibrationSettings(nint ccsCal, byte* data, int bufferSize);

            /// <summary>
            /// Each conversion import takes the calibrator, its input pointers, an element count
            /// and an output pointer; the native side reads count values from each input and fills
            /// count values of the output.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            public static extern unsafe void RawDriftBinToAlignedDriftTime(void* pCal, double* driftBins, double* mzVals, int size, double* alignedDrift);

            [System.Runtime.InteropServices.DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            public static extern unsafe void AlignedDriftTimeToRawDriftBin(void* pCal, double* alignedDriftTime, double* mzVals, int size, double* rawDriftBin);

            [System.Runtime.InteropServices.DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            public static extern unsafe void RawDriftTimeToRawDriftBin(void* pCal, double* rawDriftTime, int size, double* rawDriftBin);

            [System.Runtime.InteropServices.DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            public static extern unsafe void RawDriftBinToRawDriftTime(void* pCal, double* rawDriftBin, int size, double* rawDriftTime);

            [System.Runtime.InteropServices.DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            public static extern unsafe void AlignedDriftTimeToRawDriftTime(void* pCal, double* alignedDriftTime, double* mzVals, int size, double* rawDriftTime);

            [System.Runtime.InteropServices.DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            public static extern unsafe void RawDriftTimeAlignedDriftTime(void* pCal, double* rawDriftTime, double* mzVals, int size, double* alignedDriftTime);

            [System.Runtime.InteropServices.DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            public static extern unsafe void RawDriftBinToReducedCCS(void* pCal, double* driftBins, double* mzVals, double* rts, int size, double* reducedCCS);

            [System.Runtime.InteropServices.DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            public static extern unsafe void ReducedCCSToRawDriftBin(void* pCal, double* reducedCCS, double* mzVals, double* rts, int size, double* driftBin);

            [System.Runtime.InteropServices.DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            public static extern unsafe void CCSToReducedCCS(void* pCal, double* ccs, double* mzVals, int* charge, int size, double* reducedCCS);

            [System.Runtime.InteropServices.DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            public static extern unsafe void ReducedCCSToCCS(void* pCal, double* reducedCCS, double* mzVals, int* charge, int size, double* ccs);

            /// <summary>
            /// Frees a calibrator created by either Create function; after this call the handle
            /// must not be passed to any other import.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            public static extern void DeleteDriftAndCCSCalibrator(nint ccsCal);
        }
        #endregion
    }
}
