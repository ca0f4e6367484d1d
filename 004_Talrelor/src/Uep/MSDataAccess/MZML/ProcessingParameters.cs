/*
 * Abstract base for processing-parameter sets: it holds the raw-data path and location, instrument
 * mode, name, id and an XML string, each marked as a data-contract member. The KnownType
 * attributes let DataContractSerializer handle instances of the listed subclasses through a
 * base-typed reference. Subclasses supply survey and daughter output both as mzData XML, taking an
 * indent string, and as mzML, plus a ToXml form.
 */
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace Talrelor.Uep.MSDataAccess.MZML
{ 
	/// <summary>
	/// Base class for all MZML Processing Methods
	/// </summary>
	[DataContract]	
	[KnownType(typeof(ESShotParameters))]
	[KnownType(typeof(MSParameters))]
	[KnownType(typeof(IntactProteinParameters))]
	[KnownType(typeof(Apex3DParameters))]
	[KnownType(typeof(MaldiPSDParameters))]
	[KnownType(typeof(MQTOFParameters))]
	[KnownType(typeof(MSMSParameters))]
	[KnownType(typeof(ESMSParameters))]
	public abstract class ProcessingParameters
	{
        /// <summary>
        /// Integer codes for deisotoping choices; no member of this class reads them.
        /// </summary>
        public const int DEISO_NONE = 0;
        public const int DEISO_TRANSFORM = 1;
        public const int DEISO_MAXENT3 = 2;
        public const int DEISO_MAXENT_LITE = 3;
        public const int DEISO_BAYESSPRAY = 4;
		[DataMember]
		protected string _rawDataPath = null;
		[DataMember]
		protected InetAddress _rawDataLocation = null;
		[DataMember]
		private string _instrumentMode;
		[DataMember]
		protected string _name;
        [DataMember]
        private string _id;
        [DataMember]
        private string _xmlString;

		/// <summary>
		/// Instrument-mode labels; InstrumentMode is a free string and is not checked against
		/// these.
		/// </summary>
		public static string MALDI_MS = "Maldi-MS";
		public static string MALDI_QTOF_MS = "Maldi-QTOF-MS";
        public static string MALDI_QTOF_MSMS = "Maldi-QTOF-MSMS" ;
		public static string DDA = "QTOF-MSMS";
		public static string E_MS = "Electrospray-MS";
		public static string MS_E = "Electrospray-Shotgun";
		public static string MALDI_PSD = "Maldi-PSD";
		public static string INTACT_PROTEIN = "Intact-Protein";

        /// <summary>
        /// Internal constructors mean only types in this assembly can derive from the class.
        /// </summary>
        internal ProcessingParameters()
		{
		}

		/// <summary>
		/// Sets Id and Name through their properties; every other field keeps its default until
		/// assigned.
		/// </summary>
		internal ProcessingParameters(string id, string name)
		{
			Id = id;
			Name = name;
		}        
        public string InstrumentMode
        {
            get { return _instrumentMode; }
            set { _instrumentMode = value; }
        }

		public string Id
		{
			get { return _id; }
			set { _id = value; }
		}

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

		public string XmlString
		{
			get { return _xmlString; }
			set { _xmlString = value; }
		}

		/// <summary>
		/// Same value as the InstrumentMode getter, but callable only inside the assembly.
		/// </summary>
		internal string GetInstrumentMode()
		{
			return _instrumentMode;
		}

		public abstract string GetDaughterMzDataXML(string strIndent);

		public abstract string GetDaughterMzML();

		public abstract string GetSurveyMzDataXML(string strIndent);

		public abstract string GetSurveyMzML();

		public abstract string ToXml();
	}
}
