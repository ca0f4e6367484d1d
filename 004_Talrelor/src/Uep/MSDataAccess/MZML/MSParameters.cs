/*
 * Holds single-level (survey-only) processing settings, read from an XML processing document with
 * exactly one LEVEL element, and writes them as mzData or mzML processing fragments. ParseDocument
 * requires exactly one CALIBRATE and one COMBINE and reads an optional DEISOTOPE, whose METHOD
 * decides which deisotoping object is filled. It then reads MASS_MEASURE, which is required for
 * Transform or no deisotoping and optional otherwise. The survey output methods pass the parsed
 * objects to the converters in an order that differs between mzData and mzML, and the daughter
 * output methods throw. Public DataMember properties let the object round-trip through ToXml and
 * FromXml.
 */
using System.Xml;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    using System.Runtime.Serialization;
    [DataContract]
    public class MSParameters : ProcessingParameters
    {
        #region Data Members

        [DataMember]
        public MassMeasureParameters MassMeasureParameters { get; set; }
        [DataMember]
        public MaxEntThreeParameters MaxEnt3Parameters { get; set; }
        [DataMember]
        public BayesSprayParameters BayesSprayParameters { get; set; }
        [DataMember]
        public MaxEntLiteParameters MaxEntLiteParameters { get; set; }
        [DataMember]
        public CombineParameters CombineParameters { get; set; }
        [DataMember]
        public CalibrateParameters CalibrateParameters { get; set; }
        /// <summary>
        /// Deisotoping method code, one of the DEISO_ constants. Every constructor sets it to
        /// DEISO_NONE, but deserialization runs no constructor, so after FromXml it holds whatever
        /// the XML carried.
        /// </summary>
        [DataMember]
        public int DeisoMethod { get; set; }

        #endregion Data Members

        #region Constructors

        public MSParameters()
        {
            this.DeisoMethod = DEISO_NONE;
        }

        public MSParameters( string id, string name ) : base( id, name )
        {
            this.DeisoMethod = DEISO_NONE;
        }

        /// <summary>
        /// Stores the raw data location and parses the document. Malformed structure is thrown from
        /// ParseDocument as ProcessingParametersException.
        /// </summary>
        public MSParameters( string id, string name, XmlDocument xmlProcDoc, string rawDataPath, InetAddress rawDataLocation )
            : base( id, name )
        {
            _rawDataPath = rawDataPath;
            _rawDataLocation = rawDataLocation;

            this.DeisoMethod = DEISO_NONE;

            ParseDocument( xmlProcDoc );
        }

        private void ParseDocument( XmlDocument xmlProcDoc )
        {
            XmlNodeList processingParams = xmlProcDoc.GetElementsByTagName( "PROCESSING_PARAMETERS" );
            if( processingParams.Count != 1 )
                throw new ProcessingParametersException( "Wrong number of PROCESSING_PARAMETERS nodes" );

            XmlNodeList levelNodes = xmlProcDoc.GetElementsByTagName( "LEVEL" );
            // The whole document must hold exactly one LEVEL, so a two-level survey/daughter
            // document is rejected here.
            if( levelNodes == null || levelNodes.Count != 1 )
                throw new ProcessingParametersException( "Wrong number of LEVELs" );

            XmlElement levelElem = (XmlElement)levelNodes.Item( 0 ); // Only one level node.
            if( levelElem != null )
            {
                XmlNodeList calElemList = levelElem.GetElementsByTagName( "CALIBRATE" );
                // Unlike the two-level parameters, calibration and combining are mandatory here:
                // zero or several of either element rejects the document.
                if( calElemList.Count == 1 )
                    this.CalibrateParameters = new CalibrateParameters( (XmlElement)calElemList.Item( 0 ) );
                else
                    throw new ProcessingParametersException( "Wrong number of CALIBRATE nodes" );
            }

            if( levelElem != null )
            {
                XmlNodeList combElemList = levelElem.GetElementsByTagName( "COMBINE" );
                if( combElemList.Count == 1 )
                    this.CombineParameters = new CombineParameters( (XmlElement)combElemList.Item( 0 ) );
                else
                    throw new ProcessingParametersException( "Wrong number of COMBINE nodes" );
            }

            if( levelElem != null )
            {
                XmlNodeList deisoNodeList = levelElem.GetElementsByTagName( "DEISOTOPE" );
                switch( deisoNodeList.Count )
                {
                    case 0:
                        this.DeisoMethod = DEISO_NONE;
                        break;
                    case 1:
                        XmlElement deisoElem = (XmlElement)deisoNodeList.Item( 0 );
                        if( deisoElem == null )
                            throw new ProcessingParametersException( "Unknown deisotoping method" );
                        // METHOD must match exactly and case-sensitively. Each non-Transform
                        // method requires exactly one child element with its settings, and an
                        // unmatched or missing METHOD is rejected.
                        if( "Transform".Equals( deisoElem.GetAttribute( "METHOD" ) ) )
                        {
                            DeisoMethod = DEISO_TRANSFORM;
                        }
                        else if( "Maxent3".Equals( deisoElem.GetAttribute( "METHOD" ) ) )
                        {
                            this.DeisoMethod = DEISO_MAXENT3;
                            XmlNodeList subDeisoElemList = deisoElem.GetElementsByTagName( "MAXENT3" );
                            if( subDeisoElemList.Count != 1 )
                                throw new ProcessingParametersException( "Wrong number of MAXENT3 nodes in deisotope" );
                            this.MaxEnt3Parameters = new MaxEntThreeParameters( (XmlElement)subDeisoElemList.Item( 0 ) );
                        }
                        else if( "BayesSpray".Equals( deisoElem.GetAttribute( "METHOD" ) ) )
                        {
                            DeisoMethod = DEISO_BAYESSPRAY;
                            XmlNodeList subDeisoElemList = deisoElem.GetElementsByTagName( "BAYESSPRAY" );
                            if( subDeisoElemList.Count != 1 )
                                throw new ProcessingParametersException( "Wrong number of BAYESSPRAY nodes in deisotope" );
                            this.BayesSprayParameters = new BayesSprayParameters( (XmlElement)subDeisoElemList.Item( 0 ) );
                        }
                        else if( "MaxentLite".Equals( deisoElem.GetAttribute( "METHOD" ) ) )
                        {
                            DeisoMethod = DEISO_MAXENT_LITE;
                            XmlNodeList subDeisoElemList = deisoElem.GetElementsByTagName( "MAXENT_LITE" );
                            if( subDeisoElemList.Count != 1 )
                                throw new ProcessingParametersException( "Wrong number of MAXENT_LITE nodes in deisotope" );
                            this.MaxEntLiteParameters = new MaxEntLiteParameters( (XmlElement)subDeisoElemList.Item( 0 ) );
                        }
                        else
                        {
                            throw new ProcessingParametersException( "Unknown deisotoping method" );
                        }
                        break;
                    default:
                        throw new ProcessingParametersException( "Too many deisotope nodes" );
                }
            }

            // Transform or no deisotoping requires exactly one MASS_MEASURE descendant of the
            // level.
            if( DeisoMethod == DEISO_TRANSFORM || DeisoMethod == DEISO_NONE )
            {
                if( levelElem != null )
                {
                    XmlNodeList massElemList = levelElem.GetElementsByTagName( "MASS_MEASURE" );
                    if( massElemList.Count != 1 )
                        throw new ProcessingParametersException( "Wrong number of MASS_MEASURE nodes" );
                    this.MassMeasureParameters = new MassMeasureParameters( (XmlElement)massElemList.Item( 0 ) );
                }
            }
            else
            {
                // With Maxent3, BayesSpray or MaxentLite, MASS_MEASURE is optional: zero leaves
                // MassMeasureParameters null, one is read, and more than one is rejected.
                if( levelElem != null )
                {
                    XmlNodeList massElemList = levelElem.GetElementsByTagName( "MASS_MEASURE" );
                    if( massElemList.Count == 1 )
                        this.MassMeasureParameters = new MassMeasureParameters( (XmlElement)massElemList.Item( 0 ) );
                    else if( massElemList.Count > 1 )
                        throw new ProcessingParametersException( "Wrong number of MASS_MEASURE nodes" );
                }
            }
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// This type has only a survey level, so both daughter outputs throw
        /// UnsupportedOperationException instead of returning text.
        /// </summary>
        public override string GetDaughterMzDataXML( string strIndent )
        {
            throw new UnsupportedOperationException( "Not supported for MSParameters" );
        }

        public override string GetDaughterMzML()
        {
            throw new UnsupportedOperationException( "Not supported for MSParameters" );
        }

        public override string GetSurveyMzDataXML( string strIndent )
        {
            System.Text.StringBuilder outString = new System.Text.StringBuilder();
            // The order is important to get the correct numbering of the processing nodes.
            outString.Append( MzParameterConverter.Convert( this.CalibrateParameters, strIndent, MzParameterConverter.MALDI ) );
            outString.Append( MzParameterConverter.Convert( this.CombineParameters, strIndent ) );
            outString.Append( MzParameterConverter.Convert( this.MaxEntLiteParameters, this.MaxEnt3Parameters, this.BayesSprayParameters, DeisoMethod, strIndent ) );
            outString.Append( MzParameterConverter.Convert( this.MassMeasureParameters, strIndent ) );
            return outString.ToString();
        }

        public override string GetSurveyMzML()
        {
            System.Text.StringBuilder outString = new System.Text.StringBuilder();
            // The order is important to get the correct numbering of the processing nodes.
            outString.Append( MzMLParameterConverter.Convert( 0, this.CombineParameters ) );
            outString.Append( MzMLParameterConverter.Convert( 0, this.MaxEntLiteParameters, this.MaxEnt3Parameters, this.BayesSprayParameters, DeisoMethod ) );
            outString.Append( MzMLParameterConverter.Convert( 0, this.MassMeasureParameters ) );
            // In mzML calibration comes last, after mass measure, unlike the mzData order, and
            // takes MALDI where the two-level class passes TOF.
            outString.Append( MzMLParameterConverter.Convert( 0, this.CalibrateParameters, MzMLParameterConverter.MALDI ) );
            return outString.ToString();
        }

        public override string ToXml()
        {
            return XmlAccessor.SerializeDataContract<MSParameters>( this );
        }

        public static MSParameters FromXml( string xml )
        {
            // Deserialization bypasses the constructors, so a DeisoMethod absent from the XML
            // comes back as the int default rather than being set to DEISO_NONE.
            return XmlAccessor.DeserializeDataContract<MSParameters>( xml );
        }

        #endregion Methods
    }
}
