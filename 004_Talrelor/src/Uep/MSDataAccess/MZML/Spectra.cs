using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Talrelor.Uep.MSDataAccess.MS;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    /// <summary>
    /// Represents a collection of mass-to-charge spectra collected over a period of
    /// time in a single data file.
    /// </summary>
    public class Spectra
    {
        public const int MaximumFragmentationLevel = 2;
        public const int PrecursorSpectrumIndex = 0;

        /// <summary>
        /// Represents a spectrum of type MS.
        /// </summary>
        public const string MS = "MS";

        /// <summary>
        /// Represents a spectrum of type MS/MS.
        /// </summary>
        public const string MSMS = "MSMS";

        /// <summary>
        /// Represents a spectrum of type &gt;=MS/MS/MS.
        /// </summary>
        public const string MSMSMS = "MSMSMS";

        /// <summary>
        /// Represents a spectrum of type ElectrosprayMS.
        /// </summary>
        public const string ElectrosprayMS = "Electrospray-MS";

        /// <summary>
        /// Represents a spectrum of type Electrospray-MSe.
        /// </summary>
        public const string ElectrosprayMSe = "Electrospray-Shotgun";

        /// <summary>
        /// The string and enum forms of the spectra type are kept in step only by the SpectraType
        /// and SpectraType2 setters; write through them, not these fields.
        /// </summary>
        private string _spectraType;
        private SpectraType _spectraType2;
        private string[][] _dataFields;

        /// <summary>
        /// Gets or sets the spectra name.
        /// </summary>
        /// <value>
        /// The spectra collection name.
        /// </value>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// The data file from which these spectra were acquired.
        /// </summary>
        [DataMember, XmlIgnore]
        public FileInfo DataFile { get; set; }

        /// <summary>
        /// The precursor (or parent) spectrum from which these spectra were fragmented.
        /// </summary>
        public Spectrum PrecursorSpectrum { get; set; }

        /// <summary>
        /// The fragment (or daughter) spectra produced during collisional dissociation.
        /// Each daughter spectrum is associated with a single peak in the parent spectrum.
        /// </summary>
        public IDictionary<int, Spectrum> DaughterSpectra { get; set; }

        /// <summary>
        /// The processing parameters used in the MsXML2PkList
        /// </summary>
        public ProcessingParameters ProcessingParameters { get; set; }

        /// <summary>
        /// The list of parameters passed onto MsXML2PkList.
        /// </summary>
        public string Parameters { get; set; }

        /// <summary>
        /// Creates a new spectra collection.
        /// </summary>
        public Spectra()
        {
            Name = string.Empty;
            DaughterSpectra = new Dictionary<int, Spectrum>();
            // Set through the property rather than the field so the string type is filled in
            // whenever a legacy string exists for the value; if none does, _spectraType stays null
            // and IsMSe and IsMSMS both return false.
            SpectraType2 = MZML.SpectraType.Unknown;
        }

        /// <summary>
        /// Returns the daughter spectrum associated with the specified peak ID.
        /// </summary>
        public Spectrum GetDaughterSpectrum(int lePeakId)
        {
            // Returns null for an unknown peak ID, and also for a peak ID stored with a null
            // spectrum, so callers cannot tell the two apart.
            return DaughterSpectra.ContainsKey(lePeakId) ? DaughterSpectra[lePeakId] : null;
        }

        /// <summary>
        /// Gets the number of daughter spectra.
        /// </summary>
        /// <value>
        /// The daughter spectra count.
        /// </value>
        public int DaughterSpectrumCount
        {
            get { return DaughterSpectra.Count; }
        }

        /// <summary>
        /// Adds the daughter spectrum.
        /// </summary>
        /// <param name="lePeakId">The daughter spectrum associated peak ID.</param>
        /// <param name="daughterSpectrum">The daughter spectrum.</param>
        /// <exception cref="SpectrumAlreadyExistsException"></exception>
        public void AddDaughterSpectrum(int lePeakId, Spectrum daughterSpectrum)
        {
            // An existing entry is never replaced; a duplicate peak ID throws instead. A null
            // spectrum is accepted.
            if (!DaughterSpectra.ContainsKey(lePeakId))
            {
                DaughterSpectra.Add(lePeakId, daughterSpectrum);
            }
            else
            {
                throw new SpectrumAlreadyExistsException(
                    string.Format("Daughter spectrum already exists at index{0}", lePeakId));
            }
        }

        /// <summary>
        /// Returns true if the Spectrum is of the MSe type:
        /// </summary>
        public bool IsMSe()
        {
            return ElectrosprayMSe.Equals(_spectraType);
        }

        /// <summary>
        /// Returns true if the spectrum is of the MSMS or MSMSMS types.
        /// </summary>
        public bool IsMSMS()
        {
            // Plain MS and the Electrospray types return false here.
            return MSMS.Equals(_spectraType) || MSMSMS.Equals(_spectraType);
        }

        public string SpectraType
        {
            get { return _spectraType; }
            set
            {
                // Validation runs first, so an ArgumentException leaves both the string and the
                // enum type unchanged. A null value throws NullReferenceException from
                // strType.Equals.
                SetSpectraType(value);
                _spectraType2 = LegacySpectraTypesHelper.ConvertToSpectraType(_spectraType);
            }
        }

        private void SetSpectraType(string strType)
        {

            // Matching is ordinal and case-sensitive, so "msms" is rejected.
            if (strType.Equals(Spectra.MS) || strType.Equals(Spectra.MSMS) ||
                strType.Equals(Spectra.MSMSMS) || strType.Equals(Spectra.ElectrosprayMS) ||
                strType.Equals(Spectra.ElectrosprayMSe))
            {
                _spectraType = strType;
            }
            else
            {
                var message = "Incorrect argument used when trying to set Spectra type:" + strType;
                throw new ArgumentException(message);
            }
        }

        public SpectraType SpectraType2
        {
            get { return _spectraType2; }
            set
            {
                // The enum value is stored before conversion, so if no legacy string exists the
                // string type keeps its earlier value and the two properties can disagree. If
                // SetSpectraType throws, the enum value has already changed.
                _spectraType2 = value;
                string result;
                if (LegacySpectraTypesHelper.TryConvertFromSpectraType(_spectraType2, out result))
                {
                    SetSpectraType(result);
                }
            }
        }

        /// <summary>
        /// Gets the filename without the extension:
        /// specifcially if the file is a .raw file, this method
        /// will return its file name without the ".raw" extension.
        /// </summary>
        public string GetFilename()
        {
            var result = GetRawFilename();
            // Only a lowercase ".raw" suffix is removed; "run1.RAW" comes back unchanged.
            if (result.EndsWith(".raw"))
            {
                // Only the final ".raw" is cut, so "a.raw.raw" becomes "a.raw".
                result = result.Substring(0, result.LastIndexOf(".raw", StringComparison.Ordinal));
            }
            return result;
        }

        /// <summary>
        /// Gets the .RAW filename without any directory, etc.
        /// </summary>
        public string GetRawFilename()
        {
            var filename = Name;
            // Only Path.DirectorySeparatorChar is searched, so on Windows a name using '/' keeps
            // its directory part. An empty Name gives an empty result.
            var lastDirectorySeparatorCharIndex = filename.LastIndexOf(Path.DirectorySeparatorChar);
            if (lastDirectorySeparatorCharIndex > -1)
            {
                // For "C:\data\run1.raw" this gives "run1.raw", which GetFilename turns into
                // "run1".
                filename = filename.Substring(lastDirectorySeparatorCharIndex + 1);
            }
            return filename;
        }

        /// <summary>
        /// Checks and stores the data fields specified by the user in the
        /// EditApex3d paramaters file.
        /// </summary>
        internal void SetDataFields(List<string>[] formatVector)
        {
            int size = formatVector.Length;
            _dataFields = new string[size][];
            for (int i = 0; i < size; i++)
            {
                // A null list leaves a null row in _dataFields, so readers must check each row.
                if (formatVector[i] == null) continue;
                _dataFields[i] = new string[formatVector[i].Count];
                // The strings are copied into new arrays, so later changes to the caller's lists
                // do not reach _dataFields.
                formatVector[i].CopyTo(_dataFields[i]);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is lock mass corrected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is lock mass corrected; otherwise, <c>false</c>.
        /// </value>
        public bool LockMassCorrected { get; set; }

        /// <summary>
        /// Serializes this object to its XML representation.
        /// </summary>
        public string ToXml()
        {
            return XmlAccessor.SerializeDataContract(this);
        }

        /// <summary>
        /// Deserializes the specified XML to an instance of this class type.
        /// </summary>
        public static Spectra FromXml(string xml)
        {
            return XmlAccessor.DeserializeDataContract<Spectra>(xml);
        }
    }

    /// <summary>
    /// An exception to indicate that spectrum with the same index already exists within
    /// the spectra collection.
    /// </summary>
    public class SpectrumAlreadyExistsException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SpectrumAlreadyExistsException"/> class
        /// with its message set to <paramref name="message"/> and no inner exception.
        /// </summary>
        /// <param name="message">Contains textual information describing the condition.</param>
        public SpectrumAlreadyExistsException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of of the <see cref="SpectrumAlreadyExistsException"/> class
        /// with its message set to <paramref name="message"/> and inner exception set to <paramref name="innerException"/>
        /// </summary>
        /// <param name="message">Contains textual information describing the condition.</param>
        /// <param name="innerException">Indicates the exception causing the condition.</param>
        public SpectrumAlreadyExistsException(string message, Exception innerException) : base(message, innerException) { }
    }
}
