using System;
using System.Runtime.Serialization;
using System.Xml;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    /// <summary>
    /// Spectrum smoothing: method, number of passes and window width.
    /// </summary>
    [DataContract]
    public class SmoothParameters
    {
        /// <summary>
        /// Values stored in type.
        /// </summary>
        public static class SmoothType
        {
            public const int MEAN = 1;
            public const int SAVITZKY = 2;
        }

        private static int ITERATIONS_DEF = 2;
        private static int WIDTH_DEF = 3;

        [DataMember]
        private int type = SmoothType.SAVITZKY;

        [DataMember]
        private int iterations = ITERATIONS_DEF;

        [DataMember]
        private int width = WIDTH_DEF;

        public SmoothParameters()
        {
        }

        /// <summary>
        /// METHOD "Mean" (any case) selects the mean smooth, anything else Savitzky-Golay; NUMBER
        /// and WINDOW are required.
        /// </summary>
        public SmoothParameters(XmlElement smoothElt)
        {
            if (smoothElt.GetAttribute("METHOD").Trim().Equals("Mean", StringComparison.InvariantCultureIgnoreCase))
            {
                type = SmoothType.MEAN;
            }
            iterations = int.Parse(smoothElt.GetAttribute("NUMBER").Trim());
            width = int.Parse(smoothElt.GetAttribute("WINDOW").Trim());
        }

        public int Type
        {
            get { return type; }
            set { type = value; }
        }

        public int Iterations
        {
            get { return iterations; }
            set { iterations = value; }
        }

        public int Width
        {
            get { return width; }
            set { width = value; }
        }
    }
}
