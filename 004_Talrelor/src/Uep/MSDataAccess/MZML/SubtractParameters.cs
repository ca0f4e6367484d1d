using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    /// <summary>
    /// Background subtraction: a polynomial of the given order fitted below the given percentage
    /// of the data, subtracted normally or adaptively, or no subtraction.
    /// </summary>
    [DataContract]
    public class SubtractParameters
    {
        /// <summary>
        /// Values stored in subType.
        /// </summary>
        public static class SubtractType
        {
            public const int NONE = 0;
            public const int NORMAL = 1;
            public const int ADAPTIVE = 2;
        }

        private static double PERCENT_BELOW_DEF = 40;
        private static int ORDER_DEF = 1;

        [DataMember]
        private int subType = SubtractType.NONE;

        [DataMember]
        private double percentBelow = PERCENT_BELOW_DEF;

        [DataMember]
        private int order = ORDER_DEF;

        public SubtractParameters()
        {
        }

        /// <summary>
        /// TYPE "Normal" or "Adaptive" (any case) needs BELOW_CURVE and POLYNOMIAL_ORDER; any other
        /// TYPE means no subtraction.
        /// </summary>
        public SubtractParameters(XmlElement subtractElt)
        {
            string type = subtractElt.GetAttribute("TYPE").Trim();
            if (type.Equals("Normal", StringComparison.InvariantCultureIgnoreCase))
            {
                subType = SubtractType.NORMAL;
            }
            else if (type.Equals("Adaptive", StringComparison.InvariantCultureIgnoreCase))
            {
                subType = SubtractType.ADAPTIVE;
            }
            if (subType != SubtractType.NONE)
            {
                percentBelow = double.Parse(subtractElt.GetAttribute("BELOW_CURVE").Trim(), CultureInfo.InvariantCulture);
                order = int.Parse(subtractElt.GetAttribute("POLYNOMIAL_ORDER").Trim());
            }
        }

        /// <summary>
        /// The BACKGROUND_SUBTRACT element under a deisotoping element, or null when it has none;
        /// more than one throws.
        /// </summary>
        internal static SubtractParameters ReadOptional(XmlElement parentElt)
        {
            var subtractNodes = parentElt.GetElementsByTagName("BACKGROUND_SUBTRACT");
            if (subtractNodes.Count > 1)
            {
                throw new ProcessingParametersException("Too many subtract nodes");
            }
            return subtractNodes.Count == 1 ? new SubtractParameters((XmlElement)subtractNodes.Item(0)) : null;
        }

        public int SubType
        {
            get { return subType; }
            set { subType = value; }
        }

        public double PercentBelow
        {
            get { return percentBelow; }
            set { percentBelow = value; }
        }

        public int Order
        {
            get { return order; }
            set { order = value; }
        }
    }
}
