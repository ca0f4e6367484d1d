namespace Talrelor.Uep.MSDataAccess.MZML
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml;

    /// <summary>
    /// This is the xml parser for processed mass spectra data files having a '.pep3d.xml' extension.
    /// </summary>
    /// <seealso cref="MassSpectrumXMLHandler"/>
    public class Peptide3DXMLPeakHandler : MassSpectrumXMLHandler
    {
        /// <summary>
        /// true if low energy ids are zero indexed; in this case we add one to the low energy ID to index correctly
        /// </summary>
        private bool _zeroIndexedLEIDs = false;

        /// <summary>
        /// A collection of PeakLinks
        /// </summary>
        private Collection<PeakLink> _peakLinkCollection = new Collection<PeakLink>();

        /// <summary>
        /// Initializes a new instance of the Peptide3DXMLPeakHandler class.
        /// </summary>
        /// <param name="spectra">Spectra objec that the handler must build.</param>
        public Peptide3DXMLPeakHandler(Spectra spectra)
            : base(spectra, true)
        {
        }

        /// <summary>
        /// Adds a precursor ion bin (i.e. a low Energy Peak Id and a collection of high energy peak ids) to this peptide3d
        /// file handler.  Precursor ions are the parents of some number of fragments (the precursor ions Intensity is the sum of 
        /// these fragments).
        /// </summary>
        /// <param name="leidStr">low energy ID string</param>
        /// <param name="heidStrs">high energy IDs as string array</param>
        private void addPrecursorIonBin(string leidStr, string[] heidStrs)
        {
            // A non-numeric id throws FormatException and ends the parse.
            int leid = int.Parse(leidStr);

            // Ids at or above the peak limit are dropped, since their peaks were never stored.
            if (leid >= MassSpectrumXMLHandler.PEAK_LIMIT)
            {
                return;
            }

            Collection<int> heids = new Collection<int>();
            foreach (string heidStr in heidStrs)
            {
                int heid = int.Parse(heidStr);

                if (heid >= MassSpectrumXMLHandler.PEAK_LIMIT)
                {
                    // One out-of-range fragment id discards the whole bin, not just that id.
                    return;
                }

                heids.Add(heid);
            }
            _peakLinkCollection.Add(new PeakLink(leid, heids));
        }

        /// <summary>
        /// Parses and creates character data.
        /// </summary>
        /// <param name="buffer">Character array filled with the contents of the element.</param>
        /// <param name="start">Starting offset to read the character contents.</param>
        /// <param name="length">Number of characters to read.</param>
        public override void Characters(char[] buffer, int start, int length)
        {
            if (_getProcessingParameters)
            {
                _processingParams.Append(buffer, start, length);
            }

            else if (_readingLowEnergyData || _readingHighEnergyData)
            {
                // Peak text is only collected while inside DATA or HE_DATA.
                _data.Append(buffer, start, length);
                // Once the buffer is over capacity it is flushed only when the text ends on a line
                // break, so no peak line is split across two flushes.
                if (_data.Length > MassSpectrumXMLHandler.DATA_BUFFER_CAPACITY)
                {
                    char endCh = _data[_data.Length - 1];
                    if (endCh == '\r' || endCh == '\n' || endCh == '\f')
                    {
                        storePeakDataInCollection();
                    }
                }
            }
        }

        /// <summary>
        /// Check if mobility is listed in the field values.
        /// </summary>
        private void checkForMobilityFields()
        {
            List<string> fields = _formatInfo[_formatFragLevel];
            foreach (string field in fields)
            {
                if ("Mobility".Equals(field, StringComparison.InvariantCultureIgnoreCase))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Check if Z is listed in the field values
        /// </summary>
        private void checkForZField()
        {
            List<string> fields = _formatInfo[_formatFragLevel];
            foreach (string field in fields)
            {
                if ("Z".Equals(field, StringComparison.InvariantCultureIgnoreCase))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Determines if the element attribute is a high energy element. For Pep3d files the protcubeElement attribute is HE_ID.
        /// For polypep3d files this value is MONO and MAX.
        /// </summary>
        /// <param name="atts">Information about the attributes.</param>
        private void determineHighEnergyData(Attributes atts)
        {
            // With a missing HE_ID, Regex.Split gives one empty string and int.Parse then throws;
            // a missing LE_ID throws the same way.
            string leidStr = "";
            string heidStr = "";
            for (int i = 0; i < atts.getLength(); i++)
            {
                if (atts.getQName(i).Equals("LE_ID"))
                {
                    leidStr = atts.getValue(i);
                }
                else if (atts.getQName(i).Equals("HE_ID"))
                {
                    heidStr = atts.getValue(i);
                }
            }

            string[] heidStrs = Regex.Split(heidStr, ",");
            addPrecursorIonBin(leidStr, heidStrs);

            int leid = int.Parse(leidStr);
            // A single LE_ID of 0 switches to zero-based mode for all later bins; bins read before
            // it keep their ids unshifted.
            if (leid == 0)
            {
                _zeroIndexedLEIDs = true;
            }
            // For example LE_ID 4 in a zero-based file gives spectrum index 5.
            _spectrumIndex = _zeroIndexedLEIDs ? leid + 1 : leid;
        }

        /// <summary>
        /// Indicates the end of the document; filters the field list before the base post-processing.
        /// </summary>
        public override void EndDocument()
        {
            // The field list must be trimmed before the base class hands it to the Spectra object.
            FilterFields();
            base.EndDocument();
        }

        /// <summary>
        /// Indicates the end of an XML element. Handles any processing instructions
        /// for the current and indicates if the end of document is to be handled.
        /// </summary>
        /// <param name="namespaceURL">The Namespace</param>
        /// <param name="localName">The XML element name without the namespace</param>
        /// <param name="name">The XML element name with the namespace</param>
        public override void EndElement(string namespaceURL, string localName, string name)
        {
            // This check comes first so the element closing the parameters block is finished
            // rather than appended as a nested closing tag.
            if (name.Equals("PROCESSING_PARAMETERS"))
            {
                try
                {
                    completeProcessingParametersNode(name);
                }
                catch (Exception e)
                {
                    throw new XmlException("Error storing Parameters", e);
                }
            }
            else if (_getProcessingParameters)
            {
                completeProcessingParameters(name);
            }
            else if ("PARAMS".Equals(name))
            {
                completeParamsNode(name);
            }
            else if (_getParams)
            {
                completeParams(name);
            }
            else if (name.Equals("DATA"))
            {
                try
                {
                    // The remaining buffered peaks must be stored before writing them, and the LE
                    // flag is cleared only after, since writePeaksToSpectrum adds peaks only while
                    // it is set.
                    storePeakDataInCollection();
                    writePeaksToSpectrum();
                }
                catch (Exception e)
                {
                    throw new XmlException("Error storing LE Peaks", e);
                }

                _readingLowEnergyData = false;
            }
            else if (name.Equals("HE_DATA"))
            {
                try
                {
                    // High-energy peaks are stored in their collection here but written to a
                    // spectrum only through the precursor bins.
                    storePeakDataInCollection();
                    writePeaksToSpectrum();
                }
                catch (Exception ex)
                {
                    throw new XmlException("Error storing HE Peaks", ex);
                }

                _readingHighEnergyData = false;
            }
            else if (name.Equals("FORMAT"))
            {
                checkForMobilityFields();
                checkForZField();
            }
            else if (name.Equals("PRECURSOR_PRODUCT_BINS"))
            {
                try
                {
                    // Runs after the bins are read; it needs the HE peaks already stored, so
                    // HE_DATA must precede the end of PRECURSOR_PRODUCT_BINS.
                    writePeakLinksToSpectrum();
                }
                catch (Exception e)
                {
                    throw new XmlException("Error storing Bin Data", e);
                }
            }
        }

        /// <summary>
        /// Identifies attributes with given metrics
        /// </summary>
        private void FilterFields()
        {
            // Uses only the level of the last FORMAT read; the other level's list is passed on
            // unfiltered.
            List<string> fields = _formatInfo[_formatFragLevel];
            List<int> indexOfRemovedField = new List<int>();

            for (int i = 0; i < fields.Count; i++)
            {
                string field = fields.ElementAt(i);
                // Only these measures are kept; every other field's index is collected for
                // removal.
                if ("Mass".Equals(field, StringComparison.InvariantCultureIgnoreCase) ||
                        "Intensity".Equals(field, StringComparison.InvariantCultureIgnoreCase) ||
                        "MassSD".Equals(field, StringComparison.InvariantCultureIgnoreCase) ||
                        "IntensitySD".Equals(field, StringComparison.InvariantCultureIgnoreCase) ||
                        "AverageCharge".Equals(field, StringComparison.InvariantCultureIgnoreCase) ||
                        "Z".Equals(field, StringComparison.InvariantCultureIgnoreCase) ||
                        "RT".Equals(field, StringComparison.InvariantCultureIgnoreCase) ||
                        "RTSD".Equals(field, StringComparison.InvariantCultureIgnoreCase) ||
                        "Mobility".Equals(field, StringComparison.InvariantCultureIgnoreCase) ||
                        "MobilitySD".Equals(field, StringComparison.InvariantCultureIgnoreCase))
                {
                }
                else
                {
                    indexOfRemovedField.Add(i);
                }
            }

            // Removing from the highest index down keeps the remaining collected indexes valid.
            for (int i = indexOfRemovedField.Count - 1; i >= 0; i--)
            {
                int remove = indexOfRemovedField[i];
                _formatInfo[_formatFragLevel].RemoveAt(remove);
            }
        }

        /// <summary>
        /// Indicates the beginning of an XML element. Handles any processing instructions
        /// for the current and indicates if the end of document is to be handled.
        /// </summary>
        /// <param name="namespaceURL">The Namespace</param>
        /// <param name="localName">The XML element name without the namespace</param>
        /// <param name="name">The XML element name with the namespace</param>
        /// <param name="atts">The XMl element attributes</param>
        public override void StartElement(string namespaceURL, string localName, string name, Attributes atts)
        {
            // Names are compared case-sensitively and by qualified name, unlike the peak field
            // names.
            if ("MASS_SPECTRUM".Equals(name))
            {
                base.extractSpectrumAttributes(atts);
            }
            else if ("PROCESSING_PARAMETERS".Equals(name))
            {
                base.extractProcessingParametersNode(name, atts);
            }
            else if ("PARAMS".Equals(name))
            {
                base.extractParamsNode(name, atts);
            }
            else if ("FORMAT".Equals(name))
            {
                base.extractFormatAttributes(atts);
            }
            else if ("FIELD".Equals(name))
            {
                this.extractFieldAttributes(atts);
                string field = atts.getValue("NAME");
                if ("HE_ID".Equals(field))
                {
                    atts.getValue("POSITION");
                }
            }
            else if ("DATA".Equals(name))
            {
                _readingLowEnergyData = true;
                _data = new StringBuilder();
                // Each DATA element starts a fresh buffer, dropping any text left from a previous
                // one.
                _data.Capacity = MassSpectrumXMLHandler.DATA_BUFFER_CAPACITY;
                // Read last because a partial parse may stop here with XmlEndOfParseException once
                // the lock-mass state is set.
                base.extractDataAttributes(atts);
            }
            else if ("HE_DATA".Equals(name))
            {
                _readingHighEnergyData = true;
                _data = new StringBuilder();
                _data.Capacity = MassSpectrumXMLHandler.DATA_BUFFER_CAPACITY;
            }
            else if (name.Equals("PRECURSOR_BIN"))
            {
                string spectraType = _spectra.SpectraType;

                // MASS_SPECTRUM sets a type, defaulting to "MSMS", so this fires only when a bin
                // comes before that element.
                if (spectraType == null)
                {
                    string message = "Error determining high energy data in Peptide3DXMLPeakHandler.";
                    throw new XmlException(message);
                }

                //For this data type the precursor bin is part of the definition for starting a spectrum  
                if (spectraType.Equals("Electrospray-Shotgun"))
                {
                    determineHighEnergyData(atts);
                }
            }
            else if (_getProcessingParameters)
            {
                extractProcessingParametersAttributes(name, atts);
            }
            else if (_getParams)
            {
                extractParamsAttributes(name, atts);
            }
        }

        /// <summary>
        /// Create LE-HE pairings in spectra object (see <see cref="PeakLink"/>)
        /// </summary>
        protected override void writePeakLinksToSpectrum()
        {
            Spectrum precursorSpectrum = GetPrecursorSpectrum();
            foreach (PeakLink peakLink in _peakLinkCollection)
            {
                int leid = peakLink.getLEID();
                Collection<Peak> peaks = new Collection<Peak>();
                foreach (int heid in peakLink.getHEIDs())
                {
                    Peak peak = null;
                    // Fragment ids with no stored peak are skipped rather than failing.
                    if (_hePeakCollection.TryGetValue(heid, out peak))
                    {
                        peaks.Add(peak);
                    }
                }

                Spectrum daughterSpectrum = new Spectrum();
                // Relies on GetPeakAtIndex resolving the LE id stored in the bin, which is not
                // shifted for zero-based files.
                daughterSpectrum.ParentPeak = precursorSpectrum.GetPeakAtIndex(leid);

                daughterSpectrum.AddPeaks(peaks);

                // Daughter spectra are keyed by the low-energy id.
                _spectra.AddDaughterSpectrum(leid, daughterSpectrum);

                peaks = null;
            }
        }

        /// <summary>
        /// Write the low energy peaks to the precursor spectrum while low energy data is being read.
        /// </summary>
        protected override void writePeaksToSpectrum()
        {
            if (!_spectraHasBeenAdded)
            {
                _spectraHasBeenAdded = true;
            }

            // Only low-energy peaks go to the precursor spectrum; the whole LE collection is
            // passed each time.
            if (_readingLowEnergyData)
            {
                Spectrum spectrum = GetPrecursorSpectrum();
                spectrum.AddPeaks(_lePeakCollection);
            }
        }

        #region error handling methods

        /// <summary>
        /// Receive notification of a recoverable parser error. The error is rethrown.
        /// </summary>
        /// <param name="e">The error encountered while parsing.</param>
        public override void Error(SAXParseException e)
        {
            // Same as the base class: any recoverable error ends the parse.
            throw e;
        }
        #endregion
    }
}
