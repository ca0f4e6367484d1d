/*
 * Holds MaxEnt 3 settings, filled through setters or from an XML element, and persisted through
 * the DataMember private fields. MzParameterConverter writes them when MaxEnt3 is the deisotoping
 * method, followed by this object's own background subtraction block.
 */
using System.Runtime.Serialization;
using System.Xml;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    /// <summary>
    /// MaxEnt 3 deisotoping: ensemble size, iterations per member, data compression and an
    /// optional background subtraction.
    /// </summary>
    [DataContract]
    public class MaxEntThreeParameters
    {
        [DataMember]
        private SubtractParameters subtractParameters = null;

        [DataMember]
        private bool compressData = false;

        [DataMember]
        private int iterations;

        [DataMember]
        private int ensembles;

        public MaxEntThreeParameters()
        {
        }

        /// <summary>
        /// Reads a MAXENT3 element; the two counts are required, COMPRESS_DATA is optional.
        /// </summary>
        public MaxEntThreeParameters(XmlElement maxEntElt)
        {
            subtractParameters = SubtractParameters.ReadOptional(maxEntElt);
            // Both counts are required: a missing attribute gives an empty string, and int.Parse
            // throws FormatException on it.
            iterations = int.Parse(maxEntElt.GetAttribute("ITS_PER_ENSEMBLE_MEMBER").Trim());
            ensembles = int.Parse(maxEntElt.GetAttribute("NUMBER_OF_ENSEMBLE_MEMBERS").Trim());
            string compress = maxEntElt.GetAttribute("COMPRESS_DATA").Trim();
            // A blank or missing COMPRESS_DATA keeps the default false. Any other text must parse
            // as a bool or the constructor throws.
            if (compress.Length > 0)
            {
                compressData = bool.Parse(compress);
            }
        }

        public SubtractParameters SubtractParameters
        {
            get { return subtractParameters; }
            set { subtractParameters = value; }
        }

        public bool CompressData
        {
            get { return compressData; }
            set { compressData = value; }
        }

        public int Iterations
        {
            get { return iterations; }
            set { iterations = value; }
        }

        public int Ensembles
        {
            get { return ensembles; }
            set { ensembles = value; }
        }
    }
}
