/*
 * Reads two-level (survey and daughter) processing settings from an XML processing document, keeps
 * them as data-contract members, and writes them back out as mzML or mzData processing fragments.
 * The document-reading constructor stores the raw data path and location and then runs
 * ParseDocument. ParseDocument decides which LEVEL element is the survey and which is the
 * daughter, and fills each level's calibrate, deisotope, mass-measure, exclude-range and filter
 * settings. The Get…MzML and Get…MzDataXML overrides pass those settings to the converter classes
 * in a fixed order, with the survey as level 0 and the daughter as level 1. ToXml and FromXml
 * round-trip the object through data-contract serialization, so every DataMember field, private
 * ones included, is carried across.
 */
using System.Runtime.Serialization;

using System.Xml;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    [DataContract]
    [KnownType(typeof(MassMeasureParameters))]
    [KnownType(typeof(CalibrateParameters))]
    [KnownType(typeof(MaxEntThreeParameters))]
    [KnownType(typeof(BayesSprayParameters))]
    [KnownType(typeof(MaxEntLiteParameters))]
    public class MSMSParameters : ProcessingParameters
    {
        #region Data Members

        // Survey data members
        [DataMember]
        private MassMeasureParameters SurveyMassMeasureParameters {get; set;}
        [DataMember]
        private CalibrateParameters SurveyCalibrateParameters {get; set;}
        [DataMember]
        private int _surveyDeisoMethod = DEISO_NONE;
        [DataMember]
        private MaxEntThreeParameters SurveyMaxEnt3Parameters {get; set;}
        [DataMember]
        private BayesSprayParameters SurveyBayesSprayParameters {get; set;}
        [DataMember]
        private MaxEntLiteParameters SurveyMaxEntLiteParameters {get; set;}

        // Daughter data members
        [DataMember]
        private ExcludeMassRangeParameters DaughterExcludeMassRangeParameters {get; set;}
        [DataMember]
        private MassMeasureParameters DaughterMassMeasureParameters {get; set;}
        [DataMember]
        private CalibrateParameters DaughterCalibrateParameters {get; set;}
        [DataMember]
        private int _daughterDeisoMethod = DEISO_NONE;
        [DataMember]
        private MaxEntThreeParameters DaughterMaxEnt3Parameters {get; set;}
        [DataMember]
        private BayesSprayParameters DaughterBayesSprayParameters {get; set;}
        [DataMember]
        private MaxEntLiteParameters DaughterMaxEntLiteParameters { get; set; }
        [DataMember]
        private double _filterPercentage = 0;

        #endregion Data Members

        #region Constructors

        /// <summary>
        /// Creates an empty instance: both deisotoping codes start at DEISO_NONE, the filter at 0,
        /// and every parameter object is null.
        /// </summary>
        public MSMSParameters()
        {
        }

        /// <summary>
        /// Builds the parameters from a processing document. Any structural problem is thrown by
        /// ParseDocument as ProcessingParametersException, so the constructor does not complete.
        /// </summary>
        public MSMSParameters( string id, string name, XmlDocument xmlProcDoc, string rawDataPath, InetAddress rawDataLocation )
            : base( id, name )
        {
            _rawDataPath = rawDataPath;
            _rawDataLocation = rawDataLocation;

            this.ParseDocument( xmlProcDoc );
        }

        /// <summary>
        /// Checks element counts and reads settings level by level. GetElementsByTagName matches
        /// descendants at any depth, so nested elements of the same name are included in every
        /// count.
        /// </summary>
        private void ParseDocument( XmlDocument xmlProcDoc )
        {
            // PROCESSING_PARAMETERS is only counted and is not read further; any count other than
            // one rejects the document.
            XmlNodeList processingParams = xmlProcDoc.GetElementsByTagName("PROCESSING_PARAMETERS");
            if (processingParams.Count != 1)
                throw new ProcessingParametersException("Wrong number of PROCESSING_PARAMETERS nodes");

            // Get Survey (level 1) and Daughter (level 2) processing nodes.
            XmlElement surveyProcessNode, daughterProcessNode;

            XmlNodeList levelNodes = xmlProcDoc.GetElementsByTagName("LEVEL");
            if (levelNodes.Count != 2)
                throw new ProcessingParametersException("Wrong number of LEVELs");

            XmlElement firstLevelNode = (XmlElement)levelNodes.Item(0);
            // Only the first LEVEL is checked. If its FRAGMENTATION_LEVEL trims to "0", it is the
            // survey level; otherwise the second LEVEL is taken as the survey, whatever its own
            // attribute says. For example, attributes "1" then "0" give daughter = first and
            // survey = second.
            if (firstLevelNode != null && firstLevelNode.GetAttribute("FRAGMENTATION_LEVEL").Trim().Equals("0"))
            {
                surveyProcessNode = firstLevelNode;
                daughterProcessNode = (XmlElement)levelNodes.Item(1);
            }
            else
            {
                surveyProcessNode = (XmlElement)levelNodes.Item(1);
                daughterProcessNode = firstLevelNode;
            }

            // Read survey processing parameters.
            if (surveyProcessNode != null)
            {
                // CALIBRATE is optional for the survey: none leaves SurveyCalibrateParameters
                // null, and two or more reject the document.
                XmlNodeList calNodes = surveyProcessNode.GetElementsByTagName("CALIBRATE");
                if (calNodes.Count > 1)
                    throw new ProcessingParametersException("Wrong number of CALIBRATE nodes");
                else if (calNodes.Count == 1)
                    SurveyCalibrateParameters = new CalibrateParameters((XmlElement)calNodes.Item(0));
            }

            if(surveyProcessNode != null)
            {
                XmlNodeList deisoNodes = surveyProcessNode.GetElementsByTagName("DEISOTOPE");
                switch (deisoNodes.Count)
                {
                    case 0:
                        this._surveyDeisoMethod = DEISO_NONE;
                        break;
                    case 1:
                        XmlElement deisoNode = (XmlElement)deisoNodes.Item(0);
                        XmlNodeList methodNodes;
                        // METHOD is compared exactly and case-sensitively. Each non-Transform
                        // method needs exactly one matching child element that holds its settings,
                        // and any other value, including a missing attribute, is rejected.
                        if (deisoNode != null && "Transform".Equals(deisoNode.GetAttribute("METHOD")))
                        {
                            this._surveyDeisoMethod = DEISO_TRANSFORM;
                        }
                        else if (deisoNode != null && "Maxent3".Equals(deisoNode.GetAttribute("METHOD")))
                        {
                            this._surveyDeisoMethod = DEISO_MAXENT3;
                            methodNodes = deisoNode.GetElementsByTagName("MAXENT3");
                            if (methodNodes.Count != 1)
                            {
                                throw new ProcessingParametersException("Wrong number of MAXENT3 nodes in deisotope");
                            }
                            SurveyMaxEnt3Parameters = new MaxEntThreeParameters((XmlElement)methodNodes.Item(0));
                        }
                        else if (deisoNode != null && "BayesSpray".Equals(deisoNode.GetAttribute("METHOD")))
                        {
                            this._surveyDeisoMethod = DEISO_BAYESSPRAY;
                            methodNodes = deisoNode.GetElementsByTagName("BAYESSPRAY");
                            if (methodNodes.Count != 1)
                            {
                                throw new ProcessingParametersException("Wrong number of BAYESSPRAY nodes in deisotope");
                            }
                            SurveyBayesSprayParameters = new BayesSprayParameters((XmlElement)methodNodes.Item(0));
                        }
                        else if (deisoNode != null && "MaxentLite".Equals(deisoNode.GetAttribute("METHOD")))
                        {
                            this._surveyDeisoMethod = DEISO_MAXENT_LITE;
                            methodNodes = deisoNode.GetElementsByTagName("MAXENT_LITE");
                            if (methodNodes.Count != 1)
                            {
                                throw new ProcessingParametersException("Wrong number of MAXENT_LITE nodes in deisotope");
                            }
                            SurveyMaxEntLiteParameters = new MaxEntLiteParameters((XmlElement)methodNodes.Item(0));
                        }
                        else
                        {
                            throw new ProcessingParametersException("Unknown deisotoping method");
                        }
                        break;
                    default:
                        throw new ProcessingParametersException("Too many deisotope nodes");
                }

                // Get the mass measure parameters, but only if it is default or transform.
                if (_surveyDeisoMethod == DEISO_TRANSFORM || _surveyDeisoMethod == DEISO_NONE)
                {
                    // Exactly one MASS_MEASURE is required for Transform or no deisotoping. With
                    // the other methods, any MASS_MEASURE present is ignored and
                    // SurveyMassMeasureParameters stays null.
                    XmlNodeList massMeasureNodes = surveyProcessNode.GetElementsByTagName("MASS_MEASURE");
                    if (massMeasureNodes.Count != 1)
                    {
                        throw new ProcessingParametersException("Wrong number of MASS_MEASURE nodes");
                    }
                    SurveyMassMeasureParameters = new MassMeasureParameters((XmlElement)massMeasureNodes.Item(0));
                }

                // Read daughter processing parameters.
                if (daughterProcessNode != null)
                {
                    // These daughter steps sit inside the survey block, so they run only when a
                    // survey LEVEL element was found. As with the survey, daughter CALIBRATE is
                    // optional and more than one is rejected.
                    XmlNodeList calNodes = daughterProcessNode.GetElementsByTagName("CALIBRATE");
                    if (calNodes.Count > 1)
                        throw new ProcessingParametersException("Wrong number of daughter CALIBRATE nodes");
                    else if (calNodes.Count == 1)
                        DaughterCalibrateParameters = new CalibrateParameters((XmlElement)calNodes.Item(0));
                }

                if (daughterProcessNode != null)
                {
                    XmlNodeList selectNodes = daughterProcessNode.GetElementsByTagName("SPECTRUM_SELECT");
                    // SPECTRUM_SELECT may be absent. When there is exactly one, a blank or missing
                    // SPECTRUM_FILTER keeps the default of 0, while " 12.5 " trims and parses to
                    // 12.5 under the invariant culture, whatever the machine's locale.
                    if (selectNodes.Count == 1)
                    {
                        XmlElement selectElem = (XmlElement)selectNodes.Item(0);
                        if (selectElem != null)
                        {
                            string filterPercentageString = selectElem.GetAttribute("SPECTRUM_FILTER").Trim();
                            if (!filterPercentageString.Equals(""))
                            {
                                // Non-numeric text throws FormatException.
                                _filterPercentage = double.Parse(filterPercentageString, System.Globalization.CultureInfo.InvariantCulture);
                            }
                        }
                    }
                    else if (selectNodes.Count > 1)
                    {
                        throw new ProcessingParametersException("Too many SPECTRUM_SELECT nodes");
                    }
                }

                if (daughterProcessNode != null)
                    deisoNodes = daughterProcessNode.GetElementsByTagName("DEISOTOPE");
                switch (deisoNodes.Count)
                {
                    case 0:
                        this._daughterDeisoMethod = DEISO_NONE;
                        break;
                    case 1:
                        XmlElement deisoNode = (XmlElement)deisoNodes.Item(0);
                        XmlNodeList methodNodes;
                        if (deisoNode != null)
                        {
                            // The exclude range is looked up inside the DEISOTOPE element before
                            // the method is checked, so it is read for any method. Zero or several
                            // matches are skipped without error.
                            XmlNodeList rangeNodes = deisoNode.GetElementsByTagName("EXCLUDE_MASS_RANGE");
                            if (rangeNodes.Count == 1)
                            {
                                DaughterExcludeMassRangeParameters = new ExcludeMassRangeParameters((XmlElement)rangeNodes.Item(0));
                            }
                        }
                        // The same METHOD rules as the survey level apply, with results written to
                        // the daughter members.
                        if (deisoNode != null && "Transform".Equals(deisoNode.GetAttribute("METHOD")))
                        {
                            this._daughterDeisoMethod = DEISO_TRANSFORM;
                        }
                        else if (deisoNode != null && "Maxent3".Equals(deisoNode.GetAttribute("METHOD")))
                        {
                            this._daughterDeisoMethod = DEISO_MAXENT3;
                            methodNodes = deisoNode.GetElementsByTagName("MAXENT3");
                            if (methodNodes.Count != 1)
                            {
                                throw new ProcessingParametersException("Wrong number of MAXENT3 nodes in deisotope");
                            }
                            DaughterMaxEnt3Parameters = new MaxEntThreeParameters((XmlElement)methodNodes.Item(0));
                        }
                        else if (deisoNode != null && "BayesSpray".Equals(deisoNode.GetAttribute("METHOD")))
                        {
                            this._daughterDeisoMethod = DEISO_BAYESSPRAY;
                            methodNodes = deisoNode.GetElementsByTagName("BAYESSPRAY");
                            if (methodNodes.Count != 1)
                            {
                                throw new ProcessingParametersException("Wrong number of BAYESSPRAY nodes in deisotope");
                            }
                            DaughterBayesSprayParameters = new BayesSprayParameters((XmlElement)methodNodes.Item(0));
                        }
                        else if (deisoNode != null && "MaxentLite".Equals(deisoNode.GetAttribute("METHOD")))
                        {
                            this._daughterDeisoMethod = DEISO_MAXENT_LITE;
                            methodNodes = deisoNode.GetElementsByTagName("MAXENT_LITE");
                            if (methodNodes.Count != 1)
                            {
                                throw new ProcessingParametersException("Wrong number of MAXENT_LITE nodes in deisotope");
                            }
                            DaughterMaxEntLiteParameters = new MaxEntLiteParameters((XmlElement)methodNodes.Item(0));
                        }
                        else
                        {
                            throw new ProcessingParametersException("Unknown deisotoping method");
                        }
                        break;
                    default:
                        throw new ProcessingParametersException("Too many deisotope nodes");
                }
            }

            // Get the mass measure parameters, but only if it is default or transform.
            if (this._daughterDeisoMethod == DEISO_TRANSFORM || this._daughterDeisoMethod == DEISO_NONE)
            {
                if (daughterProcessNode != null)
                {
                    // Daughter MASS_MEASURE is required only for Transform or no deisotoping. This
                    // check runs after the survey block, using whatever daughter method code the
                    // parse left.
                    XmlNodeList massMeasureNodes = daughterProcessNode.GetElementsByTagName("MASS_MEASURE");
                    if (massMeasureNodes.Count != 1)
                    {
                        throw new ProcessingParametersException("Wrong number of MASS_MEASURE nodes");
                    }
                    DaughterMassMeasureParameters = new MassMeasureParameters((XmlElement)massMeasureNodes.Item(0));
                }
            }
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Plain accessor with no range check. Any int is stored and later passed to the converters
        /// as the method code.
        /// </summary>
        public int SurveyDeisoMethod
        {
            get
            {
                return this._surveyDeisoMethod;
            }
            set
            {
                this._surveyDeisoMethod = value;
            }
        }

        public int DaughterDeisoMethod
        {
            get
            {
                return this._daughterDeisoMethod;
            }
            set
            {
                this._daughterDeisoMethod = value;
            }
        }

        /// <summary>
        /// No range check; the value set here is what the daughter outputs write as the peptide
        /// filter.
        /// </summary>
        public double FilterPercentage
        {
            get
            {
                return this._filterPercentage;
            }
            set
            {
                this._filterPercentage = value;
            }
        }

        /// <summary>
        /// Sets only id and name. No document is parsed and no raw data path is stored, so every
        /// parameter object stays null until it is set elsewhere.
        /// </summary>
        public MSMSParameters( string id, string name )
            : base( id, name )
        {
        }

        /// <summary>
        /// Writes survey processing as mzML with level index 0, in the order calibration (as TOF),
        /// deisotoping, then mass measure. All three deisotoping objects go to the converter
        /// together with the method code, and members left null by parsing are passed as null.
        /// </summary>
        public override string GetSurveyMzML()
        {
            System.Text.StringBuilder outString = new System.Text.StringBuilder();
            // The order is important to get the correct numbering of the processing nodes.
            outString.Append(
                MzMLParameterConverter.Convert(
                    0,
                    this.SurveyCalibrateParameters,
                    MzParameterConverter.TOF));

            outString.Append(
                MzMLParameterConverter.Convert(
                    0,
                    this.SurveyMaxEntLiteParameters,
                    this.SurveyMaxEnt3Parameters,
                    this.SurveyBayesSprayParameters,
                    this._surveyDeisoMethod));
            outString.Append(
                MzMLParameterConverter.Convert(
                    0, this.SurveyMassMeasureParameters));
            return outString.ToString();
        }

        /// <summary>
        /// Writes daughter settings in mzData form, with each fragment given strIndent. After the
        /// survey steps it adds exclude-mass-range settings and a "Peptide Filter" user parameter.
        /// The filter is formatted with the invariant culture, so 12.5 becomes "12.5" and an unset
        /// filter becomes "0".
        /// </summary>
        public override string GetDaughterMzDataXML( string strIndent )
        {
            System.Text.StringBuilder outString = new System.Text.StringBuilder();
            // The order is important to get the correct numbering of the processing nodes.
            outString.Append( MzParameterConverter.Convert( this.DaughterCalibrateParameters, strIndent, MzParameterConverter.TOF ) );
            outString.Append( MzParameterConverter.Convert( this.DaughterMaxEntLiteParameters, this.DaughterMaxEnt3Parameters, this.DaughterBayesSprayParameters, this.DaughterDeisoMethod, strIndent ) );
            outString.Append( MzParameterConverter.Convert( this.DaughterMassMeasureParameters, strIndent ) );
            outString.Append( MzParameterConverter.Convert( this.DaughterExcludeMassRangeParameters, strIndent ) );
            outString.Append( strIndent + MzDataConverter.getUserParam( "Peptide Filter", System.Convert.ToString( _filterPercentage, System.Globalization.CultureInfo.InvariantCulture ) ) + Tag.LINE_RETURN );
            return outString.ToString();
        }

        /// <summary>
        /// mzML counterpart of GetDaughterMzDataXML using level index 1. The filter is emitted
        /// through getPeptideFilter rather than as a user parameter line.
        /// </summary>
        public override string GetDaughterMzML()
        {
            System.Text.StringBuilder outString = new System.Text.StringBuilder();
            // The order is important to get the correct numbering of the processing nodes.
            outString.Append( MzMLParameterConverter.Convert( 1, this.DaughterCalibrateParameters, MzParameterConverter.TOF ) );
            outString.Append( MzMLParameterConverter.Convert( 1, this.DaughterMaxEntLiteParameters, this.DaughterMaxEnt3Parameters, this.DaughterBayesSprayParameters, this.DaughterDeisoMethod ) );
            outString.Append( MzMLParameterConverter.Convert( 1, this.DaughterMassMeasureParameters ) );
            outString.Append( MzMLParameterConverter.Convert( 1, this.DaughterExcludeMassRangeParameters ) );
            outString.Append( MzMLParameterConverter.getPeptideFilter( 1, this._filterPercentage ) );
            return outString.ToString();
        }

        /// <summary>
        /// Uses the same order as GetSurveyMzML: calibration (as TOF), deisotoping, then mass
        /// measure. It has no exclude range or filter because those belong only to the daughter
        /// level.
        /// </summary>
        public override string GetSurveyMzDataXML( string strIndent )
        {
            System.Text.StringBuilder outString = new System.Text.StringBuilder();
            // The order is important to get the correct numbering of the processing nodes.
            outString.Append( MzParameterConverter.Convert( this.SurveyCalibrateParameters, strIndent, MzParameterConverter.TOF ) );
            outString.Append( MzParameterConverter.Convert( this.SurveyMaxEntLiteParameters, this.SurveyMaxEnt3Parameters, this.SurveyBayesSprayParameters, this._surveyDeisoMethod, strIndent ) );
            outString.Append( MzParameterConverter.Convert( this.SurveyMassMeasureParameters, strIndent ) );
            return outString.ToString();
        }

        public override string ToXml()
        {
            return XmlAccessor.SerializeDataContract<MSMSParameters>( this );
        }

        /// <summary>
        /// Data-contract deserialization runs no constructor or field initializer. Members missing
        /// from the XML therefore come back as the type default (0 or null) rather than the
        /// initializer values.
        /// </summary>
        public static MSMSParameters FromXml( string xml )
        {
            return XmlAccessor.DeserializeDataContract<MSMSParameters>( xml );
        }

        #endregion Methods
    }
}
