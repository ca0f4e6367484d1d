/*
 * Handles parse callbacks for a spectrum document. Low-energy peak text becomes peaks on the
 * precursor spectrum, and each fragmentation block becomes daughter spectra linked to precursor
 * peaks. StartElement sets the reading flags and fresh text buffers, and Characters appends text
 * to whichever buffer is active. EndElement stores the buffered text, writes it to the spectra
 * container, and then clears the flags and peak collections. A DATA element nested in a
 * fragmentation is left to the enclosing FRAGMENTATION element, so its text is stored only when
 * the fragmentation ends. At document end the field format list is trimmed to the known peak
 * fields before the base class finishes.
 */
namespace Talrelor.Uep.MSDataAccess.MZML
{
    using Talrelor.Uep.MSDataAccess.MZML;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text;
    using System.Xml;

    using Talrelor.Uep.PackageHandling;

    /// <summary>
    /// SAX handler. This extension of default handler (DefaultHandler) is neccessary in order to process mzML files
    /// containing multiple spectra
    /// </summary>
    /// <status>Reviewed 23 May 2012</status>
    public class SpectraImpPeakHandler : MassSpectrumXMLHandler
    {
        /// <summary>
        /// peak indices of precursor peaks
        /// </summary>
        private Collection<int> _leIndices;
        /// <summary>
        /// Map of low energy peak indices and associated high energy peak indices
        /// </summary>
        private Dictionary<int, Collection<int>> _peakMap = new Dictionary<int, Collection<int>>();

        /// <summary>
        /// SpectraImpPeakHandler constructor
        /// </summary>
        /// <param name="spectra">spectra container</param>
        /// <status>Reviewed 23 May 2012</status>
        public SpectraImpPeakHandler(Spectra spectra)
            : base(spectra, true)
        {
            // Called once before any callback, with its result unused. writePeaksToSpectrum and
            // writePeakLinksToSpectrum call the same method again whenever they need the precursor
            // spectrum.
            this.GetPrecursorSpectrum();
        }

        /// <summary>
        /// Add a precursor ion index to the collection
        /// </summary>
        /// <param name="lePeakId">peak index of the precursor</param>
        private void addPrecursorIonIndex(int lePeakId)
        {
            // Indices at or above PEAK_LIMIT are dropped without any error, so no daughter
            // spectrum is created for them. _leIndices must already exist, which StartElement
            // ensures by creating it before the fragmentation attributes are read.
            if (lePeakId >= PEAK_LIMIT)
            {
            }

            else
            {
                _leIndices.Add(lePeakId);
            }
        }

        /// <summary>
        /// Characters callback
        /// </summary>
        /// <param name="buffer">buffer of characters</param>
        /// <param name="start">start character</param>
        /// <param name="length">length of characters</param>
        /// <status>Reviewed 23 May 2012</status>
        public override void Characters(char[] buffer, int start, int length)
        {
            // Inside a processing-parameters section, all text goes to _processingParams and never
            // reaches the peak buffer.
            if (_getProcessingParameters)
            {
                this._processingParams.Append(buffer, start, length);
            }
            else
            {
                if (this._readingLowEnergyData || this._readingHighEnergyData)
                {
                    // Text outside DATA or FRAGMENTATION is ignored. For a fragmentation, the text
                    // of its inner DATA element lands here because _data was created at the
                    // FRAGMENTATION start.
                    this._data.Append(buffer, start, length);

                    // Only low-energy text is flushed early; high-energy text keeps growing until
                    // the FRAGMENTATION element ends. If text chunks keep ending mid-line, the
                    // buffer grows past DATA_BUFFER_CAPACITY until a chunk ends on a line break or
                    // the DATA element closes.
                    if (_readingLowEnergyData && this._data.Length > DATA_BUFFER_CAPACITY)
                    {
                        //Store only when the buffer ends at a line break, otherwise the last character might be in the middle of a number
                        char lastCharacterInBuffer = this._data[this._data.Length - 1];
                        if (lastCharacterInBuffer == '\r'
                            || lastCharacterInBuffer == '\n'
                            || lastCharacterInBuffer == '\f')
                        {
                            this.storePeakDataInCollection();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// EndDocument callback
        /// </summary>
        /// <status>Reviewed 23 May 2012</status>
        public override void EndDocument()
        {
            // The map is emptied before filtering, so nothing from this document is left in it
            // when the base class completes.
            this._peakMap.Clear();

            // Must run before base.EndDocument, so that the base class sees only the fields
            // FilterFields keeps.
            this.FilterFields();

            base.EndDocument();
        }

        /// <summary>
        /// EndElement callback
        /// </summary>
        /// <param name="namespaceURL">URL for namespace</param>
        /// <param name="localName">local name for element</param>
        /// <param name="name">name of the element</param>
        /// <status>Reviewed 23 May 2012</status>
        public override void EndElement(string namespaceURL, string localName, string name)
        {
            // Element names are matched ignoring case, so 'data' and 'DATA' take the same branch.
            if (name.Equals("DATA", StringComparison.InvariantCultureIgnoreCase))
            {
                // A DATA element nested in a fragmentation ends here with nothing done. Its text
                // stays in _data until FRAGMENTATION closes.
                if (this._readingHighEnergyData == false) // LE peak collection
                {
                    try
                    {
                        this.storePeakDataInCollection();
                    }
                    catch (Exception ex)
                    {
                        throw new System.Xml.XmlException("Error storing HE Peaks", ex);
                    }

                    // The write comes before the flag is cleared because writePeaksToSpectrum adds
                    // peaks only while _readingLowEnergyData is true; the reverse order would drop
                    // them. Clearing the collection afterwards keeps one DATA block's peaks from
                    // being added again with the next block.
                    this.writePeaksToSpectrum();
                    this._readingLowEnergyData = false;
                    this._lePeakCollection.Clear();
                }
            }
                // Storing the high energy peak data
            else if (name.Equals("FRAGMENTATION", StringComparison.InvariantCultureIgnoreCase))
            {
                try
                {
                    this.storePeakDataInCollection();
                }
                catch (Exception ex)
                {
                    throw new System.Xml.XmlException("Error storing LE Peaks", ex);
                }

                // writePeakLinksToSpectrum checks _readingHighEnergyData, so the flag is cleared
                // only after the daughter spectra are written. The high-energy collection is then
                // emptied for the next fragmentation.
                this.writePeakLinksToSpectrum();
                this._readingHighEnergyData = false;
                this._hePeakCollection.Clear();
            }
            else if (name.Equals("PROCESSING_PARAMETERS", StringComparison.InvariantCultureIgnoreCase))
            {
                try
                {
                    this.completeProcessingParametersNode(name);
                }
                catch (Exception ex)
                {
                    throw new System.Xml.XmlException("Error storing Parameters", ex);
                }
            }
            else if (this._getProcessingParameters)
            {
                // Any other element closing inside a processing-parameters section is handed to
                // the base helper by name.
                this.completeProcessingParameters(name);
            }
            else if ("PARAMS".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                this.completeParamsNode(name);
            }
            else if (this._getParams)
            {
                this.completeParams(name);
            }
        }

        /// <summary>
        /// Dumps the attributes of a fragmentation node.
        /// </summary>
        /// <param name="atts">attribute collection for this element</param>
        /// <status>Reviewed 23 May 2012</status>
        private void extractFragmentationAttributes(Attributes atts)
        {
            // PRECURSOR_INDEX holds one index or a comma-separated list. For '3,7' each part is
            // parsed and passed to addPrecursorIonIndex, giving precursor indices 3 and 7 and
            // leaving _spectrumIndex unchanged. For '5' the value is also stored in
            // _spectrumIndex. int.Parse accepts surrounding spaces, so '3, 7' works too. A
            // non-numeric part throws, and any failure surfaces as an XmlException with the cause
            // as its inner exception.
            try
            {
                string peakIndices = atts.getValue("PRECURSOR_INDEX");
                if (peakIndices.IndexOf(',') != -1)
                {
                    char[] splitArray = { ',' };
                    string[] tempIndices = peakIndices.Split(splitArray);
                    foreach (string s in tempIndices)
                    {
                        this.addPrecursorIonIndex(int.Parse(s));
                    }
                }
                else
                {
                    _spectrumIndex = int.Parse(peakIndices);
                    addPrecursorIonIndex(_spectrumIndex);
                }

            }
            catch (Exception ex)
            {
                throw new System.Xml.XmlException("Unable to extract fragmentation information", ex);
            }
        }

        /// <summary>
        /// Trims the unused fields.
        /// </summary>
        /// <status>Reviewed 23 May 2012</status>
        protected void FilterFields()
        {
            // Removing the fields which we are not interested in to save processing time
            List<string> lePeakFormat = this._formatInfo[this._formatFragLevel];
            // lePeakFormat is the same list object stored in _formatInfo, so the removals below
            // change the base class's format list in place. Positions are collected first because
            // removing inside this loop would shift later fields under the running index.
            List<int> indexOfRemovedField = new List<int>();
            for (int i = 0; i < lePeakFormat.Count; i++)
            {
                string format = lePeakFormat.ElementAt(i);

                // Matching ignores case, so 'Mass' is kept like 'MASS'. Any field name not listed
                // here is marked for removal.
                if (format.Equals("MASS", StringComparison.InvariantCultureIgnoreCase) == true
                    || format.Equals("INTENSITY", StringComparison.InvariantCultureIgnoreCase) == true
                    || format.Equals("MASSSD", StringComparison.InvariantCultureIgnoreCase) == true
                    || format.Equals("INTENSITYSD", StringComparison.InvariantCultureIgnoreCase) == true
                    || format.Equals("LE_ID", StringComparison.InvariantCultureIgnoreCase) == true
                    || format.Equals("HE_ID", StringComparison.InvariantCultureIgnoreCase) == true
                    || format.Equals("AVERAGECHARGE", StringComparison.InvariantCultureIgnoreCase) == true
                    || format.Equals("CHARGE", StringComparison.InvariantCultureIgnoreCase) == true
                    || format.Equals("RT", StringComparison.InvariantCultureIgnoreCase) == true
                    || format.Equals("RTSD", StringComparison.InvariantCultureIgnoreCase) == true
                    || format.Equals("PROBABILITY", StringComparison.InvariantCultureIgnoreCase) == true
                    || format.Equals("ETD", StringComparison.InvariantCultureIgnoreCase) == true
                    || format.Equals("FUNCTION", StringComparison.InvariantCultureIgnoreCase) == true
                    || format.Equals("STARTSCAN", StringComparison.InvariantCultureIgnoreCase) == true
                    || format.Equals("STOPSCAN", StringComparison.InvariantCultureIgnoreCase) == true)
                {
                }
                else
                {
                    indexOfRemovedField.Add(i);
                }
            }

            // Remove the fields in reverse order so that the indices remains valid
            for (int i = indexOfRemovedField.Count - 1; i >= 0; i--)
            {
                // For fields MASS, FOO, INTENSITY, BAR the collected positions are 1 and 3.
                // Removing 3 and then 1 leaves MASS and INTENSITY. Removing 1 first would move BAR
                // to position 2, and RemoveAt(3) would then throw.
                int remove = indexOfRemovedField[i];
                this._formatInfo[this._formatFragLevel].RemoveAt(remove); // Linq shouldn't be used here, since it generates temporary copies
            }
        }

        /// <summary>
        /// StartElement callback
        /// </summary>
        /// <param name="namespaceURL">URL of the namespace</param>
        /// <param name="localName">local name of the element</param>
        /// <param name="name">name of the element</param>
        /// <param name="atts">collection of attributes of the element</param>
        /// <status>Reviewed 23 May 2012</status>
        public override void StartElement(string namespaceURL, string localName, string name, Attributes atts)
        {
            // Only one branch runs per element, and the fixed element names are tested before the
            // section flags. So a FORMAT or DATA element is never passed to the parameter helpers,
            // even inside those sections.
            if (name.Equals("MASS_SPECTRUM", StringComparison.InvariantCultureIgnoreCase))
            {
                this.extractSpectrumAttributes(atts);
            }
            else if (name.Equals("PROCESSING_PARAMETERS", StringComparison.InvariantCultureIgnoreCase))
            {
                this.extractProcessingParametersNode(name, atts);
            }
            else if ("PARAMS".Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                this.extractParamsNode(name, atts);
            }
            else if (name.Equals("FORMAT", StringComparison.InvariantCultureIgnoreCase))
            {
                this.extractFormatAttributes(atts);
            }
            else if (name.Equals("FIELD", StringComparison.InvariantCultureIgnoreCase))
            {
                this.extractFieldAttributes(atts);
            }
            else if (name.Equals("DATA", StringComparison.InvariantCultureIgnoreCase))
            {
                // If this is an high energy peak, ignore it.
                if (this._readingHighEnergyData == false)
                {
                    // Each low-energy block gets a new buffer, so no text from an earlier block is
                    // carried over. A DATA element inside a fragmentation skips this, and its text
                    // keeps going to the buffer created at the FRAGMENTATION start.
                    this._readingLowEnergyData = true;
                    this._data = new StringBuilder();
                    this._data.Capacity = DATA_BUFFER_CAPACITY; //Pre-allocate memory since we are appending characters one by one

                    //Read the low energy peaks
                    this.extractDataAttributes(atts);
                }
            }
            else if (name.Equals("FRAGMENTATION", StringComparison.InvariantCultureIgnoreCase))
            {
                // The flag is set so that Characters appends the fragmentation text. _leIndices is
                // created anew before extractFragmentationAttributes fills it through
                // addPrecursorIonIndex, which discards the indices of an earlier fragmentation.
                this._readingHighEnergyData = true;
                this._leIndices = new Collection<int>();

                this._data = new StringBuilder();
                this.extractFragmentationAttributes(atts);
            }
            else if (this._getProcessingParameters)
            {
                this.extractProcessingParametersAttributes(name, atts);
            }
            else if (this._getParams)
            {
                this.extractParamsAttributes(name, atts);
            }
        }

        /// <summary>
        /// Write a collection of links between spectra to the Spectra object
        /// </summary>
        /// <status>Reviewed 23 May 2012</status>
        protected override void writePeakLinksToSpectrum()
        {
            // For each precursor index, a new daughter spectrum is made whose ParentPeak is the
            // precursor's peak at that index, and it receives the peaks in _hePeakCollection. With
            // indices 3 and 7, two daughter spectra are registered, under keys 3 and 7.
            if (this._readingHighEnergyData)
            {
                Spectrum precursorSpectrum = this.GetPrecursorSpectrum();
                foreach (int leIndex in this._leIndices)
                {
                    Spectrum daughterSpectrum = new Spectrum();
                    daughterSpectrum.ParentPeak = precursorSpectrum.GetPeakAtIndex(leIndex);
                    daughterSpectrum.AddPeaks(this._hePeakCollection);
                    this._spectra.AddDaughterSpectrum(leIndex, daughterSpectrum);
                }
            }
        }

        /// <summary>
        /// Write the peaks to the precursor spectrum
        /// </summary>
        /// <status>Reviewed 23 May 2012</status>
        protected override void writePeaksToSpectrum()
        {
            // The flag is set on every call, whether or not any low-energy peaks follow.
            if (this._spectraHasBeenAdded == false)
            {
                this._spectraHasBeenAdded = true;
            }

            // Peaks are added only while the low-energy flag is still set, which EndElement
            // ensures by clearing the flag after this call.
            if (this._readingLowEnergyData)
            {
                Spectrum spectrum = this.GetPrecursorSpectrum();
                spectrum.AddPeaks(this._lePeakCollection);
            }
        }
    }
}
