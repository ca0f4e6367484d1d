/*
 * Builds ProcessingParameters objects, either by parsing a processing-parameters XML string or by
 * creating default ones for an instrument mode. Both parsing overloads end in the four-argument
 * ParseProcXML. The one-argument form takes the raw data name and location from the root element's
 * attributes, the three-argument form takes them from the caller, and each parses the string once
 * and passes the XmlDocument on. The core method validates the document, derives the title, id and
 * data path, then picks a concrete subclass from the INSTRUMENT_MODE string. Create uses the same
 * mode dispatch with the id-and-name constructors.
 */
using System;
using System.Xml;
using Talrelor.Uep.MSDataAccess.Utils;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    public static class ProcessingParametersFactory
    {
        /// <summary>
        /// A load failure is wrapped in ProcessingParametersException with the original as inner
        /// exception. A failure building the InetAddress from RAW_DATA_LOCATION is wrapped the same
        /// way.
        /// </summary>
        public static ProcessingParameters ParseProcXML(string strXMLProcParams)
        {
            var xdoc = new XmlDocument();
            try
            {
                xdoc.LoadXml(strXMLProcParams);
            }
            catch (Exception e)
            {
                throw new ProcessingParametersException("Error parsing processing parameters XML", e);
            }

            var docElt = xdoc.DocumentElement;
            // MS_DATA_NAME goes through StringUtils.decodeString before it is used as the raw data
            // path.
            var msDataName = StringUtils.decodeString(docElt.GetAttribute("MS_DATA_NAME"));
            var rawDataLoc = docElt.GetAttribute("RAW_DATA_LOCATION");
            InetAddress rawDataLocation = null;
            try
            {
                rawDataLocation = InetAddress.GetByName(rawDataLoc);
            }
            catch (Exception e)
            {
                throw new ProcessingParametersException("Unable to instantiate InetAddress for " + rawDataLoc, e);
            }

            // The already parsed document is passed on, so the core overload does not load the
            // string a second time.
            return ParseProcXML(strXMLProcParams, msDataName, rawDataLocation, xdoc);
        }

        /// <summary>
        /// Unlike the one-argument overload, this one lets XML errors from LoadXml propagate as
        /// XmlException without wrapping.
        /// </summary>
        public static ProcessingParameters ParseProcXML(string strXMLProcParams, string rawDataPath, InetAddress rawDataLocation)
        {
            ProcessingParameters procParams = null;
            var doc = new XmlDocument();
            doc.LoadXml(strXMLProcParams);
            if (doc != null)
            {
                procParams = ParseProcXML(strXMLProcParams, rawDataPath, rawDataLocation, doc);
            }

            return procParams;
        }

        public static ProcessingParameters ParseProcXML(string strXMLProcParams, string rawDataPath,
            InetAddress rawDataLocation, XmlDocument xmlProcDoc)
        {
            // Every input is required. The string is needed as well as the document because the
            // stored XmlString is built from the string.
            if (strXMLProcParams == null || rawDataPath == null || rawDataLocation == null || xmlProcDoc == null)
            {
                throw new ProcessingParametersException("Null input parameters");
            }

            // Exactly one PROCESSING_PARAMETERS element must exist anywhere in the document, and
            // the root element counts if it has that name.
            var procNodes = xmlProcDoc.GetElementsByTagName("PROCESSING_PARAMETERS");
            if (procNodes.Count != 1)
            {
                throw new ProcessingParametersException("Wrong number of PROCESSING_PARAMETERS nodes");
            }

            var processingParametersNode = procNodes.Item(0) as XmlElement;
            var modeString = processingParametersNode.GetAttribute("INSTRUMENT_MODE").Trim();
            var titleString = processingParametersNode.GetAttribute("TITLE").Trim();
            // A blank or missing TITLE falls back to 'Processing Parameters', the same default
            // Create uses.
            if (string.IsNullOrEmpty(titleString))
            {
                titleString = "Processing Parameters";
            }

            // A missing template id yields a fresh GUID, so two parses of the same id-less XML
            // produce different ids.
            var idString = string.IsNullOrEmpty(processingParametersNode.GetAttribute("PROCESSING_PARAMETERS_TEMPLATE_ID")) ? Guid.NewGuid().ToString() : processingParametersNode.GetAttribute("PROCESSING_PARAMETERS_TEMPLATE_ID");
            // The extension check ignores case because the path is upper-cased first. For example,
            // 'run1' becomes 'run1.raw', while 'run1.RAW' and 'run1.Raw' are left unchanged.
            if (!rawDataPath.ToUpper().EndsWith(".RAW"))
            {
                rawDataPath += ".raw";
            }

            ProcessingParameters ret;

            // Most modes are compared ordinally and case-sensitively against the
            // ProcessingParameters constants; only MALDI_PSD and INTACT_PROTEIN ignore case.
            if (modeString.Equals(ProcessingParameters.MALDI_MS) || modeString.Equals(ProcessingParameters.MALDI_QTOF_MS))
            {
                ret = new MSParameters(idString, titleString, xmlProcDoc, rawDataPath, rawDataLocation);
            }
            else if (modeString.Equals(ProcessingParameters.DDA))
            {
                ret = new MSMSParameters(idString, titleString, xmlProcDoc, rawDataPath, rawDataLocation);
            }
            else if (modeString.Equals(ProcessingParameters.MALDI_QTOF_MSMS))
            {
                ret = new MQTOFParameters(idString, titleString, xmlProcDoc, rawDataPath, rawDataLocation);
            }
            else if (modeString.Equals(ProcessingParameters.E_MS))
            {
                // Apex3DParameters is tried first, and any exception from it is discarded before
                // the fallback subclass is tried. If both fail, only the fallback's exception is
                // reported as the inner exception.
                try
                {
                    ret = new Apex3DParameters(idString, titleString, xmlProcDoc, rawDataPath, rawDataLocation);
                }
                catch (Exception)
                {
                    try
                    {
                        ret = new ESMSParameters(idString, titleString, xmlProcDoc, rawDataPath, rawDataLocation);
                    }
                    catch (Exception e)
                    {
                        throw new ProcessingParametersException("Unable to Parse ProcessingParameters for " + modeString,
                                                                e);
                    }
                }
            }
            else if (modeString.Equals(ProcessingParameters.MS_E))
            {
                try
                {
                    ret = new Apex3DParameters(idString, titleString, xmlProcDoc, rawDataPath, rawDataLocation);
                }
                catch (Exception)
                {
                    try
                    {
                        ret = new ESShotParameters(idString, titleString, xmlProcDoc, rawDataPath, rawDataLocation);
                    }
                    catch (Exception e)
                    {
                        throw new ProcessingParametersException("Unable to Parse ProcessingParameters for " + modeString,
                                                                e);
                    }
                }
            }
            else if (modeString.Equals(ProcessingParameters.MALDI_PSD, StringComparison.InvariantCultureIgnoreCase))
            {
                ret = new MaldiPSDParameters(idString, titleString, xmlProcDoc, rawDataPath, rawDataLocation);
            }
            else if (modeString.Equals(ProcessingParameters.INTACT_PROTEIN, StringComparison.InvariantCultureIgnoreCase))
            {
                ret = new IntactProteinParameters(idString, titleString, xmlProcDoc, rawDataPath, rawDataLocation);
            }
            else
            {
                throw new ProcessingParametersException("Error: Unable to create Processing Parameters for unknown instrument mode: " + modeString);
            }

            // Both values are assigned after the subclass constructor returns, overwriting
            // anything it stored there. InstrumentMode gets the trimmed mode text exactly as
            // written in the XML.
            ret.XmlString = XMLUtilities.PrettyPrint(strXMLProcParams,true);
            ret.InstrumentMode = modeString;
            return ret;
        }

        /// <summary>
        /// Builds default parameters with no XML, a new GUID id and a name that defaults to
        /// 'Processing Parameters'. Mode matching and the Apex3D-first fallback follow
        /// ParseProcXML, but XmlString is not assigned here.
        /// </summary>
        public static ProcessingParameters Create(string instMode, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                name = "Processing Parameters";
            }

            ProcessingParameters ret;

            var idString = Guid.NewGuid().ToString();
            if (instMode.Equals(ProcessingParameters.MALDI_MS) || instMode.Equals(ProcessingParameters.MALDI_QTOF_MS))
            {
                ret = new MSParameters(idString, name);
            }
            else if (instMode.Equals(ProcessingParameters.DDA))
            {
                ret = new MSMSParameters(idString, name);
            }
            else if (instMode.Equals(ProcessingParameters.MALDI_QTOF_MSMS))
            {
                ret = new MQTOFParameters(idString, name);
            }
            else if (instMode.Equals(ProcessingParameters.E_MS))
            {
                try
                {
                    ret = new Apex3DParameters(idString, name);
                }
                catch (Exception)
                {
                    try
                    {
                        ret = new ESMSParameters(idString, name);
                    }
                    catch (Exception e)
                    {
                        throw new ProcessingParametersException("Unable to Parse ProcessingParameters for " + instMode,
                                                                e);
                    }
                }
            }
            else if (instMode.Equals(ProcessingParameters.MS_E))
            {
                try
                {
                    ret = new Apex3DParameters(idString, name);
                }
                catch (Exception)
                {
                    try
                    {
                        ret = new ESShotParameters(idString, name);
                    }
                    catch (Exception e)
                    {
                        throw new ProcessingParametersException("Unable to Parse ProcessingParameters for " + instMode,
                                                                e);
                    }
                }
            }
            else if (instMode.Equals(ProcessingParameters.MALDI_PSD, StringComparison.InvariantCultureIgnoreCase))
            {
                ret = new MaldiPSDParameters(idString, name);
            }
            else if (instMode.Equals(ProcessingParameters.INTACT_PROTEIN, StringComparison.InvariantCultureIgnoreCase))
            {
                ret = new IntactProteinParameters(idString, name);
            }
            else
            {
                throw new ProcessingParametersException("Unale to create processing parameters - Unknown instrument mode: " + instMode);
            }

            // InstrumentMode stores instMode as passed, without the trimming ParseProcXML applies.
            ret.InstrumentMode = instMode;
            return ret;
        }
    }
}
