using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Talrelor.MSDataAccess
{
    /// <summary>
    /// Reads the scans of one channel inside a .uep package through a native reader handle that
    /// it owns; the reading itself is DataReader's.
    /// </summary>
    internal class AccurateMassReader : DataReader, IAccurateMassChannelReader
    {
        /// <summary>
        /// fileInfo is the offset table of the package (key, offset and size lines per entry);
        /// the ids are given in upper-case "N" form.
        /// </summary>
        public AccurateMassReader Open(string uepFile, MemoryStream fileInfo, Guid sectionId, Guid channelId)
        {
            byte[] info = fileInfo.ToArray();
            Open(CreateUepHPReader(uepFile, info, info.Length, sectionId.ToString("N").ToUpper(), channelId.ToString("N").ToUpper()));
            return this;
        }

        #region IAccurateMassChannelReader Members

        /// <summary>
        /// Reads the scan offsetFromRt scans away from the one at rt, and moves rt to its time.
        /// </summary>
        public IAccurateMassChannelReader GetScan(ref double rt, ref double[] masses, ref double[] intensities, int offsetFromRt)
        {
            int actualScan = 0;
            GetScanSize(ref rt, offsetFromRt, 0, ref actualScan, false);
            return GetScan(actualScan, ref masses, ref intensities);
        }

        public IAccurateMassChannelReader GetScan(int scanNumber, ref double[] masses, ref double[] intensities)
        {
            byte[] flags = null;
            GetScan(scanNumber, ref masses, ref intensities, ref flags, false);
            return this;
        }

        public IAccurateMassChannelReader GetScan(int scanNumber, int driftNumber, ref double[] masses, ref double[] intensities)
        {
            byte[] flags = null;
            GetScan(scanNumber, driftNumber, ref masses, ref intensities, ref flags, false);
            return this;
        }

        /// <summary>
        /// The native library has no entry point for the raw mass axis.
        /// </summary>
        public IAccurateMassChannelReader GetRawMassAxis(ref int startPos, ref int endPos)
        {
            throw new NotSupportedException("The raw mass axis cannot be read from this reader");
        }

        public IAccurateMassChannelReader GetRawScan(int scanNumber, int driftNumber, ref int[] massesIndices, ref int[] counts, ref byte[] scanFlags)
        {
            GetScan(scanNumber, driftNumber, ref massesIndices, ref counts, ref scanFlags, false);
            return this;
        }

        public IAccurateMassChannelReader GetRawScan(int scanNumber, ref int[] massesIndices, ref int[] counts, ref byte[] scanFlags)
        {
            GetScan(scanNumber, ref massesIndices, ref counts, ref scanFlags, false);
            return this;
        }

        public IDriftTimeAndCCSHandler CreateDriftTimeAndCCSHandler()
        {
            return new DriftTimeAndCCSHandler().Open(this);
        }

        #endregion

        /// <summary>
        /// Opens a channel inside a package. fileInfo holds length bytes of the offset table.
        /// </summary>
        [DllImport("Talrelor.MSDataAccess.HPReader.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr CreateUepHPReader([MarshalAs(UnmanagedType.LPStr)] string uepFile, byte[] fileInfo, int length, [MarshalAs(UnmanagedType.LPStr)] string sectionId, [MarshalAs(UnmanagedType.LPStr)] string channelId);
    }
}
