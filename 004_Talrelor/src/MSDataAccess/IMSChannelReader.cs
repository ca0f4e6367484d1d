using System;

namespace Talrelor.MSDataAccess {
    /// <summary>
    /// Reader for one acquisition channel. Each GetScan overload returns this same reader so calls
    /// can be chained, and fills the ref arrays so that buffers can be reused.
    /// </summary>
    public interface IMSChannelReader : IDisposable {

        /// <summary>
        /// Status code of the last operation; its meaning is defined by the implementation.
        /// </summary>
        int Status { get; }

        /// <summary>
        /// Retention times corresponding to the first range of scan stats
        /// </summary>
        /// <returns>array of floats</returns>
        double[] GetRTs();

        /// <summary>
        /// Read interscan MS setMasses for ESI-MS^n experiments, e.g. iMSMS (MSE-Low) and iDDA (MSMS) experiments.
        /// </summary>
        /// <returns>array of floats</returns>
        double[] GetSetMasses();

        /// <summary>
        /// Read interscan cone voltages for ESI-MS^n experiments, e.g. iMSMS (MSE-Low) and iDDA (MSMS) experiments.
        /// </summary>
        /// <returns>array of floats</returns>
        double[] GetConeVoltages();

        /// <summary>
        /// Read interscan collision energies for ESI-MS^n experiments, e.g. iMSMS (MSE-Low) and iDDA (MSMS) experiments.
        /// </summary>
        /// <returns>array of floats</returns>
        double[] GetCollisionEnergies();

        /// <summary>
        /// Read scan statistics as per request
        /// </summary>
        /// <param name="fieldName">Name of the field e.g. "XIC","Base Peak Intensity", "Total Intensity"</param>
        /// <returns>array of floats containing values correspoinding to <paramref name="fieldName"/></returns>
        double[] GetScanStatsField(string fieldName);

        /// <summary>
        /// Read scans for 2D (coparse),3D and 4D channels.
        /// </summary>
        /// <param name="whichScan">If this is a xic channel :
        /// 1)positive if more than one mass (use GetRawScan for xic with one mass) 
        /// 2)negative to read column data for xic channels (i.e. ESI lockmass channels, MSE-LE/HE channels) 
        /// 3)added to num scans for reading column of MSE-LE data. 
        /// If not an xic channel then pass positive number where val is a scannumber from 1 to numscan
        /// </param>
        /// <param name="masses"> array of mass bins (pass by reference for efficiency) </param>
        /// <param name="intensities">array of intensities (pass by reference for efficiency) </param>
        /// <param name="flags"> not currently used may contain information about saturation etc </param>
        /// <param name="zeroPad">true to fill in uneven gaps with zeros .</param>
        /// <retruns>this reader</retruns>
        IMSChannelReader GetScan(int whichScan, ref double[] masses, ref double[] intensities, ref byte[] flags, bool zeroPad);

        /// <summary>
        /// Read scans for 2D (coparse),3D and 4D channels.
        /// </summary>
        /// <param name="whichScan"> Positive if more than one mass (use GetRawScan for xic with one mass), negative to read column data for xic channels (i.e. ESI lockmass channels, MSE-LE/HE channels)</param>
        /// <param name="whichDrift"> not to be used for ichromatogram xic data, two use cases 1) channels of 2D data (choose which copadat),2)
        /// which source drift for indexed ion mobility data. One can spefiy 0 to get combined data.</param>
        /// <param name="masses"> array of mass bins (pass by reference for efficiency) </param>
        /// <param name="intensities">array of intensities (pass by reference for efficiency) </param>
        /// <param name="flags"> not currently used may contain information about saturation etc </param>
        /// <param name="zeroPad">true to intensities for uneven gaps with zeros.</param>
        /// <returns>this reader</returns>
        IMSChannelReader GetScan(int whichScan, int whichDrift, ref double[] masses, ref double[] intensities, ref byte[] flags, bool zeroPad);

        /// <summary>
        /// Read unsmoothed parameters for 2D (coparse), and 3D non blocked channels i.e. cliff data. Only unsmoothed data stored in this form
        /// </summary>
        /// <param name="whichScan"> which scan or zero for xic</param>
        /// <param name="masses"> array of mass bins (pass by reference for efficiency). </param>
        /// <param name="intensities">array of intensities (pass by reference for efficiency)</param>
        /// <param name="flags"> not currently used may contain information about saturation etc </param>
        /// <param name="zeroPad">true to intensities for uneven gaps with zeros.</param>
        /// <returns>this reader</returns>
        IMSChannelReader GetScan(int whichScan, ref int[] masses, ref int[] intensities, ref byte[] flags, bool zeroPad);

        /// <summary>
        /// Read unsmoothed parameters for 2D (coparse),3d non blocked i.e. cliff data. Only unsmoothed data stored in this form
        /// </summary>
        /// <param name="whichScan">which scan or zero for xic</param>
        /// <param name="whichDrift">zero for two copsace data, positive integre for other indexed dimensions</param>
        /// <param name="masses">array of mass bins (pass by reference for efficiency). </param>
        /// <param name="intensities">array of intensities (pass by reference for efficiency)</param>
        /// <param name="flags"> not currently used may contain information about saturation etc </param>
        /// <param name="zeroPad">true to intensities for uneven gaps with zeros.</param>
        ///  <returns>this reader</returns>
        IMSChannelReader GetScan(int whichScan, int whichDrift, ref int[] masses, ref int[] intensities, ref byte[] flags, bool zeroPad);
    }
}
