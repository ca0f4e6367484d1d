/*
 * Feeds mass-spectrum and processing-parameter XML through the SAX-style parser and its handlers,
 * then checks the Spectra or parameter objects they build. SpectraImpPeakHandler and
 * Peptide3DXMLPeakHandler fill a Spectra passed to their constructor, so Parse makes the Spectra
 * first and hands it to the handler factory. ProcessingParametersFactory.ParseProcXML picks a
 * parameter class from INSTRUMENT_MODE; its results are checked for field values, for the
 * userParam lines they write to mzML and mzData, and for data contract round trips. Several tests
 * switch the thread culture to comma-decimal or Turkish rules and restore it afterwards, so that
 * reading and writing numbers must not depend on it.
 */
using System.IO;
using System.Xml;
using Talrelor.Uep.MSDataAccess.MZML;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Mass-spectrum XML parsing (S5) and processing parameters (S6).
    /// </summary>
    public class MzmlTests
    {
        /// <summary>
        /// One fragmentation level 0 with calibrate, combine, MaxEntLite deisotoping with
        /// background subtraction, and peak detection; the tests check values taken from each part.
        /// </summary>
        private const string SurveyParameters =
            "<PROCESSING_PARAMETERS INSTRUMENT_MODE=\"Maldi-MS\" TITLE=\"Survey\" PROCESSING_PARAMETERS_TEMPLATE_ID=\"t1\">" +
            "<LEVEL FRAGMENTATION_LEVEL=\"0\">" +
            "<CALIBRATE LOCK_MASS_EXT=\"785.8426\" TOLERANCE=\"0.25\" LOCKSPRAY_AVG_SCANS=\"3\"/>" +
            "<COMBINE METHOD=\"User-input\"><USER_INPUT FIRST=\"5\" LAST=\"9\"/></COMBINE>" +
            "<DEISOTOPE METHOD=\"MaxentLite\"><MAXENT_LITE MAX_NO_OF_CHARGES=\"4\" MIN_CHARGES_REPORT=\"1\" THRESHOLD=\"2.5\">" +
            "<BACKGROUND_SUBTRACT TYPE=\"Adaptive\" BELOW_CURVE=\"35\" POLYNOMIAL_ORDER=\"2\"/></MAXENT_LITE></DEISOTOPE>" +
            "<MASS_MEASURE><PEAK_DETECTION><SMOOTH METHOD=\"Mean\" NUMBER=\"2\" WINDOW=\"3\"/>" +
            "<CENTROID CENTROID_TOP=\"80\" MIN_PEAK_WIDTH=\"4\"/></PEAK_DETECTION></MASS_MEASURE>" +
            "</LEVEL></PROCESSING_PARAMETERS>";

        /// <summary>
        /// The handlers must keep this element as text, exactly as written, in Spectra.Parameters.
        /// </summary>
        private const string Params = "<PARAMS VERSION=\"1\"><PARAM NAME=\"Lock\" VALUE=\"785.8\"></PARAM></PARAMS>";

        /// <summary>
        /// The handler factory receives the Spectra it must fill; parse errors raised through the
        /// handler leave this method as exceptions.
        /// </summary>
        private static Spectra Parse(string xml, System.Func<Spectra, MassSpectrumXMLHandler> handler)
        {
            var spectra = new Spectra();
            new SAXParser().Parse(new XmlTextReader(new StringReader(xml)), handler(spectra));
            return spectra;
        }

        [Fact]
        public void SpectraImpHandlerBuildsPrecursorAndDaughterSpectraWithParameters()
        {
            var spectra = Parse(
                "<MASS_SPECTRUM MS_DATA_NAME=\"run1.raw\" TYPE=\"MSMS\">" + SurveyParameters + Params +
                "<FORMAT FRAGMENTATION_LEVEL=\"0\"><FIELD POSITION=\"1\" NAME=\"Mass\"/><FIELD POSITION=\"2\" NAME=\"Intensity\"/>" +
                "<FIELD POSITION=\"3\" NAME=\"LE_ID\"/><FIELD POSITION=\"4\" NAME=\"Charge\"/></FORMAT>" +
                "<FORMAT FRAGMENTATION_LEVEL=\"1\"><FIELD POSITION=\"1\" NAME=\"Mass\"/><FIELD POSITION=\"2\" NAME=\"Intensity\"/>" +
                "<FIELD POSITION=\"3\" NAME=\"HE_ID\"/></FORMAT>" +
                "<DATA CORRECTED=\"true\">\n500.25 1000 1 2\n600.5 2000 2 1\n</DATA>" +
                "<FRAGMENTATION PRECURSOR_INDEX=\"2\">\n200.1 50 1\n300.2 70 2\n</FRAGMENTATION></MASS_SPECTRUM>",
                s => new SpectraImpPeakHandler(s));

            // The MS_DATA_NAME value run1.raw is reported without its extension.
            Assert.Equal("run1", spectra.GetFilename());
            Assert.True(spectra.IsMSMS());
            // CORRECTED="true" on DATA sets LockMassCorrected.
            Assert.True(spectra.LockMassCorrected);
            Assert.Equal(2, spectra.PrecursorSpectrum.NumberOfPeaks);
            Assert.Equal(2.0, spectra.PrecursorSpectrum.GetPeakAtIndex(1).Charge);
            // PRECURSOR_INDEX="2" ties the fragment lines to the precursor whose LE_ID is 2, the
            // 600.5 peak.
            var daughter = spectra.GetDaughterSpectrum(2);
            Assert.Equal(600.5, daughter.ParentPeak.Mass);
            // Fragment peaks are reached by their HE_ID, 1 and 2, read from position 3 of the
            // level 1 format.
            Assert.Equal(new[] { 50.0, 70.0 }, new[] { daughter.GetPeakAtIndex(1).Intensity, daughter.GetPeakAtIndex(2).Intensity });
            var parameters = Assert.IsType<MSParameters>(spectra.ProcessingParameters);
            // EndScan comes from USER_INPUT LAST="9".
            Assert.Equal(9, parameters.CombineParameters.EndScan);
            Assert.Equal(Params, spectra.Parameters);
        }

        [Fact]
        public void Peptide3DHandlerLinksProductPeaksThroughPrecursorBins()
        {
            // Here the precursor's charge comes from a field named Z, and fragments sit in HE_DATA
            // linked through PRECURSOR_BIN instead of a FRAGMENTATION element.
            var spectra = Parse(
                "<MASS_SPECTRUM TYPE=\"Electrospray-Shotgun\">" + Params +
                "<FORMAT FRAGMENTATION_LEVEL=\"0\"><FIELD POSITION=\"1\" NAME=\"Mass\"/><FIELD POSITION=\"2\" NAME=\"Z\"/>" +
                "<FIELD POSITION=\"3\" NAME=\"LE_ID\"/></FORMAT>" +
                "<FORMAT FRAGMENTATION_LEVEL=\"1\"><FIELD POSITION=\"1\" NAME=\"Mass\"/><FIELD POSITION=\"2\" NAME=\"HE_ID\"/></FORMAT>" +
                "<DATA>\n1000.5 2 7\n</DATA><HE_DATA>\n300.1 1\n400.2 2\n500.3 3\n</HE_DATA>" +
                "<PRECURSOR_PRODUCT_BINS><PRECURSOR_BIN LE_ID=\"7\" HE_ID=\"1,3\"/></PRECURSOR_PRODUCT_BINS></MASS_SPECTRUM>",
                s => new Peptide3DXMLPeakHandler(s));

            Assert.True(spectra.IsMSe());
            // The daughter spectrum is keyed by the precursor's LE_ID, 7.
            var daughter = spectra.GetDaughterSpectrum(7);
            Assert.Equal(2.0, daughter.ParentPeak.Charge);
            Assert.Equal(new[] { 300.1, 500.3 }, new[] { daughter.GetPeakAtIndex(1).Mass, daughter.GetPeakAtIndex(3).Mass });
            // HE_ID 2 is not listed in the bin's "1,3", so the daughter has no peak 2, while peaks
            // 1 and 3 keep their HE_IDs.
            Assert.Null(daughter.GetPeakAtIndex(2));
            Assert.Equal(Params, spectra.Parameters);
        }

        [Fact]
        public void MalformedDocumentIsReportedThroughTheHandlerWithItsLine()
        {
            // The FORMAT element is never closed; the mismatch is found at the closing
            // MASS_SPECTRUM tag on the third line.
            var e = Assert.Throws<SAXParseException>(() => Parse(
                "<MASS_SPECTRUM TYPE=\"MSMS\">\n<FORMAT FRAGMENTATION_LEVEL=\"0\">\n</MASS_SPECTRUM>",
                s => new SpectraImpPeakHandler(s)));
            // The XmlException is kept as the inner exception, and the line number is reported as
            // a string.
            Assert.IsType<XmlException>(e.InnerException);
            Assert.Equal("3", e.getLineNumber());
        }

        [Fact]
        public void PeaksReadTheSameUnderAnyCultureWithFieldsListedOutOfOrder()
        {
            // The culture is saved so the finally block restores it even when an assertion fails.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                foreach (var name in new[] { "de-DE", "tr-TR" })
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(name);
                    var spectra = Parse(
                        "<MASS_SPECTRUM TYPE=\"MSMS\"><FORMAT FRAGMENTATION_LEVEL=\"0\"><FIELD POSITION=\"2\" NAME=\"Intensity\"/>" +
                        "<FIELD POSITION=\"1\" NAME=\"Mass\"/></FORMAT><DATA>\n500.25 1000.5\n</DATA></MASS_SPECTRUM>",
                        s => new SpectraImpPeakHandler(s));
                    var peak = spectra.PrecursorSpectrum.GetPeakAtIndex(1);
                    Assert.Equal(new[] { 500.25, 1000.5 }, new[] { peak.Mass, peak.Intensity });
                }
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// Collects all character data handed to the handler, including any CDATA content.
        /// </summary>
        private class TextHandler : DefaultHandler
        {
            public readonly System.Text.StringBuilder Text = new System.Text.StringBuilder();

            public override void Characters(char[] ch, int start, int length)
            {
                Text.Append(ch, start, length);
            }
        }

        [Fact]
        public void CDataReachesAHandlerThatIsNotLexicalAsCharacters()
        {
            var handler = new TextHandler();
            // The text before the CDATA section and the section's unescaped content must arrive as
            // one run of characters, with the markup inside the CDATA kept as literal text.
            new SAXParser().Parse(new XmlTextReader(new StringReader("<A>x<![CDATA[<b>&]]></A>")), handler);
            Assert.Equal("x<b>&", handler.Text.ToString());
        }

        [Fact]
        public void ParsedParametersSurviveDataContractRoundTripAndReachMzML()
        {
            // INSTRUMENT_MODE Maldi-MS makes the factory return MSParameters.
            var parameters = Assert.IsType<MSParameters>(ProcessingParametersFactory.ParseProcXML(SurveyParameters));
            Assert.Equal("Maldi-MS", parameters.InstrumentMode);
            Assert.Equal("t1", parameters.Id);
            Assert.Equal(ProcessingParameters.DEISO_MAXENT_LITE, parameters.DeisoMethod);
            Assert.Equal(2.5, parameters.MaxEntLiteParameters.Threshold);
            // The attribute value Adaptive maps to the ADAPTIVE enum member.
            Assert.Equal(SubtractParameters.SubtractType.ADAPTIVE, parameters.MaxEntLiteParameters.SubtractParameters.SubType);
            Assert.Equal(785.8426, parameters.CalibrateParameters.ExtLockMass);

            string mzml = parameters.GetSurveyMzML();
            // Each attribute of level 0 becomes a userParam named "Level 0 ELEMENT ATTRIBUTE" with
            // the attribute's value.
            Assert.Contains("<userParam name=\"Level 0 USER_INPUT FIRST\" value=\"5\"/>", mzml);
            Assert.Contains("<userParam name=\"Level 0 MAXENT_LITE THRESHOLD\" value=\"2.5\"/>", mzml);
            Assert.Contains("<userParam name=\"Level 0 BACKGROUND_SUBTRACT TYPE\" value=\"Adaptive\"/>", mzml);
            Assert.Contains("<userParam name=\"Level 0 SMOOTH METHOD\" value=\"Mean\"/>", mzml);
            Assert.Contains("<userParam name=\"Level 0 CALIBRATE LOCK_MASS_EXT\" value=\"785.8426\"/>", mzml);

            // A ToXml and FromXml round trip must keep the id, the mode and every value that
            // reaches the mzML.
            var copy = MSParameters.FromXml(parameters.ToXml());
            Assert.Equal("t1", copy.Id);
            Assert.Equal("Maldi-MS", copy.InstrumentMode);
            Assert.Equal(mzml, copy.GetSurveyMzML());
        }

        /// <summary>
        /// A fragmentation level 1 with a spectrum filter, an excluded mass range holding its own
        /// CENTROID, and BayesSpray deisotoping with a peak shape.
        /// </summary>
        private const string DaughterLevel =
            "<LEVEL FRAGMENTATION_LEVEL=\"1\"><SPECTRUM_SELECT SPECTRUM_FILTER=\"12.5\"/><DEISOTOPE METHOD=\"BayesSpray\">" +
            "<EXCLUDE_MASS_RANGE START_MASS=\"100.5\" END_MASS=\"200.25\"><CENTROID CENTROID_TOP=\"80\" MIN_PEAK_WIDTH=\"4\"/></EXCLUDE_MASS_RANGE>" +
            "<BAYESSPRAY MIN_NO_OF_CHARGES=\"1\" MAX_NO_OF_CHARGES=\"3\" MAX_FEATURES=\"5\" OBJECTS=\"2\" XPLORE=\"1\" INSTRUMENT=\"1\">" +
            "<PEAK_SHAPE MASS=\"1000.5\" WIDTH1=\"0.25\"/></BAYESSPRAY></DEISOTOPE></LEVEL>";

        [Fact]
        public void DaughterParametersReadAndWriteDotDecimalsUnderACommaCulture()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Decimal commas would make 1000.5 read or print differently if parsing or writing
            // used the current culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                // The survey text has one closing LEVEL tag, so the daughter level is added right
                // after it.
                string twoLevels = SurveyParameters.Replace("</LEVEL>", "</LEVEL>" + DaughterLevel);
                // Maldi-QTOF-MSMS makes the factory return MQTOFParameters; the Replace changes
                // only the INSTRUMENT_MODE value.
                var mqtof = Assert.IsType<MQTOFParameters>(ProcessingParametersFactory.ParseProcXML(twoLevels.Replace("Maldi-MS", "Maldi-QTOF-MSMS")));
                // PEAK_SHAPE MASS and WIDTH1 become the BayesSpray LowMass and LowWidth.
                Assert.Equal(1000.5, mqtof.DaughterBayesSprayParameters.LowMass);
                Assert.Equal(0.25, mqtof.DaughterBayesSprayParameters.LowWidth);
                Assert.Contains("<userParam name=\"Peptide Filter\" value=\"12.5\"/>", mqtof.GetDaughterMzDataXML(""));

                // QTOF-MSMS yields MSMSParameters, whose FilterPercentage is SPECTRUM_SELECT's
                // SPECTRUM_FILTER, 12.5.
                var msms = Assert.IsType<MSMSParameters>(ProcessingParametersFactory.ParseProcXML(twoLevels.Replace("Maldi-MS", "QTOF-MSMS")));
                Assert.Equal(12.5, msms.FilterPercentage);
                Assert.Contains("<userParam name=\"Peptide Filter\" value=\"12.5\"/>", msms.GetDaughterMzDataXML(""));
                var survey = Assert.IsType<MSParameters>(ProcessingParametersFactory.ParseProcXML(SurveyParameters));
                Assert.Equal(new[] { 785.8426, 0.25, 2.5 }, new[] { survey.CalibrateParameters.ExtLockMass, survey.CalibrateParameters.MassWindow, survey.MaxEntLiteParameters.Threshold });
                // mzData output must print the lock mass with a dot under the comma culture.
                Assert.Contains("value=\"785.8426\"", survey.GetSurveyMzDataXML(""));
                string mzml = msms.GetDaughterMzML();
                // Level 1 attributes, including those of EXCLUDE_MASS_RANGE, appear under the
                // "Level 1" prefix.
                Assert.Contains("<userParam name=\"Level 1 EXCLUDE_MASS_RANGE START_MASS\" value=\"100.5\"/>", mzml);
                Assert.Contains("<userParam name=\"Level 1 SPECTRUM_SELECT SPECTRUM_FILTER\" value=\"12.5\"/>", mzml);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ElectrosprayFallbackWithoutDeisotopingWritesMzDataAndSerializesAsItsBase()
        {
            // Electrospray-MS with a CHROMATOGRAM element and a level 0 without DEISOTOPE yields
            // ESMSParameters.
            var parameters = Assert.IsType<ESMSParameters>(ProcessingParametersFactory.ParseProcXML(
                "<PROCESSING_PARAMETERS INSTRUMENT_MODE=\"Electrospray-MS\" TITLE=\"ES\">" +
                "<CHROMATOGRAM MIN_PEAK_WIDTH=\"1\" MAX_PEAK_WIDTH=\"5\" EXPECTED_PEAK_WIDTH=\"2\" THRESHOLD=\"10\"/>" +
                "<LEVEL FRAGMENTATION_LEVEL=\"0\"/></PROCESSING_PARAMETERS>"));
            // With no deisotoping given, the mzData output names the method None.
            Assert.Contains("<userParam name=\"Deisotope Method\" value=\"None\"/>", parameters.GetSurveyMzDataXML(""));

            // The serializer is built for the base type, so reading back ESMSParameters needs the
            // derived type to be known to the data contract.
            var serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(ProcessingParameters));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, parameters);
            stream.Position = 0;
            Assert.IsType<ESMSParameters>(serializer.ReadObject(stream));
        }

        [Fact]
        public void CalibrationFileContentsStayOneAttributeInThePsdMzML()
        {
            // The text holds quotes, an ampersand and angle brackets, all of which must be escaped
            // to stay inside one attribute.
            const string contents = "Name=\"a & <b>\"";
            // Maldi-PSD mode with a level 1 whose CAL_INI_FILE element holds the escaped
            // calibration file text.
            var psd = ProcessingParametersFactory.ParseProcXML(SurveyParameters.Replace("Maldi-MS", "Maldi-PSD").Replace("</LEVEL>",
                "</LEVEL><LEVEL FRAGMENTATION_LEVEL=\"1\"><MASS_MEASURE><PEAK_DETECTION><CENTROID CENTROID_TOP=\"80\" MIN_PEAK_WIDTH=\"4\"/></PEAK_DETECTION></MASS_MEASURE>" +
                "<PSD_PEAK_MATCHING FRAGMENT_INTENSITY_THRESHOLD=\"5\" FRAGMENT_MATCH_WINDOW=\"1\" NUM_PRECURSORS=\"2\" PRECURSOR_MATCH_WINDOW=\"3\" REPORT_MONOISO_FRAGMENT_MASSES=\"true\">" +
                "<CAL_INI_FILE PATH=\"cal.ini\">" + System.Security.SecurityElement.Escape(contents) + "</CAL_INI_FILE></PSD_PEAK_MATCHING></LEVEL>"));

            var mzml = new XmlDocument();
            // The mzML fragment can hold several userParam elements, so it is wrapped in one root
            // before loading.
            mzml.LoadXml("<p>" + psd.GetDaughterMzML() + "</p>");
            var param = (XmlElement)mzml.SelectSingleNode("//userParam[@name='Level 1 CAL_INI_FILE CONTENTS']");
            // Reading the attribute unescapes it, so an equal value shows the contents were
            // escaped once and correctly.
            Assert.Equal(contents, param.GetAttribute("value"));
        }
    }
}
