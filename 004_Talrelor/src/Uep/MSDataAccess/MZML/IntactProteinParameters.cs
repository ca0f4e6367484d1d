/*
 * Holds three parameter objects for intact-protein processing (MaxEntOneParameters plus
 * deconvolution input and output settings) and round-trips them through XML with data-contract
 * serialization in ToXml and FromXml. It produces no mzData or mzML parameter text. Its overrides
 * of those methods either throw, return null or return an empty string, so the three properties
 * only travel through XML.
 */
using System;
using System.Xml;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    [System.Runtime.Serialization.DataContractAttribute]
    public class IntactProteinParameters : ProcessingParameters
    {
        #region Membership data
        /// <summary>
        /// Null until set through its property or by deserialization. None of the constructors in
        /// this class assign any of the three fields.
        /// </summary>
        private MaxEntOneParameters maxEntParameters;

        private ProtDeconvInputParameters inputParams;

        private ProtDeconvOutputParameters outputParams;
        #endregion

        #region Constructor

        public IntactProteinParameters() : base()
        {
        }
        #endregion

        #region Public

        [System.Runtime.Serialization.DataMemberAttribute]
        public MaxEntOneParameters MaxEntParameters
        {
            get
            {
                return this.maxEntParameters;
            }
            set
            {
                this.maxEntParameters = value;
            }
        }


        [System.Runtime.Serialization.DataMemberAttribute]
        public ProtDeconvInputParameters InputParams
        {
            get
            {
                return this.inputParams;
            }
            set
            {
                this.inputParams = value;
            }
        }


        [System.Runtime.Serialization.DataMemberAttribute]
        public ProtDeconvOutputParameters OutputParams
        {
            get
            {
                return this.outputParams;
            }
            set
            {
                this.outputParams = value;
            }
        }
        #endregion

        #region Constructor

        public IntactProteinParameters(string id, String name, XmlDocument xmlProcDoc, string rawDataPath, InetAddress rawDataLocation) : base(id, name)
        {
        }

        public IntactProteinParameters(string id, String name) : base(id, name) { }

        #endregion Constructor


        #region Override


        /// <summary>
        /// A caller asking for daughter mzData text gets an exception. The daughter and survey mzML
        /// methods return null, and the survey mzData method returns an empty string, so callers
        /// must cope with all three outcomes.
        /// </summary>
        public override string GetDaughterMzDataXML(string strIndent)
        {
            throw new UnsupportedOperationException("Not supported for MSParameters");
        }

        public override string GetDaughterMzML()
        {
            return null;
        }

        public override string GetSurveyMzDataXML(string strIndent)
        {
            return "";
        }

        /// <summary>
        /// Writes members marked DataMember: the three properties here plus any the base class
        /// marks.
        /// </summary>
        public override string ToXml()
        {
            return XmlAccessor.SerializeDataContract(this);
        }

        /// <summary>
        /// Returns a new instance built from the XML rather than filling an existing one.
        /// </summary>
        public static IntactProteinParameters FromXml(string xml)
        {
            return XmlAccessor.DeserializeDataContract<IntactProteinParameters>(xml);
        }

        public override string GetSurveyMzML()
        {
            return null;
        }


        #endregion
    }
}
