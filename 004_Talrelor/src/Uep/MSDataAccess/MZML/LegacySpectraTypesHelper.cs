using Talrelor.Uep.MSDataAccess.MZML;

namespace Talrelor.Uep.MSDataAccess.MS
{
    /// <summary>
    /// Maps between the spectra type strings of Spectra (MS, MSMS, MSMSMS, Electrospray-MS,
    /// Electrospray-Shotgun) and the SpectraType values.
    /// </summary>
    internal static class LegacySpectraTypesHelper
    {
        public static SpectraType ConvertToSpectraType(string legacyType)
        {
            switch (legacyType)
            {
                case Spectra.MS:
                case Spectra.ElectrosprayMS:
                    return SpectraType.MS;
                case Spectra.MSMS:
                case Spectra.MSMSMS:
                    return SpectraType.MSMS;
                case Spectra.ElectrosprayMSe:
                    return SpectraType.MSe;
                default:
                    return SpectraType.Unknown;
            }
        }

        /// <summary>
        /// False for Unknown, which has no string; data-dependent (DDA) spectra are MSMS.
        /// </summary>
        public static bool TryConvertFromSpectraType(SpectraType type, out string legacyType)
        {
            switch (type)
            {
                case SpectraType.MS:
                    legacyType = Spectra.MS;
                    return true;
                case SpectraType.MSMS:
                case SpectraType.DDA:
                    legacyType = Spectra.MSMS;
                    return true;
                case SpectraType.MSe:
                    legacyType = Spectra.ElectrosprayMSe;
                    return true;
                default:
                    legacyType = null;
                    return false;
            }
        }
    }
}
