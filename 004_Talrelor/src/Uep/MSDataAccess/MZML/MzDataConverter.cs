using System;
using System.Security;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    /// <summary>
    /// Line end used between the elements of generated mzData and mzML text.
    /// </summary>
    internal static class Tag
    {
        public static readonly string LINE_RETURN = Environment.NewLine;
    }

    /// <summary>
    /// Builds userParam elements of mzData and mzML output; names and values are escaped for an
    /// attribute.
    /// </summary>
    internal static class MzDataConverter
    {
        public static string getUserParam(string name, string value)
        {
            return "<userParam name=\"" + SecurityElement.Escape(name) + "\" value=\"" + SecurityElement.Escape(value) + "\"/>";
        }

        public static string getUserParam(string name, string type, string value)
        {
            return "<userParam name=\"" + SecurityElement.Escape(name) + "\" type=\"" + SecurityElement.Escape(type) + "\" value=\"" + SecurityElement.Escape(value) + "\"/>";
        }
    }
}
