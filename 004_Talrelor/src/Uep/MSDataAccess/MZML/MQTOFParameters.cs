/*
 * Holds processing settings for two levels, a survey level and a daughter level, and writes them
 * out as mzData and mzML parameter text. The XML-document constructor stores the raw-data path and
 * location, then ParseDocument checks node counts and fills each level's calibrate, deisotope,
 * mass-measure, combine (survey) and spectrum-select (daughter) settings, throwing
 * ProcessingParametersException on any count or method it rejects. Each level's deisotoping choice
 * is kept as an int code, which the parser uses to decide which MaxEnt3, MaxEntLite or BayesSpray
 * object to fill and which the four Get...Mz methods pass to the converters. ToXml and FromXml
 * round-trip the DataMember fields and properties through XML.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Text;
using System.Runtime.Serialization;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    /// <summary>
    /// Summary description for QTOFParameters.
    /// </summary>
    [DataContract]/**
     * 
     * Data contract atribute serializes the obj
     * Memebr is to serialize the object to define public and private members 
     **/
    public class MQTOFParameters : ProcessingParameters
    {
        /// <summary>
        /// Read only from the daughter level's SPECTRUM_SELECT SPECTRUM_FILTER attribute, and
        /// written out as the "Peptide Filter" value in both daughter outputs; stays 0 when nothing
        /// sets it.
        /// </summary>
        [DataMember]
        private double _filterPercentage;
        #region Survey function parameters

        /// <summary>
        /// The parser requires exactly one survey MASS_MEASURE when the survey deisotope method is
        /// Transform or none, and accepts zero or one with any other method.
        /// </summary>
        private MassMeasureParameters _surveyMassMeasureParameters;

        /// <summary>
        /// The DataMember attribute sits on the property, so serialization reads and writes this
        /// value through the getter and setter rather than the backing field.
        /// </summary>
        [DataMember]
        public MassMeasureParameters SurveyMassMeasureParameters
        {
            get { return this._surveyMassMeasureParameters; }
            set { this._surveyMassMeasureParameters = value; }
        }

        /// <summary>
        /// Left null by the parser when the survey level has no CALIBRATE element; the survey
        /// outputs convert it with the MALDI flag, not TOF.
        /// </summary>
        private CalibrateParameters _surveyCalibrateParameters;

        [DataMember]
        public CalibrateParameters SurveyCalibrateParameters
        {
            get { return this._surveyCalibrateParameters; }
            set { this._surveyCalibrateParameters = value; }
        }

        /// <summary>
        /// The parser fills this only when the survey DEISOTOPE METHOD is exactly "Maxent3", from
        /// the single MAXENT3 element inside that DEISOTOPE.
        /// </summary>
        private MaxEntThreeParameters _surveyMaxEnt3Parameters;

        [DataMember]
        public MaxEntThreeParameters SurveyMaxEnt3Parameters
        {
            get { return this._surveyMaxEnt3Parameters; }
            set { this._surveyMaxEnt3Parameters = value; }
        }

        /// <summary>
        /// Filled by the parser only for the "BayesSpray" survey method, from the single BAYESSPRAY
        /// element inside DEISOTOPE.
        /// </summary>
        private BayesSprayParameters _surveyBayesSprayParameters;

        [DataMember]
        public BayesSprayParameters SurveyBayesSprayParameters
        {
            get { return this._surveyBayesSprayParameters; }
            set { this._surveyBayesSprayParameters = value; }
        }

        /// <summary>
        /// Filled by the parser only for the "MaxentLite" survey method, from the single
        /// MAXENT_LITE element inside DEISOTOPE.
        /// </summary>
        private MaxEntLiteParameters _surveyMaxEntLiteParameters;

        [DataMember]
        public MaxEntLiteParameters SurveyMaxEntLiteParameters
        {
            get { return this._surveyMaxEntLiteParameters; }
            set { this._surveyMaxEntLiteParameters = value; }
        }

        /// <summary>
        /// Parsed only from the survey level and written last in both survey outputs; the daughter
        /// outputs never use it.
        /// </summary>
        private CombineParameters _combineParameters;

        //For survey spectra
        [DataMember]
        public CombineParameters CombineParameters
        {
            get { return this._combineParameters; }
            set { this._combineParameters = value; }
        }

        #endregion

        #region Daughter function parameters

        /// <summary>
        /// Unlike the survey level, a daughter MASS_MEASURE is read only when the daughter method
        /// is Transform or none; with any other method it is ignored even if present.
        /// </summary>
        private MassMeasureParameters _daughterMassMeasureParameters;

        [DataMember]
        public MassMeasureParameters DaughterMassMeasureParameters
        {
            get { return this._daughterMassMeasureParameters; }
            set { this._daughterMassMeasureParameters = value; }
        }

        /// <summary>
        /// Left null when the daughter level has no CALIBRATE; the daughter outputs convert it with
        /// the TOF flag.
        /// </summary>
        private CalibrateParameters _daughterCalibrateParameters;

        [DataMember]
        public CalibrateParameters DaughterCalibrateParameters
        {
            get { return this._daughterCalibrateParameters; }
            set { this._daughterCalibrateParameters = value; }
        }


        /// <summary>
        /// Filled only when the daughter DEISOTOPE METHOD is exactly "Maxent3".
        /// </summary>
        private MaxEntThreeParameters _daughterMaxEnt3Parameters;

        [DataMember]
        public MaxEntThreeParameters DaughterMaxEnt3Parameters
        {
            get { return this._daughterMaxEnt3Parameters; }
            set { this._daughterMaxEnt3Parameters = value; }
        }

        /// <summary>
        /// Filled only when the daughter DEISOTOPE METHOD is exactly "BayesSpray".
        /// </summary>
        private BayesSprayParameters _daughterBayesSprayParameters;

        [DataMember]
        public BayesSprayParameters DaughterBayesSprayParameters
        {
            get { return this._daughterBayesSprayParameters; }
            set { this._daughterBayesSprayParameters = value; }
        }

        /// <summary>
        /// Filled only when the daughter DEISOTOPE METHOD is exactly "MaxentLite".
        /// </summary>
        private MaxEntLiteParameters _daughterMaxEntLiteParameters;

        [DataMember]
        public MaxEntLiteParameters DaughterMaxEntLiteParameters
        {
            get { return this._daughterMaxEntLiteParameters; }
            set { this._daughterMaxEntLiteParameters = value; }
        }

        #endregion

        //Survey deiso method --> 0-> None, 1-> Transform, 2-> Maxent3, 3-> MaxentLite, 4-> BayesSpray
        [DataMember]
        private int _surveyDeisoMethod = DEISO_TRANSFORM;

        //Daughter deiso method --> 0-> None, 1-> Transform, 2-> Maxent3, 3-> MaxentLite, 4-> BayesSpray
        [DataMember]
        private int _daughterDeisoMethod = DEISO_NONE;

        /// <summary>
        /// Summary description for MQTOFParameter.
        /// </summary>
        public MQTOFParameters()
        {
        }

        /// <summary>
        /// Parameter constructor from XML document and vital params
        ///     In this constructor smoothing, centroiding and spectrum selection methods are set to default because they cannot be obtained from the parameter file
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="xmlProcDoc"></param>
        /// <param name="rawDataPath"></param>
        /// <param name="rawDataLocation"></param>
        public MQTOFParameters(string id, string name, XmlDocument xmlProcDoc, string rawDataPath, InetAddress rawDataLocation)
            : base(id, name)
        {
            // The raw-data path and location are kept in inherited fields; the parse below reads
            // nothing from them.
            this._rawDataPath = rawDataPath;
            this._rawDataLocation = rawDataLocation;
            // A malformed document makes ParseDocument throw, so the constructor fails rather than
            // returning a half-filled object.
            ParseDocument(xmlProcDoc);
        }

        /// <summary>
        /// Validates the document and fills the level settings in a fixed order: level split, then
        /// for each level calibrate, combine or spectrum select, deisotope, and mass measure. Mass
        /// measure comes last because whether it is required depends on the deisotope code set just
        /// before.
        /// </summary>
        private void ParseDocument(XmlDocument xmlProcDoc)
        {
            XmlNodeList nlist;
            #region <PROCESSING_PARAMETERS> nodes
            // GetElementsByTagName searches every descendant, so exactly one PROCESSING_PARAMETERS
            // element must exist anywhere in the document; nothing is read from it.
            nlist = xmlProcDoc.GetElementsByTagName("PROCESSING_PARAMETERS");

            if (nlist.Count != 1 )
            {
                throw new ProcessingParametersException(
                    "Wrong number of PROCESSING_PARAMETERS nodes");
            }
            #endregion

            // Also a whole-document search: exactly two LEVEL elements must exist, wherever they
            // are nested, and any other count throws.
            nlist = xmlProcDoc.GetElementsByTagName("LEVEL");
            if (nlist.Count != 2)
            {
                throw new ProcessingParametersException(
                    "Wrong number of LEVELs");
            }
            else
            {
                #region obtain levels
                XmlElement surveyElement, daughterElement;
                // Only the first LEVEL's trimmed FRAGMENTATION_LEVEL is tested. For attributes " 0
                // " and "1", the first is the survey; for "1" and "0", the second is. For any
                // first value other than "0", the second becomes the survey without its own
                // attribute being checked.
                if (((XmlElement)nlist.Item(0)).GetAttribute("FRAGMENTATION_LEVEL").Trim().Equals("0"))
                {
                    surveyElement = (XmlElement)nlist.Item(0);
                    daughterElement = (XmlElement)nlist.Item(1);
                }
                else
                {
                    surveyElement = (XmlElement)nlist.Item(1);
                    daughterElement = (XmlElement)nlist.Item(0);
                }
                #endregion obtain levels
                #region survey level
                if (surveyElement != null)
                {


                    #region Survey Calibrate
                    // This search covers all descendants of the survey LEVEL, so a CALIBRATE
                    // nested deeper still counts toward the limit of one. With none, the property
                    // keeps its previous value.
                    nlist = surveyElement.GetElementsByTagName("CALIBRATE");
                    if (nlist.Count > 1)
                    {
                        throw new ProcessingParametersException(
                            "Wrong number of CALIBRATE nodes");
                    }
                    else if (nlist.Count == 1)
                    {

                        SurveyCalibrateParameters = new CalibrateParameters((XmlElement)nlist.Item(0));
                    }
                    #endregion

                    #region Survey Combine
                    // Zero or one COMBINE is accepted; two or more anywhere under the survey level
                    // throw.
                    nlist = surveyElement.GetElementsByTagName("COMBINE");
                    if (nlist.Count > 1)
                    {
                        throw new ProcessingParametersException(
                            "Wrong number of COMBINE nodes");
                    }
                    else if (nlist.Count == 1)
                    {
                        this.CombineParameters = new CombineParameters((XmlElement)nlist.Item(0));
                    }
                    #endregion

                    #region Survey Deisotope
                    nlist = surveyElement.GetElementsByTagName("DEISOTOPE");
                    // Zero DEISOTOPE elements sets the method to none, one is decoded by its
                    // METHOD attribute, and two or more throw.
                    switch (nlist.Count)
                    {
                        case 0:
                            this._surveyDeisoMethod = DEISO_NONE;
                            break;
                        case 1:
                            {
                                // METHOD is compared exactly, case-sensitive and untrimmed.
                                // "transform" or " Transform" falls through to "Unknown
                                // deisotoping method", and so does a missing attribute, since
                                // GetAttribute then returns an empty string.
                                if ("Transform".Equals(((XmlElement)nlist.Item(0)).
                                    GetAttribute("METHOD")))
                                {
                                    _surveyDeisoMethod = DEISO_TRANSFORM;
                                }
                                else if ("Maxent3".Equals(((XmlElement)nlist.Item(0)).
                                    GetAttribute("METHOD")))
                                {
                                    _surveyDeisoMethod = DEISO_MAXENT3;
                                    // nlist is reused for the child search; nothing reads it again
                                    // until the MASS_MEASURE lookup below reassigns it. The method
                                    // code is set before the count check, but a throw abandons the
                                    // whole object anyway.
                                    nlist = ((XmlElement)nlist.Item(0)).
                                        GetElementsByTagName("MAXENT3");
                                    if (nlist.Count != 1)
                                    {
                                        throw new ProcessingParametersException(
                                        "Wrong number of MAXENT3 nodes in deisotope");
                                    }
                                    else
                                        SurveyMaxEnt3Parameters = new MaxEntThreeParameters((XmlElement)nlist.Item(0));
                                }
                                else if ("BayesSpray".Equals(((XmlElement)nlist.Item(0)).
                                    GetAttribute("METHOD")))
                                {
                                    _surveyDeisoMethod = DEISO_BAYESSPRAY;
                                    nlist = ((XmlElement)nlist.Item(0)).
                                        GetElementsByTagName("BAYESSPRAY");
                                    if (nlist.Count != 1)
                                    {
                                        throw new ProcessingParametersException(
                                        "Wrong number of BAYESSPRAY nodes in deisotope");
                                    }
                                    else
                                        SurveyBayesSprayParameters = new BayesSprayParameters((XmlElement)nlist.Item(0));
                                }
                                else if ("MaxentLite".Equals(((XmlElement)nlist.Item(0)).
                                    GetAttribute("METHOD")))
                                {
                                    _surveyDeisoMethod = DEISO_MAXENT_LITE;
                                    nlist = ((XmlElement)nlist.Item(0)).
                                        GetElementsByTagName("MAXENT_LITE");
                                    if (nlist.Count != 1)
                                    {
                                        throw new ProcessingParametersException(
                                            "Wrong number of MAXENT_LITE nodes in deisotope");
                                    }
                                    else
                                        SurveyMaxEntLiteParameters = new MaxEntLiteParameters((XmlElement)nlist.Item(0));
                                }

                                else
                                    throw new ProcessingParametersException("Unknown deisotoping method");
                            }
                            break;
                        default:
                            throw new ProcessingParametersException("Too many deisotope nodes");
                    }
                    #endregion Survey Deisotope

                    #region Survey mass measure
                    // Transform and none carry no settings object of their own, so a mass-measure
                    // element is mandatory for them. For example, METHOD="Transform" with no
                    // MASS_MEASURE throws.
                    if (_surveyDeisoMethod == DEISO_TRANSFORM || _surveyDeisoMethod == DEISO_NONE)
                    {
                        //then add mass meaure
                        nlist = surveyElement.GetElementsByTagName("MASS_MEASURE");
                        if (nlist.Count != 1)
                        {
                            throw new ProcessingParametersException(
                                "Wrong number of MASS_MEASURE nodes");
                        }
                        else
                        {
                            SurveyMassMeasureParameters = new MassMeasureParameters((XmlElement)nlist.Item(0));
                        }
                    }
                    else
                    {
                        nlist = surveyElement.GetElementsByTagName("MASS_MEASURE");
                        // With Maxent3, MaxentLite or BayesSpray, a single MASS_MEASURE is
                        // optional but still parsed. A missing one leaves the property unset.
                        if (nlist.Count == 1)	//NOW ALLOW this level of mass measure
                        {
                            SurveyMassMeasureParameters = new MassMeasureParameters((XmlElement)nlist.Item(0));
                        }
                        else if (nlist.Count > 1)
                        {
                            throw new ProcessingParametersException(
                                "Wrong number of MASS_MEASURE nodes");
                        }
                    }
                    #endregion Survey mass measure
                } //if (surveyElement != null)
                #endregion Survey level


                #region daughter level
                if (daughterElement != null)
                {

                    #region Daughter Calibrate

                    // Same zero-or-one rule as the survey CALIBRATE, searched under the daughter
                    // LEVEL only.
                    nlist = daughterElement.GetElementsByTagName("CALIBRATE");
                    if (nlist.Count > 1)
                    {
                        throw new ProcessingParametersException(
                            "Wrong number of daughter CALIBRATE nodes");
                    }
                    else if (nlist.Count == 1)
                    {

                        DaughterCalibrateParameters = new CalibrateParameters((XmlElement)nlist.Item(0));
                    }
                    #endregion

                    #region Spectrum Select

                    // A SPECTRUM_FILTER that is empty or missing leaves _filterPercentage at 0.
                    nlist = daughterElement.GetElementsByTagName("SPECTRUM_SELECT");
                    // Zero SPECTRUM_SELECT elements is allowed and leaves the percentage
                    // untouched; two or more throw.
                    if (nlist.Count == 1)
                    {
                        XmlElement spectrumElt = (XmlElement)nlist.Item(0);
                        // An XmlElement cast of a listed item is never null here, so this check
                        // only guards the attribute read.
                        if (spectrumElt != null)
                        {
                            string filterPer = spectrumElt.GetAttribute("SPECTRUM_FILTER").Trim();
                            if (!filterPer.Equals(""))
                            {
                                // Parsed with the invariant culture, so "12.5" gives 12.5 on any
                                // machine locale. Non-numeric text such as "abc" raises
                                // FormatException, not ProcessingParametersException.
                                this._filterPercentage = Double.Parse(filterPer, CultureInfo.InvariantCulture);
                            }
                        }
                    }
                    else if (nlist.Count > 1)
                    {
                        throw new ProcessingParametersException(
                            "Too many SPECTRUM_SELECT nodes");
                    }
                    #endregion

                    #region Daughter Deisotope
                    // The same four METHOD values as the survey branch, checked with if/else
                    // instead of a switch. Zero DEISOTOPE elements means none; more than one
                    // throws.
                    nlist = daughterElement.GetElementsByTagName("DEISOTOPE");
                    if (nlist.Count == 1)
                    {
                        if ("Transform".Equals(((XmlElement)nlist.Item(0)).
                            GetAttribute("METHOD")))
                        {
                            _daughterDeisoMethod = DEISO_TRANSFORM;
                        }
                        else if ("Maxent3".Equals(((XmlElement)nlist.Item(0)).
                            GetAttribute("METHOD")))
                        {
                            _daughterDeisoMethod = DEISO_MAXENT3;
                            nlist = ((XmlElement)nlist.Item(0)).
                                GetElementsByTagName("MAXENT3");
                            if (nlist.Count != 1)
                            {
                                throw new ProcessingParametersException(
                                "Wrong number of MAXENT3 nodes in deisotope");
                            }
                            else
                                DaughterMaxEnt3Parameters = new MaxEntThreeParameters((XmlElement)nlist.Item(0));
                        }
                        else if ("BayesSpray".Equals(((XmlElement)nlist.Item(0)).
                            GetAttribute("METHOD")))
                        {
                            _daughterDeisoMethod = DEISO_BAYESSPRAY;
                            nlist = ((XmlElement)nlist.Item(0)).
                                GetElementsByTagName("BAYESSPRAY");
                            if (nlist.Count != 1)
                            {
                                throw new ProcessingParametersException(
                                "Wrong number of BAYESSPRAY nodes in deisotope");
                            }
                            else
                                DaughterBayesSprayParameters = new BayesSprayParameters((XmlElement)nlist.Item(0));
                        }
                        else if ("MaxentLite".Equals(((XmlElement)nlist.Item(0)).
                            GetAttribute("METHOD")))
                        {
                            _daughterDeisoMethod = DEISO_MAXENT_LITE;
                            nlist = ((XmlElement)nlist.Item(0)).
                                GetElementsByTagName("MAXENT_LITE");
                            if (nlist.Count != 1)
                            {
                                throw new ProcessingParametersException(
                                    "Wrong number of MAXENT_LITE nodes in deisotope");
                            }
                            else
                                DaughterMaxEntLiteParameters = new MaxEntLiteParameters((XmlElement)nlist.Item(0));
                        }
                        else
                            throw new ProcessingParametersException("Unknown deisotoping method");
                    }
                    else if (nlist.Count == 0)
                    {
                        _daughterDeisoMethod = DEISO_NONE;
                    }
                    else
                    {
                        throw new ProcessingParametersException("Too many deisotope nodes");
                    }
                    #endregion Daughter Deisotope
                    #region Daughter mass measure
                    // No else branch: with Maxent3, MaxentLite or BayesSpray, daughter mass
                    // measure is neither required nor read.
                    if (_daughterDeisoMethod == DEISO_TRANSFORM || _daughterDeisoMethod == DEISO_NONE)
                    {
                        //then add mass measure
                        nlist = daughterElement.GetElementsByTagName("MASS_MEASURE");
                        if (nlist.Count != 1)
                        {
                            throw new ProcessingParametersException(
                                "Wrong number of MASS_MEASURE nodes");
                        }
                        else
                        {
                            DaughterMassMeasureParameters = new MassMeasureParameters((XmlElement)nlist.Item(0));
                        }
                    }

                    #endregion Daughter mass measure
                } //if (daughterElement != null)
                #endregion Daughter level
            }
        }
        /// <summary>
        /// Parameter constructor from id and name only
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        public MQTOFParameters(string id, string name)
            : base(id, name)
        {
        }
        /// <summary>
        /// Get the daugter related parameters in mzData format
        /// in the order of Daughter Calibrate --> Daughter deconvolution  --> Daughter Mass Defect --> PeptideFilter
        /// </summary>
        /// <param name="strIndent"></param>
        /// <returns></returns>
        public override string GetDaughterMzDataXML(string strIndent)
        {
            // Concatenates four fragments in the order calibrate, deconvolution, mass measure,
            // peptide filter, each built from the daughter settings and indented with strIndent.
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(MzParameterConverter.Convert(this.DaughterCalibrateParameters, strIndent, MzParameterConverter.TOF));
            // All three deconvolution settings objects go to the converter together with the
            // method code, which selects the one that applies; the others may be null.
            stringBuilder.Append(MzParameterConverter.Convert(this.DaughterMaxEntLiteParameters, this.DaughterMaxEnt3Parameters, this.DaughterBayesSprayParameters, this._daughterDeisoMethod, strIndent));
            stringBuilder.Append(MzParameterConverter.Convert(this.DaughterMassMeasureParameters, strIndent));
            // The filter is formatted with the invariant culture, so 12.5 prints as "12.5" rather
            // than "12,5" under a comma-decimal locale, and an unset filter prints "0".
            stringBuilder.Append(strIndent + MzDataConverter.getUserParam("Peptide Filter", Convert.ToString(this._filterPercentage, CultureInfo.InvariantCulture)) + Tag.LINE_RETURN);
            return stringBuilder.ToString();
        }
        /// <summary>
        /// Get Daughter function parameters as mzML element
        /// </summary>
        /// <returns></returns>
        public override string GetDaughterMzML()
        {
            // Builds the daughter mzML in the same four-step order as the mzData version. Every
            // converter call passes 1 as its first argument, where the survey version passes 0.
            StringBuilder mzML = new StringBuilder();
            //1. Calibrate
            mzML.Append(MzMLParameterConverter.Convert(1, this.DaughterCalibrateParameters, MzMLParameterConverter.TOF));

            //2. Deconvoltion
            mzML.Append(MzMLParameterConverter.Convert(1, this.DaughterMaxEntLiteParameters,
                    this.DaughterMaxEnt3Parameters, this.DaughterBayesSprayParameters, this._daughterDeisoMethod));

            //3. Mass Defect
            mzML.Append(MzMLParameterConverter.Convert(1, this.DaughterMassMeasureParameters));

            //4. peptide filter
            mzML.Append(MzMLParameterConverter.getPeptideFilter(1, this._filterPercentage));
            // The result is the four fragments joined with nothing added between them.
            return mzML.ToString();
        }

        /// <summary>
        /// Returns the raw survey code; compare it with the DEISO_ constants. It is a method, while
        /// the daughter code is exposed as a read-only property.
        /// </summary>
        public int GetSurveyDeisoMethod()
        {
            return this._surveyDeisoMethod;
        }

        /// <summary>
        /// Has no setter; only the parser, a direct field write or deserialization changes the
        /// daughter code.
        /// </summary>
        public int DaughterDeisoMethod
        {
            get { return _daughterDeisoMethod; }
        }
        /// <summary>
        /// Get the Survey related prameters in mzData format
        /// in the order of Survey Calibrate --> Survey deconvolution --> Survey Mass Defect -->  Combine
        /// </summary>
        /// <param name="strIndent"></param>
        /// <returns></returns>
        public override string GetSurveyMzDataXML(string strIndent)
        {
            // The survey mzData order is calibrate, deconvolution, mass measure, combine; there is
            // no peptide filter at this level.
            StringBuilder stringBuilder = new StringBuilder();
            // The survey calibrate is converted with the MALDI flag, while the daughter calibrate
            // uses TOF.
            stringBuilder.Append(MzParameterConverter.Convert(this.SurveyCalibrateParameters, strIndent, MzParameterConverter.MALDI));
            stringBuilder.Append(MzParameterConverter.Convert(this.SurveyMaxEntLiteParameters, this.SurveyMaxEnt3Parameters, this.SurveyBayesSprayParameters, this._surveyDeisoMethod, strIndent));
            stringBuilder.Append(MzParameterConverter.Convert(this.SurveyMassMeasureParameters, strIndent));
            // Combine settings exist only at the survey level, so they are appended here and
            // nowhere in the daughter output.
            stringBuilder.Append(MzParameterConverter.Convert(this.CombineParameters, strIndent));
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Get Survey function parameters as mzML element
        /// </summary>
        /// <returns></returns>
        public override string GetSurveyMzML()
        {
            // Mirrors GetSurveyMzDataXML in the same order, passing 0 as the first argument to
            // each converter call.
            StringBuilder mzML = new StringBuilder();
            //1. Calibrate
            mzML.Append(MzMLParameterConverter.Convert(0, this.SurveyCalibrateParameters, MzMLParameterConverter.MALDI));

            //2. Deconvoltion
            mzML.Append(MzMLParameterConverter.Convert(0, this.SurveyMaxEntLiteParameters,
                    this.SurveyMaxEnt3Parameters, this.SurveyBayesSprayParameters, this._surveyDeisoMethod));

            //3. Mass Defect
            mzML.Append(MzMLParameterConverter.Convert(0, this.SurveyMassMeasureParameters));

            //4. Combine 
            mzML.Append(MzMLParameterConverter.Convert(0, this.CombineParameters));
            // Returns the concatenated fragments with no separator added.
            return mzML.ToString();
        }

        public override string ToXml()
        {
            // Serializes through XmlAccessor. The DataMember members are the filter percentage,
            // both deisotope codes and every settings property; whatever the base class marks is
            // decided outside this class.
            return XmlAccessor.SerializeDataContract(this);
        }

        public static MQTOFParameters FromXml(string xml)
        {
            // Builds the object straight from serialized XML, so ParseDocument's node-count and
            // method checks do not run on this path.
            return XmlAccessor.DeserializeDataContract<MQTOFParameters>(xml);
        }

    }
}
