using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    /// <summary>
    /// The 3D selection settings (SELECT_3D), kept as the element's attribute names and values so
    /// that they travel with the parameter set.
    /// </summary>
    [DataContract]
    public class ThreeDimParameters
    {
        [DataMember]
        private Dictionary<string, string> settings = new Dictionary<string, string>();

        public ThreeDimParameters()
        {
        }

        public ThreeDimParameters(XmlElement select3DElt)
        {
            foreach (XmlAttribute attribute in select3DElt.Attributes)
            {
                settings[attribute.Name] = attribute.Value;
            }
        }
    }
}
