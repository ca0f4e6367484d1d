namespace Talrelor.Uep.MSDataAccess.MZML
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml;
    using Talrelor.Uep.MSDataAccess.Utils;

    /// <summary>
    /// This is the superclass for xml parsers for processed mass spectra data files having either a '.pep3d.xml' or a '.polypep3d.xml' extension.
    /// </summary>
    /// <seealso cref="DefaultHandler"/>
    /// <seealso cref="ILexicalHandler"/>
    public abstract class MassSpectrumXMLHandler : DefaultHandler, ILexicalHandler
    {
        /// <summary>
        /// The peptide spectra object being built by the MassSpectrumXMLHandler.
        /// </summary>
        protected Spectra _spectra;

        /// <summary>
        /// Parse full file; i.e. process all the peaks in the spectrum
        /// </summary>
        protected bool _fullParse;

        /// <summary>
        /// Indicate whether the parser is currently parsing the ProcessingParameters element
        /// </summary>
        protected bool _getProcessingParameters;

        /// <summary>
        /// Indicate whether the parser is currently parsing the Parameters element
        /// </summary>
        protected bool _getParams;

        /// <summary>
        /// processing parameters root node contents (if it exists) as an xml string
        /// </summary>
        protected StringBuilder _processingParams;

        /// <summary>
        /// Parameters root node contents (if it exists) as an xml string
        /// </summary>
        private StringBuilder _params;

        /// <summary>
        /// Fragmentation level of the format currently being read
        /// </summary>
        protected int _formatFragLevel;

        /// <summary>
        /// Array list that contains the order in which the attributes are stored for a given peak
        /// </summary>
        protected List<string>[] _formatInfo;

        /// <summary>
        /// Indicates there has been a lock mass correction performed on the spectra file
        /// </summary>
        protected bool _isLockMassCorrected;

        /// <summary>
        /// Current spectrum index
        /// </summary>
        protected int _spectrumIndex;

        /// <summary>
        /// A File instance representing the data file
        /// </summary>
        protected FileInfo _dataFile;

        /// <summary>
        /// Current byte at which the reader is placed
        /// </summary>
        protected long _currentFileIndex;

        /// <summary>
        ///Start byte where stax started reading
        /// </summary>
        protected long _startFileIndex;

        /// <summary>
        /// Total number of LE peaks paresed
        /// </summary>
        private int _totalLEPeakCount = 0;

        /// <summary>
        /// Total number of HE peaks paresed
        /// </summary>
        private int _totalHEPeakCount = 0;

        /// <summary>
        /// Stringbuilder to contain chunks of data during parsing
        /// </summary>
        protected StringBuilder _data;

        /// <summary>
        /// Boolean value to indicate whether the low energy data is getting parsed
        /// </summary>
        protected bool _readingLowEnergyData = false;

        /// <summary>
        /// Boolean value to indicate whether the high energy data is getting parsed
        /// </summary>
        protected bool _readingHighEnergyData = false;

        /// <summary>
        /// Boolean value to indicate whether the spectra has peaks added
        /// </summary>
        protected bool _spectraHasBeenAdded = false;

        /// <summary>
        /// Buffer size
        /// </summary>
        protected static int DATA_BUFFER_CAPACITY = 104857600; // 100 MB

        /// <summary>
        /// peak limit value
        /// </summary>
        protected static int PEAK_LIMIT = int.MaxValue;

        /// <summary>
        /// A dictionary containing a key of type 'int' with value the low energy Peak
        /// </summary>
        protected Dictionary<int, Peak> _lePeakCollection;
        
        /// <summary>
        /// A dictionary containing a key of type 'int' with value the high energy Peak
        /// </summary>
        protected Dictionary<int, Peak> _hePeakCollection;

        /// <summary>
        /// Initializes a new instance of the MassSpectrumXMLHandler class.
        /// </summary>
        /// <param name="spectra">Spectra object that the handler must build.</param>
        /// <param name="fullparse">Specifies whether the full file is to be parsed.</param>
        protected MassSpectrumXMLHandler(Spectra spectra, bool fullparse)
        {
            this._spectra = spectra;
            this._fullParse = fullparse;
            this._getProcessingParameters = false;
            this._getParams = false;
            // -1 marks that no FORMAT element has been read yet; FIELD elements before a FORMAT
            // would index the array with -1 and fail.
            this._formatFragLevel = -1;
            // Two slots only, for fragmentation level 0 (low energy) and level 1 (high energy); a
            // FORMAT element with any other level fails when its list is stored.
            this._formatInfo = new List<string>[2];
            this._spectrumIndex = 0;
            this._totalLEPeakCount = 0;
            this._totalHEPeakCount = 0;
            this._lePeakCollection = new Dictionary<int, Peak>();
            this._hePeakCollection = new Dictionary<int, Peak>();
            // The constructor runs this so the Spectra object always has a precursor spectrum
            // before any peaks are written, even when the file holds no low-energy data.
            GetPrecursorSpectrum();
        }

        /// <summary>
        /// Not used
        /// </summary>
        /// <param name="ch">Character array filled with the contents of the element.</param>
        /// <param name="start">Starting offset to read the character contents.</param>
        /// <param name="length">Number of characters to read.</param>
        public void Comment(char[] ch, int start, int length)
        {
            //ignore
        }

        /// <summary>
        /// Construct the Params XML tag
        /// </summary>
        /// <param name="name">Name of the node to close</param>
        protected void completeParams(string name)
        {
            _params.Append("</");
            _params.Append(name);
            _params.Append(">");
        }

        /// <summary>
        /// Construct the Parameters XML node
        /// </summary>
        /// <param name="name">Name of the node to close</param>
        protected void completeParamsNode(string name)
        {
            // Guards a closing tag seen without a matching start, where the builder was never
            // created.
            if (_params != null)
            {
                _params.Append("</");
                _params.Append(name);
                _params.Append(">");
                _getParams = false;
                // The collected Parameters XML is handed to the Spectra object only when the
                // PARAMS element closes, so it is never set from a half-built string.
                _spectra.Parameters = _params.ToString();
            }
        }

        /// <summary>
        /// Construct the ParametersParams XML tag
        /// </summary>
        /// <param name="name">Name of the node to close</param>
        protected void completeProcessingParameters(string name)
        {
            _processingParams.Append("</");
            _processingParams.Append(name);
            _processingParams.Append(">");
        }

        /// <summary>
        /// Construct the ProcessingParameters XML element
        /// </summary>
        /// <param name="name">Name of the node to close</param>
        protected void completeProcessingParametersNode(string name)
        {
            // Null when no PROCESSING_PARAMETERS start tag was seen, in which case the Spectra
            // processing parameters are left untouched.
            if (_processingParams != null)
            {
                _processingParams.Append("</");
                _processingParams.Append(name);
                _processingParams.Append(">");
                _getProcessingParameters = false;
                string paramsString = _processingParams.ToString();
                ProcessingParameters processParams = null;
                // An empty string leaves processParams null, so the Spectra object gets null
                // rather than a parse failure.
                if (!string.IsNullOrEmpty(paramsString))
                {
                    try
                    {
                        processParams = ProcessingParametersFactory.ParseProcXML(paramsString);
                    }
                    catch (XmlException e)
                    {
                        // The parse failure is wrapped with a message, keeping the original as the
                        // inner exception.
                        throw new XmlException("Unable to parse processing parameters therefore not set for SpectraImp.", e);
                    }
                }

                // Set even when parsing was skipped, so an empty element clears any earlier value
                // to null.
                this._spectra.ProcessingParameters = processParams;
            }
        }

        /// <summary>
        /// Assign all the unmanaged resources and class instances to null
        /// </summary>
        public void dispose()
        {
            // Only drops references; nothing here closes the data file or flushes any stream.
            _dataFile = null;

            _formatInfo = null;

            _processingParams = null;

            _spectra = null;

            _data = null;

            _lePeakCollection = null;

            _hePeakCollection = null;
        }

        /// <summary>
        /// Closes a CDATA section inside the processing parameters.
        /// </summary>
        public virtual void EndCDATA()
        {
            if (_getProcessingParameters)
            {
                _processingParams.Append("]]>");
            }
        }

        /// <summary>
        /// Indicates the end of the document and informs the handler to do post-processing
        /// </summary>
        public override void EndDocument()
        {
            // Passes the field layout of both fragmentation levels to the Spectra object after all
            // elements have been seen.
            this._spectra.SetDataFields(this._formatInfo);
        }

        /// <summary>
        /// Not used
        /// </summary>
        public virtual void EndDTD()
        {
            //ignore not used
        }

        /// <summary>
        /// not used
        /// </summary>
        /// <param name="name">Not used.</param>
        public virtual void EndEntity(string name)
        {
            //ignore not used
        }

        /// <summary>
        /// Extracts information about lockmass correction status in the data attributes 
        /// </summary>
        /// <param name="atts">Information about the attributes.</param>
        /// <exception cref="XmlEndOfParseException">For throwing back execution to SaxParser.</exception>
        protected void extractDataAttributes(Attributes atts)
        {
            string isLockMassCorrected = atts.getValue("CORRECTED");

            // Only a case-insensitive "true" counts; a missing attribute or any other value marks
            // the spectra as not corrected.
            if (isLockMassCorrected != null && isLockMassCorrected.Equals("true", System.StringComparison.InvariantCultureIgnoreCase))
            {
                _isLockMassCorrected = true;
                _spectra.LockMassCorrected = _isLockMassCorrected;
                // In a partial parse the lock-mass state is all that is wanted, so throwing this
                // exception ends the read as soon as it is known.
                if (!_fullParse)
                {
                    throw new XmlEndOfParseException("Stopping parsing as all the information required has been obtained");
                }
            }
            else
            {
                _spectra.LockMassCorrected = false;
            }
        }

        /// <summary>
        /// Extracts the position and name from the field attribute
        /// </summary>
        /// <param name="atts">Information about the attributes.</param>
        /// <exception cref="XmlException"></exception>
        protected void extractFieldAttributes(Attributes atts)
        {
            // extract the position of the fields
            string strPOSITION = atts.getValue("POSITION");
            int position = int.MinValue;
            try
            {
                // POSITION is one-based in the file and stored zero-based; for example
                // POSITION="3" gives index 2.
                position = int.Parse(strPOSITION) - 1;
            }
            catch (FormatException e)
            {
                string err = "Unable to extract field information due to number format exception";
                throw new XmlException(err, e);
            }

            // Requires a FORMAT element to have been read first, so _formatFragLevel is a valid
            // slot with a list.
            List<string> fields = _formatInfo[_formatFragLevel];
            // The list is padded up to the position, so fields may arrive in any order; each
            // name is stored at its own position.
            if (fields.Count <= position)
            {
                fields.AddRange(new string[position + 1 - fields.Count]);
            }
            // Names are upper-cased and trimmed, so later comparisons see, for example, "MASS"
            // whatever the case in the file.
            string name = atts.getValue("NAME").ToUpperInvariant().Trim();
            fields[position] = name;
        }

        /// <summary>
        /// Extracts the fragmentation level from the format attribute
        /// </summary>
        /// <param name="atts">Information about the attributes.</param>
        /// <exception cref="XmlException"></exception>
        protected void extractFormatAttributes(Attributes atts)
        {
            try
            {
                // A missing attribute makes int.Parse throw ArgumentNullException, which this
                // catch does not wrap.
                _formatFragLevel = int.Parse(atts.getValue("FRAGMENTATION_LEVEL"));
            }
            catch (FormatException e)
            {
                throw new XmlException("Unable to extract format information due to number format exception", e);
            }
            // A repeated FORMAT with the same level replaces the earlier field list.
            _formatInfo[_formatFragLevel] = new List<string>();
        }

        /// <summary>
        /// Extracts Params XML element. Initial tag html element must have been parsed by extractParamNode.
        /// </summary>
        /// <param name="name">The name of the element.</param>
        /// <param name="atts">Information about the attributes.</param>
        protected void extractParamsAttributes(string name, Attributes atts)
        {
            // Appends a start tag with its attributes so the nested content can be rebuilt as an
            // XML string; relies on Attributes.ToString producing the attribute text.
            _params.Append("<");
            _params.Append(name);
            if (atts != null)
            {
                _params.Append(atts.ToString());
            }
            _params.Append(">");
        }

        /// <summary>
        /// Extracts information about Params
        /// </summary>
        /// <param name="name">The name of the element.</param>
        /// <param name="atts">Information about the attributes.</param>
        protected void extractParamsNode(string name, Attributes atts)
        {
            _getParams = true;
            // A fresh builder per PARAMS element, so a second PARAMS element replaces the first.
            _params = new StringBuilder();
            extractParamsAttributes(name, atts);
        }

        /// <summary>
        /// Extracts Processing Parameters XML element
        /// </summary>
        /// <param name="name">The name of the element.</param>
        /// <param name="atts">Information about the attributes.</param>
        protected void extractProcessingParametersAttributes(string name, Attributes atts)
        {
            _processingParams.Append("<");
            _processingParams.Append(name);
            if (atts != null)
            {
                _processingParams.Append(atts.ToString());
            }
            _processingParams.Append(">");
        }

        /// <summary>
        /// Extracts information about ProcessingParameters
        /// </summary>
        /// <param name="name">The name of the element.</param>
        /// <param name="atts">Information about the attributes.</param>
        protected void extractProcessingParametersNode(string name, Attributes atts)
        {
            _getProcessingParameters = true;
            // A fresh builder per PROCESSING_PARAMETERS element; StartCDATA, EndCDATA and
            // Characters append to it only while the flag is set.
            _processingParams = new StringBuilder();
            extractProcessingParametersAttributes(name, atts);
        }

        /// <summary>
        /// Extract information about the spectrum. This methos could be made abstract and let subclasses implement it.
        /// </summary>
        /// <param name="atts">Information about the attributes.</param>
        /// <exception cref="XmlException"></exception>
        protected void extractSpectrumAttributes(Attributes atts)
        {
            string datasetName = StringUtils.decodeString(atts.getValue("MS_DATA_NAME"));
            string rawDataLocation = atts.getValue("RAW_DATA_LOCATION");
            string rawDataMethod = atts.getValue("TYPE");

            if (datasetName != null)
            {
                _spectra.Name = datasetName;
            }
            // The location is only resolved as a host name; the address is not stored, so this
            // step only rejects names that do not resolve.
            if (rawDataLocation != null)
            {
                InetAddress address = null;
                try
                {
                    address = InetAddress.GetByName(rawDataLocation);
                }
                catch (Exception e)
                {
                    // Any resolution failure stops the parse as an XmlException naming the
                    // location.
                    throw new XmlException("Unknown InetAddess:" + rawDataLocation, e);
                }
            }
            if (rawDataMethod != null)
            {
                _spectra.SpectraType = rawDataMethod;
            }

            else
            {
                // With no TYPE attribute the spectra type defaults to "MSMS".
                _spectra.SpectraType = "MSMS";
            }
        }

        /// <summary>
        /// Get precursor spectrum (which is build lazily)
        /// </summary>
        /// <returns>spectrum whose name is the precursor peak id</returns>
        protected Spectrum GetPrecursorSpectrum()
        {
            // Built lazily and kept on the Spectra object, so every caller shares the same
            // precursor spectrum instance.
            Spectrum spectrum = _spectra.PrecursorSpectrum;
            if (spectrum == null)
            {
                spectrum = new Spectrum();
                _spectra.PrecursorSpectrum = spectrum;
            }
            return spectrum;
        }

        /// <summary>
        /// Opens a CDATA section inside the processing parameters.
        /// </summary>
        public virtual void StartCDATA()
        {
            if (_getProcessingParameters)
            {
                _processingParams.Append("<![CDATA[");
            }
        }

        /// <summary>
        /// Not used
        /// </summary>
        /// <param name="name">Not used</param>
        /// <param name="publicId">Not used</param>
        /// <param name="systemId">Not used</param>
        public virtual void StartDTD(string name, string publicId, string systemId)
        {
            //ignore
        }

        /// <summary>
        /// Not used
        /// </summary>
        /// <param name="name">Not used</param>
        public virtual void StartEntity(string name)
        {
            //ignore
        }

        /// <summary>
        /// Stores the current data in the data StringBuilder to the peak collection hashmap.
        /// </summary>
        /// <returns>An ArrayList containing the Ids of the stored peaks.</returns>
        protected virtual Collection<int> storePeakDataInCollection()
        {
            Collection<int> peakids = new Collection<int>();
            // Low energy unless the LE flag is off; only the two flags select between format slot
            // 0 and 1.
            string dataType = _readingLowEnergyData ? "LE" : "HE";
            List<string> format = null;
            // Ids restart at 1 on every call, so a block stored after a buffer flush reuses ids
            // already in the collection and Dictionary.Add throws on the duplicate.
            int id = 1; //Peak Ids are numbered from 1 not 0

            if (_readingLowEnergyData)
            {
                format = _formatInfo[0];
            }
            else
            {
                format = _formatInfo[1];
            }

            // Splitting on CR, LF and form feed gives one peak per line; a CRLF pair leaves an
            // empty entry that the blank-line check skips.
            char[] charArr = { '\r', '\n', '\f' };
            string[] data = _data.ToString().Split(charArr);
            int tempSize = data.Length;
            int articleLineCount = 1;
            foreach (string line in data)
            {
                string articleLine = line.Trim();
                if (articleLine == null || articleLine.Length == 0)
                {
                    tempSize--;
                }
                else
                {
                    // Values are split on any run of whitespace, so columns may be separated by
                    // spaces or tabs.
                    string[] values = Regex.Split(articleLine, @"\s+");

                    // Lines with fewer than two values are skipped without consuming an id.
                    if (values == null || values.Length == 0 || values.Length < 2)
                    {
                        continue;
                    }
                    Peak peak = new Peak(id);
                    peak.DataType = _readingLowEnergyData ? 0 : 1;
                    // The field list drives the loop, so a line with fewer values than fields
                    // throws IndexOutOfRangeException; extra values are ignored.
                    for (int i = 0; i < format.Count; i++)
                    {
                        string value = values[i];
                        string key = format.ElementAt(i);
                        setPeakValue(peak, key, value);
                    }
                    peakids.Add(id);
                    if (_readingLowEnergyData)
                    {
                        _lePeakCollection.Add(id, peak);
                        _totalLEPeakCount++;
                    }
                    else
                    {
                        _hePeakCollection.Add(id, peak);
                        _totalHEPeakCount++;
                    }
                    id++;
                    articleLineCount++;
                    // With PEAK_LIMIT at int.MaxValue this stops only when the id counter reaches
                    // that value.
                    if (id >= MassSpectrumXMLHandler.PEAK_LIMIT)
                    {
                        break;
                    }
                }
            }
            // The buffer is reset after each store so the next block starts empty; every reset
            // reserves DATA_BUFFER_CAPACITY (about 100 million characters).
            _data = new StringBuilder();
            _data.Capacity = DATA_BUFFER_CAPACITY;
            return peakids;
        }

        /// <summary>
        /// Sets the appropriate field in peak.
        /// </summary>
        /// <param name="peak">The Peak to be set.</param>
        /// <param name="name">The name of the field.</param>
        /// <param name="value">The value of the field</param>
        private static void setPeakValue(Peak peak, string name, string value)
        {
            // Names are matched case-insensitively; known names that are not kept on the peak, and
            // unknown names, are ignored.
            if (name.Equals("MASS", System.StringComparison.InvariantCultureIgnoreCase))
            {
                // Values are parsed with the invariant culture, as the file always uses a decimal point.
                peak.Mass = Double.Parse(value, CultureInfo.InvariantCulture);
            }
            else if (name.Equals("INTENSITY", System.StringComparison.InvariantCultureIgnoreCase))
            {
                peak.Intensity = Double.Parse(value, CultureInfo.InvariantCulture);
            }
            else if (name.Equals("MASSSD", System.StringComparison.InvariantCultureIgnoreCase))
            {
                peak.MassSD = Double.Parse(value, CultureInfo.InvariantCulture);
            }
            else if (name.Equals("INTENSITYSD", System.StringComparison.InvariantCultureIgnoreCase))
            {
                peak.IntensitySD = Double.Parse(value, CultureInfo.InvariantCulture);
            }
            else if (name.Equals("LE_ID", System.StringComparison.InvariantCultureIgnoreCase) || name.Equals("HE_ID", System.StringComparison.InvariantCultureIgnoreCase))
            {
                peak.PeakId = int.Parse(value);
            }
            else if (name.Equals("AVERAGECHARGE", System.StringComparison.InvariantCultureIgnoreCase))
            {
                peak.AverageCharge = Double.Parse(value, CultureInfo.InvariantCulture);
            }
            else if (name.Equals("CHARGE", System.StringComparison.InvariantCultureIgnoreCase) || name.Equals("Z", System.StringComparison.InvariantCultureIgnoreCase))
            {
                peak.Charge = Double.Parse(value, CultureInfo.InvariantCulture);
            }
            else if (name.Equals("RT", System.StringComparison.InvariantCultureIgnoreCase))
            {
                peak.RetentionTime = Double.Parse(value, CultureInfo.InvariantCulture);
            }
            else if (name.Equals("RTSD", System.StringComparison.InvariantCultureIgnoreCase))
            {
                peak.RetentionTimeSD = Double.Parse(value, CultureInfo.InvariantCulture);
            }
            else if (name.Equals("PROBABILITY", System.StringComparison.InvariantCultureIgnoreCase))
            {
                peak.Probability = Double.Parse(value, CultureInfo.InvariantCulture);
            }
            else if (name.Equals("ETD", System.StringComparison.InvariantCultureIgnoreCase))
            {
                peak.DissociationMode = int.Parse(value);
            }
            else if (name.Equals("FUNCTION", System.StringComparison.InvariantCultureIgnoreCase))
            {
                peak.FunctionNumber = Double.Parse(value, CultureInfo.InvariantCulture);
            }
            else if (name.Equals("STARTSCAN", System.StringComparison.InvariantCultureIgnoreCase))
            {
                peak.StartScan = Double.Parse(value, CultureInfo.InvariantCulture);
            }
            else if (name.Equals("STOPSCAN", System.StringComparison.InvariantCultureIgnoreCase))
            {
                peak.StopScan = Double.Parse(value, CultureInfo.InvariantCulture);
            }
            else if (name.Equals("Mobility", System.StringComparison.InvariantCultureIgnoreCase))
            {
                peak.Mobility = Double.Parse(value, CultureInfo.InvariantCulture);
            }
            else if (name.Equals("MobilitySD", System.StringComparison.InvariantCultureIgnoreCase))
            {
                peak.MobilitySD = Double.Parse(value, CultureInfo.InvariantCulture);
            }
            else if (name.Equals("ADCResponse", System.StringComparison.InvariantCultureIgnoreCase))
            {
            }
            else if (name.Equals("FWHM", System.StringComparison.InvariantCultureIgnoreCase))
            {
            }
            else if (name.Equals("LiftOffRT", System.StringComparison.InvariantCultureIgnoreCase))
            {
            }
            else if (name.Equals("InfUpRT", System.StringComparison.InvariantCultureIgnoreCase))
            {
            }
            else if (name.Equals("InfDownRT", System.StringComparison.InvariantCultureIgnoreCase))
            {
            }
            else if (name.Equals("TouchDownRT", System.StringComparison.InvariantCultureIgnoreCase))
            {
            }
            else if (name.Equals("Fraction", System.StringComparison.InvariantCultureIgnoreCase))
            {
            }
            else if (name.Equals("NumFractions", System.StringComparison.InvariantCultureIgnoreCase))
            {
            }
            else if (name.Equals("ClusterLiftOffRT", System.StringComparison.InvariantCultureIgnoreCase))
            {
            }
            else if (name.Equals("ClusterTouchDownRT", System.StringComparison.InvariantCultureIgnoreCase))
            {
            }
        }

        #region error handling methods

        /// <summary>
        /// Write peak links to spectrum
        /// </summary>
        protected abstract void writePeakLinksToSpectrum();

        /// <summary>
        /// Write peaks to spectrum
        /// </summary>
        protected abstract void writePeaksToSpectrum();

        /// <summary>
        /// Receive notification of a recoverable parser error. The error is rethrown.
        /// </summary>
        /// <param name="e">The error encountered while parsing.</param>
        public override void Error(SAXParseException e)
        {
            // Rethrowing makes every recoverable error end the parse.
            throw e;
        }

        /// <summary>
        /// Receive notification of a non-recoverable parser error. The error is rethrown.
        /// </summary>
        /// <param name="e">Encompasses all information about the error encountered while parsing.</param>
        public override void FatalError(SAXParseException e)
        {
            throw e;

        }

        /// <summary>
        /// Receive notification of a parser warning. The warning is rethrown.
        /// </summary>
        /// <param name="e">Encompasses all information about the error encountered while parsing.</param>
        public override void Warning(SAXParseException e)
        {
            throw e;
        }
        #endregion
    }
}
