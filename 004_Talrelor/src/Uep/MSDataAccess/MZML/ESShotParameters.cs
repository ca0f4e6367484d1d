using System;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Talrelor.Uep.MSDataAccess.MZML;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    /// <summary>
    /// Xml data contract for processing parameters set
    ///<!DOCTYPE ESSHOT_PARAMETERS [
    ///	<!ELEMENT ESSHOT_PARAMETERS (LEVEL+)>
    ///	<!ELEMENT LEVEL (CALIBRATE,CALIBRATE,DEISOTOPE, DEISOTOPE, CHROMATOGRAM, SELECT_3D?)>
    ///	<!ELEMENT CALIBRATE (FUNCTIONS)>
    ///	<!ELEMENT DEISOTOPE ANY>
    ///	<!ELEMENT FUNCTIONS (FUNCTION)+>
    ///	<!ELEMENT FUNCTION (SETTINGS,MAP)>
    ///	<!ELEMENT SETTINGS EMPTY>
    ///	<!ELEMENT MAP (POINT)+>
    ///	<!ELEMENT POINT EMPTY>
    ///	<!ELEMENT CHROMATOGRAM (BEGIN_TIME,END_TIME)>
    ///	<!ELEMENT BEGIN_TIME EMPTY>
    ///	<!ELEMENT END_TIME EMPTY>
    ///	<!ELEMENT MAXENT_LITE EMPTY>
    ///<!ELEMENT SELECT_3D EMPTY>
    ///<!ATTLIST ESSHOT_PARAMETERS VERSION #FIXED 	"1.3">
    ///<!ATTLIST LEVEL MSLEVEL CDATA 	#REQUIRED> 
    ///<!ATTLIST CALIBRATE METHOD (TOF) #REQUIRED>
    ///<!ATTLIST FUNCTIONS COUNT CDATA 	#FIXED "2">
    ///<!ATTLIST DEISOTOPE METHOD #FIXED "MaxentLite">
    ///<!ATTLIST DEISOTOPE LEVEL (1|2) #REQUIRED>
    ///<!ATTLIST FUNCTION INDEX (1|2) #REQUIRED>
    ///<!ATTLIST SETTINGS X_CORRECTION CDATA #REQUIRED>
    ///<!ATTLIST SETTINGS FUNCTIONS CDATA #REQUIRED>
    ///<!ATTLIST SETTINGS FLIGHT_TIME CDATA #REQUIRED>
    ///<!ATTLIST MAP COUNT CDATA #REQUIRED>
    ///<!ATTLIST POINT PEAK CDATA #REQUIRED>
    ///<!ATTLIST POINT EXACT_MASS CDATA #REQUIRED>
    ///<!ATTLIST CHROMATOGRAM WINDOW_TYPE (FIXED|AUTO_MANUAL) #REQUIRED>
    ///<!ATTLIST CHROMATOGRAM WINDOW_VALUE CDATA #REQUIRED>
    ///<!ATTLIST CHROMATOGRAM WINDOW_UNITS (Daltons|Percent) #REQUIRED>
    ///<!ATTLIST BEGIN_TIME TYPE (AUTOMATIC|MANUAL) #REQUIRED>
    ///<!ATTLIST BEGIN_TIME VALUE CDATA #REQUIRED>
    ///<!ATTLIST END_TIME TYPE (AUTOMATIC|MANUAL) #REQUIRED>
    ///<!ATTLIST END_TIME VALUE CDATA #REQUIRED>
    ///<!ATTLIST MAXENT_LITE THRESHOLD CDATA #REQUIRED>
    ///<!ATTLIST MAXENT_LITE MIN_CHARGE CDATA #IMPLIED>
    ///<!ATTLIST MAXENT_LITE MAX_CHARGE CDATA #IMPLIED>
    ///<!ATTLIST SELECT_3D DRIFT_TYPE CDATA #FIXED "auto">
    ///]>
    /// </summary>
    [DataContract()]
    public class ESShotParameters : ProcessingParameters
    {
        #region Variables
        /// <summary>
        /// Survey (low energy) and high energy levels each keep their own deisotoping and
        /// calibration settings; the HE set feeds daughter output and the survey set feeds survey
        /// output.
        /// </summary>
        [DataMemberAttribute]
        public MaxEntLiteParameters mMaxEntLiteSurveyParameters { get; set; }
        [DataMemberAttribute]
        public MaxEntLiteParameters mMaxEntLiteHEParameters { get; set; }

        [DataMemberAttribute]
        public CalibrateParameters mLECalibrateParameters { get; set; }
        [DataMemberAttribute]
        public CalibrateParameters mHECalibrateParameters { get; set; }

        [DataMemberAttribute]
        public ChromatogramParameters mChromatogramParameters { get; set; }

        /// <summary>
        /// Both deisotope methods default to 3, the same code ESMSParameters uses for MaxentLite,
        /// and stay that way unless set through the properties or deserialization.
        /// </summary>
        [DataMemberAttribute]
        private Int32 mLEDeisoMethod = DEISO_MAXENT_LITE;
        [DataMemberAttribute]
        public ThreeDimParameters mThreeDimParameters { get; set; }

        [DataMemberAttribute]
        private Int32 mHEDeisoMethod = DEISO_MAXENT_LITE;
        [DataMemberAttribute]
        public CombineParameters mCombineHEParameters { get; set; }

        public Int32 LEDeisoMethod
        {
            get { return this.mLEDeisoMethod; }
            set { this.mLEDeisoMethod = value; }
        }

        public Int32 HEDeisoMethod
        {
            get { return this.mHEDeisoMethod; }
            set { this.mHEDeisoMethod = value; }
        }
        #endregion

		public ESShotParameters()
			: base()
		{
        }

        /// <summary>
        /// The document, path and location arguments are ignored; all members stay unset until
        /// assigned or restored with FromXml.
        /// </summary>
        public ESShotParameters(String id, String name, XmlDocument xmlProcDoc, String rawDataPath, InetAddress rawDataLocation)
            : base(id, name)
        {
        }

        public ESShotParameters(String id, String name)
            : base(id, name)
        {
        }

        /// <summary>
        /// Requires mHECalibrateParameters and mMaxEntLiteHEParameters to be assigned; it writes no
        /// chromatogram settings and no minimum charge, unlike the survey output.
        /// </summary>
        public override String GetDaughterMzDataXML(String strIndent)
        {
            /* Similar to survey XML, but without matalyzer chromatogram params*/
            StringBuilder xmlSb = new StringBuilder();
            xmlSb.Append(MzParameterConverter.Convert(this.mHECalibrateParameters, strIndent, MzParameterConverter.TOF));
            xmlSb.Append(strIndent + MzDataConverter.getUserParam("Deisotope Method",
                                                    "MaxentLite") + Tag.LINE_RETURN);
            xmlSb.Append(strIndent + MzDataConverter.getUserParam("MaxentLite Threshold",
                                                        Convert.ToString(this.mMaxEntLiteHEParameters.Threshold, CultureInfo.InvariantCulture)) + Tag.LINE_RETURN);
            xmlSb.Append(strIndent + MzDataConverter.getUserParam("MaxentLite Maximum Charges",
                                                        Convert.ToString(this.mMaxEntLiteHEParameters.MaximumCharges)) + Tag.LINE_RETURN);
			xmlSb.Append(MzParameterConverter.Convert(this.mMaxEntLiteHEParameters.SubtractParameters, strIndent));
            return xmlSb.ToString();
        }

        public override String GetDaughterMzML()
        {
			return null;
		}

        /// <summary>
        /// Requires the chromatogram, LE calibration and survey MaxentLite members to be set. The
        /// order is chromatogram, calibration, deisotope method, threshold, min and max charges,
        /// then subtraction settings.
        /// </summary>
        public override String GetSurveyMzDataXML(String strIndent)
        {
            StringBuilder xmlSb = new StringBuilder();

            xmlSb.Append(MzParameterConverter.Convert(this.mChromatogramParameters, strIndent));

            xmlSb.Append(MzParameterConverter.Convert(this.mLECalibrateParameters, strIndent, MzParameterConverter.TOF));
            xmlSb.Append(strIndent + MzDataConverter.getUserParam("Deisotope Method",
                                                                  "MaxentLite") + Tag.LINE_RETURN);
            xmlSb.Append(strIndent + MzDataConverter.getUserParam("MaxentLite Threshold",
                                                                  Convert.ToString(this.mMaxEntLiteSurveyParameters.Threshold, CultureInfo.InvariantCulture)) + Tag.LINE_RETURN);
            xmlSb.Append(strIndent + MzDataConverter.getUserParam("MaxentLite Minimum Charges",
                                                        Convert.ToString(this.mMaxEntLiteSurveyParameters.MinimumCharges)) + Tag.LINE_RETURN);
            xmlSb.Append(strIndent + MzDataConverter.getUserParam("MaxentLite Maximum Charges",
                                                        Convert.ToString(this.mMaxEntLiteSurveyParameters.MaximumCharges)) + Tag.LINE_RETURN);
            xmlSb.Append(MzParameterConverter.Convert(this.mMaxEntLiteSurveyParameters.SubtractParameters, strIndent));
            return xmlSb.ToString();
        }

        public override String GetSurveyMzML()
        {
			return null;
		}

        public override String ToXml()
        {
            // The private deisotope method fields are data members, so they survive a round trip
            // with FromXml.
            return XmlAccessor.SerializeDataContract<ESShotParameters>(this);
        }

        public static ESShotParameters FromXml(String xml)
        {
            return XmlAccessor.DeserializeDataContract<ESShotParameters>(xml);
        }
    }
}
