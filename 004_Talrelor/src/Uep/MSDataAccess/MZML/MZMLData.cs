/*
 * Turns pairs of precursor and product peaks into a spectra model, then writes that model as an
 * mzML XML document line by line through a TextWriter. AddPrecursorProducts replaces the inherited
 * Spectra, adds one precursor peak per pair numbered from 1, and stores each pair's products as a
 * daughter spectrum under the same number. Write picks one of three layouts from whether precursor
 * peaks and daughter spectra exist and stores it in the mode field. It then writes the document
 * sections in a fixed order; the file content section and the run both branch on that mode. Ids
 * for the sample, instrument configuration, software and data processing are declared in early
 * sections and referenced by fixed strings in later ones, so they must change together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security;
using System.IO;
using System.Globalization;
using Talrelor.Uep.MSDataAccess.Extensions;
using Talrelor.Uep.MSDataAccess.Xml;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    /// <summary>
    /// Instance contains data in mzML format for workflows.
    /// </summary>
    [DataContract]
    internal class MZMLData : AbstractData
    {
        /// <summary>
        /// Layout chosen by Write before any section is written, and read by WriteFileContent and
        /// WriteRun. It has no DataMember attribute, so it is not part of the XML that FromXml
        /// reads. Until Write runs it holds the enum default, MSN.
        /// </summary>
        private MODE mode;

        /// <summary>
        /// Ctor.
        /// </summary>
        public MZMLData()
        {
        }

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="spectra"></param>
        public MZMLData(Spectra spectra)
            : base(spectra)
        {
        }

        /// <summary>
        /// Method which add precursor and its associated products.
        /// </summary>
        /// <param name="preProds"></param>
        public void AddPrecursorProducts(List<PrecursorProducts> preProds)
        {
            // Each call discards any earlier Spectra, so precursors and daughters from a previous
            // call are not kept. The precursor spectrum starts empty, and the sample name is
            // always this fixed text.
            Spectra = new Spectra() { PrecursorSpectrum = new Spectrum() { }, Name = "SampleName" };

            // Makes sure only the first pair that reports a known spectra type sets
            // Spectra.SpectraType2, and later pairs cannot overwrite it.
            bool isSpectraTypeDefined = false;
            // Shared key that links a precursor peak to its product spectrum. Counting starts at
            // 1, so for three pairs the precursors get ids 1, 2 and 3, and their products are
            // stored as daughter spectra 1, 2 and 3.
            int peakIndex = 1;
            foreach (PrecursorProducts preProd in preProds)
            {
                // extract precursor
                AMRT precursor = preProd.Precursor;
                // Both out values come from the precursor and are reused for its products, so
                // every product peak has the same dissociation mode as its precursor.
                int dissociationMode;
                SpectraType spectraType;
                // Adds the precursor peak to the shared precursor spectrum with id peakIndex,
                // which is the same id under which AddSpectra files the products.
                TryExtractComponent(precursor, Spectra.PrecursorSpectrum, peakIndex, out dissociationMode, out spectraType);

                // extract products
                AddSpectra(preProd.Products, peakIndex, dissociationMode);

                // TryExtractComponent always reports DDA, so the first pair sets SpectraType2 to
                // DDA. If the list is empty the loop never runs and SpectraType2 keeps its earlier
                // value.
                if (!isSpectraTypeDefined && spectraType != SpectraType.Unknown)
                {
                    Spectra.SpectraType2 = spectraType;
                    isSpectraTypeDefined = true;
                }

                // Advanced once per pair, including pairs with no products, so precursor ids and
                // daughter keys stay in step with the position in the list.
                ++peakIndex;
            }
        }

        /// <summary>
        /// Method which add AMRT peaks as spectra.
        /// </summary>
        /// <param name="prods"></param>
        /// <param name="peakIndex"></param>
        /// <param name="dissociationMode"></param>
        protected void AddSpectra(AMRT[] prods, int peakIndex, int dissociationMode)
        {
            // A new spectrum is built even when prods is empty, so every precursor gets a daughter
            // entry. An empty daughter later gives a defaultArrayLength of 0 and no binary arrays.
            Spectrum productSpectra = new Spectrum();
            for (int i = 0; i < prods.Length; ++i)
            {
                // Product ids count from 0 inside each daughter spectrum, unlike precursor ids,
                // which start at 1. Mass takes MHPlus and MassCharge takes MOverZ. Charge and
                // probability are fixed at 1.0 because products carry no charge of their own here.
                Peak oneProd = new Peak(i)
                {
                    Mass = prods[i].MHPlus,
                    Intensity = prods[i].intensity,
                    Probability = 1.0,
                    AverageCharge = 1.0,
                    MassCharge = prods[i].MOverZ,
                    DissociationMode = dissociationMode
                };

                productSpectra.AddPeak(oneProd);
            }

            // Filed under the precursor's id. WriteMSNSpectrumList later finds the daughter
            // spectrum with the precursor's PeakId, so the key and the id must match.
            Spectra.AddDaughterSpectrum(peakIndex, productSpectra);
        }

        /// <summary>
        /// Static method which creates a Peak from AMRT.
        /// </summary>
        /// <param name="component"></param>
        /// <param name="spectrum"></param>
        /// <param name="peakID"></param>
        /// <param name="dissociationMode"></param>
        /// <param name="spectraType"></param>
        private static void TryExtractComponent(AMRT component, Spectrum spectrum, int peakID, out int dissociationMode, out SpectraType spectraType)
        {
            // Only ExperimentalFunction.EF1 maps to CID; every other fragmentation mode maps to
            // ETD. In MSN output, ETD peaks are written as electron transfer dissociation and all
            // others as collision-induced dissociation.
            dissociationMode = component.FragmentationMode == AMRT.ExperimentalFunction.EF1 ? Spectrum.CIDMode : Spectrum.ETDMode;
            // The type is set unconditionally, so the Unknown check in AddPrecursorProducts never
            // rejects a value from here.
            spectraType = SpectraType.DDA;
            // Needs at least one charge cluster, because both drift-time fields read the first
            // one. Both fields get the same Mobility value, which is written once with a
            // millisecond unit and once as bins.
            Peak precursor = new Peak(peakID)
            {
                Mass = component.MHPlus,
                Intensity = component.intensity,
                Probability = 1.0,
                AverageCharge = component.averageCharge,
                RetentionTime = component.retTime,
                MassCharge = component.MOverZ,
                DissociationMode = dissociationMode,
                DriftTimeInMilliseconds = component.chargeClusters[0].Mobility,
                DriftTimeInBins = component.chargeClusters[0].Mobility
            };

            // Adds the peak to the spectrum passed in, which AddPrecursorProducts sets to the one
            // shared precursor spectrum.
            spectrum.AddPeak(precursor);
        }

        /// <summary>
        /// Method responsible for creating mzML XML output.
        /// </summary>
        /// <param name="outStream"></param>
        /// <returns></returns>
        public override bool Write(TextWriter outStream)
        {
            // Checked before anything is written, so a null writer leaves no partial document.
            // Spectra itself must be set, because the precursor test below reads it.
            if (outStream == null)
            {
                throw new ArgumentNullException("outStream");
            }

            // If Precursor exists with associated "child" spectrum
            bool doPrecursorExist = Spectra.PrecursorSpectrum != null
                && Spectra.PrecursorSpectrum.PeakMap != null
                && Spectra.PrecursorSpectrum.PeakMap.Any();

            // Decide which mode the mzML exporting will use to export the data.
            if (Spectra.DaughterSpectrumCount == 0 && doPrecursorExist)
            {
                // Regular MS
                mode = MODE.MS1;
            }
            else if (Spectra.DaughterSpectrumCount > 0 && !doPrecursorExist)
            {
                // Combine all the DaughterSpectrum to export.
                mode = MODE.MS1_FromDaughterSpectra;
            }
            else
            {
                // MSE or anything needs to be outputted as MSn.
                mode = MODE.MSN;
            }

            // The mode is set above before any section is written, because WriteFileDescription
            // and WriteSpectra both branch on it. Example: a precursor with peaks and no daughters
            // gives MS1; daughters with no precursor peaks give MS1_FromDaughterSpectra; precursor
            // peaks with daughters, or neither, give MSN. The header opens the root element, so it
            // must be written first, and the footer must be written last.
            WriteHeader(outStream);
            // Declares the MS and UO vocabularies that every later cvRef and unitCvRef attribute
            // points to.
            WriteCvList(outStream);
            WriteFileDescription(outStream);
            // Declares sample SMP1, which the run element refers to through sampleRef.
            WriteSampleList(Spectra, outStream);
            // Declares the software id that both processingMethod elements name in softwareRef.
            WriteSoftwareList(outStream);
            // Declares the configuration id that WriteRun uses as
            // defaultInstrumentConfigurationRef. Both get it from GetInstrumentId, so they match.
            WriteInstrumentConfigurationList(this.Spectra, outStream);
            // Declares the data processing id that spectrumList and each binaryDataArray refer to.
            WriteDataProcessingList(Spectra, outStream);
            WriteSpectra(outStream);
            WriteFooter(outStream);

            // Returns true whenever it gets this far. Exceptions from the writer or from the casts
            // in the parameter writers propagate to the caller.
            return true;
        }


        /// <summary>
        /// Not used.
        /// </summary>
        /// <param name="outStream"></param>
        /// <param name="productIonSpectra"></param>
        protected override void WriteProductIonSpectra(TextWriter outStream, Spectrum productIonSpectra)
        {
        }

        /// <summary>
        /// Not used.
        /// </summary>
        /// <param name="outStream"></param>
        /// <param name="peak"></param>
        protected override void WritePrecursorIonPeak(TextWriter outStream, Peak peak)
        {
        }

        /// <summary>
        /// Method which is writing the spectra tag of mzML.
        /// </summary>
        /// <param name="outStream"></param>
        protected override void WriteSpectra(TextWriter outStream)
        {
            // The whole spectrum output goes through the run element, so the choice between an MS1
            // list and an MSn list is made in WriteRun.
            WriteRun(Spectra, outStream);
        }

        /// <summary>
        /// Method to write the XML Header.
        /// </summary>
        /// <param name="outStream"></param>
        protected override void WriteHeader(TextWriter outStream)
        {
            // Declares UTF-8. The bytes actually written depend on the encoding of the TextWriter
            // that the caller passes in.
            outStream.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            // Opens the root element that WriteFooter closes. Everything Write produces between
            // these two calls sits inside it.
            outStream.WriteLine("<mzML xmlns=\"http://psi.hupo.org/ms/mzml\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://psi.hupo.org/ms/mzml http://psidev.info/files/ms/mzML/xsd/mzML1.1.0.xsd\" id=\"urn:lsid:psidev.info:mzML.instanceDocuments.tiny.pwiz\" version=\"1.0\">");
        }

        /// <summary>
        /// Method to write the XML Footer.
        /// </summary>
        /// <param name="outStream"></param>
        protected override void WriteFooter(TextWriter outStream)
        {
            // Closes the root element opened in WriteHeader.
            outStream.WriteLine("</mzML>");
        }

        /// <summary>
        /// Static method to write processing parameter for Apex3D.
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="outStream"></param>
        private static void WriteApex3DProcessingParameters(ProcessingParameters parameters, TextWriter outStream)
        {
            // The cast throws if the parameters are not Apex3DParameters, so this method is only
            // reached for the E_MS and MS_E instrument modes.
            var apex = (Apex3DParameters)parameters;
            // Writes mzML markup produced by the parameters object, unchanged and unescaped,
            // inside the first processingMethod.
            outStream.WriteLine(apex.GetSurveyMzML());
        }

        /// <summary>
        /// Static method to write the list of CV references used in document. 
        /// </summary>
        /// <param name="outStream"></param>
        private static void WriteCvList(TextWriter outStream)
        {
            // The count must match the number of cv elements written below, which is two.
            outStream.WriteLine("<cvList count=\"2\">");
            outStream.WriteLine("<cv id=\"MS\" fullName=\"Proteomics Standards Initiative Mass Spectrometry Ontology\" version=\"1.3.1\" URI=\"http://psidev.cvs.sourceforge.net/*checkout*/psidev/psi/psi-ms/mzML/controlledVocabulary/psi-ms.obo\"/>");
            outStream.WriteLine("<cv id=\"UO\" fullName=\"Unit Ontology\" version=\"1.15\" URI=\"http://obo.cvs.sourceforge.net/*checkout*/obo/obo/ontology/phenotype/unit.obo\"/>");
            outStream.WriteLine("</cvList>");
        }

        /// <summary>
        /// Static method to write the data processing list.
        /// </summary>
        /// <param name="spectra"></param>
        /// <param name="outStream"></param>
        private static void WriteDataProcessingList(Spectra spectra, TextWriter outStream)
        {
            //<dataProcessingList count="1">
            outStream.WriteLine("<dataProcessingList count=\"1\">");
            //   <dataProcessing id="Unifi_data_processing">
            outStream.WriteLine("<dataProcessing id=\"Unifi_data_processing\">");

            // Null parameters are allowed: the first processingMethod is then written with no
            // content inside it.
            var parameters = spectra.ProcessingParameters;
            // Opened before the mode dispatch, so whatever the parameter writers emit ends up
            // inside this element.
            outStream.WriteLine("<processingMethod order=\"1\" softwareRef=\"Unifi\">");

            if (parameters != null)
            {
                // Instrument mode strings are compared by value against the constants on
                // ProcessingParameters. A mode matching none of them writes nothing here.
                string mode = parameters.GetInstrumentMode();
                // MALDI MS and MALDI QTOF MS both go through the MSParameters writer, so
                // parameters for either mode must be MSParameters or the cast throws.
                if (ProcessingParameters.MALDI_MS.Equals(mode) || ProcessingParameters.MALDI_QTOF_MS.Equals(mode))
                {
                    // Writes survey settings only, since these modes have no daughter scans.
                    WriteMaldiMSProcessingParameters(parameters, outStream);
                }
                else if (ProcessingParameters.MALDI_PSD.Equals(mode))
                {
                    // Writes survey and daughter settings from MaldiPSDParameters.
                    WriteMaldiPSDProcessingParameters(parameters, outStream);
                }
                else if (ProcessingParameters.MALDI_QTOF_MSMS.Equals(mode))
                {
                    // Writes survey and daughter settings from MQTOFParameters.
                    WriteMaldiQtofMSMSProcessingParameters(parameters, outStream);
                }
                else if (ProcessingParameters.DDA.Equals(mode))
                {
                    // Writes survey and daughter settings from MSMSParameters.
                    WriteDDAProcessingParameters(parameters, outStream);
                }
                else if (ProcessingParameters.E_MS.Equals(mode) || ProcessingParameters.MS_E.Equals(mode))
                {
                    // E_MS and MS_E both use the Apex3D writer.
                    WriteApex3DProcessingParameters(parameters, outStream);
                }
            }

            // Closes the first processingMethod in every case, including when nothing was written
            // inside it.
            outStream.WriteLine("</processingMethod>");


            // The second step, the mzML conversion, is written no matter what the parameters are,
            // so the list always holds one dataProcessing with two ordered methods.
            outStream.WriteLine("<processingMethod softwareRef=\"Unifi\" order=\"2\">");
            outStream.WriteLine("<cvParam accession=\"MS:1000544\" cvRef=\"MS\" name=\"Conversion to mzML\"/>");
            outStream.WriteLine("</processingMethod>");
            outStream.WriteLine("</dataProcessing>");
            outStream.WriteLine("</dataProcessingList>");
        }

        /// <summary>
        /// Static method to write DDA processing parameter.
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="outStream"></param>
        private static void WriteDDAProcessingParameters(ProcessingParameters parameters, TextWriter outStream)
        {
            // The cast throws unless the DDA parameters are MSMSParameters. Survey settings are
            // written before daughter settings.
            var ddaParameters = (MSMSParameters)parameters;

            outStream.WriteLine(ddaParameters.GetSurveyMzML());
            outStream.WriteLine(ddaParameters.GetDaughterMzML());
        }
        /// <summary>
        /// Writes the fileContent element. Its spectrum kind follows the mode that Write set: MSN
        /// gives the MSn term, and both MS1 modes give the MS1 term. It then adds the centroid term
        /// and two user parameters, one of which records Spectra.SpectraType2.
        /// </summary>
        private void WriteFileContent(TextWriter outStream)
        {
            //<fileContent>
            outStream.WriteLine("<fileContent>");

            // Either MS1 or MSN spectrum depending on if we are exporting precursor in MS1 format.
            switch (mode)
            {
                // Matches the per-spectrum term that WriteMSNSpectrumList writes, so the
                // file-level and spectrum-level descriptions agree.
                case MODE.MSN:
                    outStream.WriteLine("<cvParam accession=\"MS:1000580\" cvRef=\"MS\" name=\"MSn spectrum\"/>");
                    break;
                // MS1_FromDaughterSpectra is described as MS1 as well, because
                // WriteMS1SpectrumList merges the daughters into one MS1 spectrum.
                case MODE.MS1:
                case MODE.MS1_FromDaughterSpectra:
                    outStream.WriteLine("<cvParam accession=\"MS:1000579\" cvRef=\"MS\" name=\"MS1 spectrum\"/>");
                    break;
            }

            //   <cvParam cvRef="MS" accession="MS:1000127" name="centroid spectrum"/> 
            outStream.WriteLine("<cvParam cvRef=\"MS\" accession=\"MS:1000127\" name=\"centroid spectrum\"/>");
            // User parameters are built by MzDataConverter.getUserParam from a name and a value.
            outStream.WriteLine(MzDataConverter.getUserParam("UNIFI", "Talrelor UNIFI processed data converted to mzML."));
            // Records the spectra type as its enum name. With no DDA data this is whatever
            // SpectraType2 already held.
            outStream.WriteLine(MzDataConverter.getUserParam("SpectraType", Spectra.SpectraType2.ToString()));
            //</fileContent>
            outStream.WriteLine("</fileContent>");
        }

        /// <summary>
        /// Method to write the file description element.
        /// </summary>
        /// <param name="outStream"></param>
        private void WriteFileDescription(TextWriter outStream)
        {
            //<fileDescription>
            outStream.WriteLine("<fileDescription>");
            // The file content is the only child written inside fileDescription.
            WriteFileContent(outStream);
            //</fileDescription>
            outStream.WriteLine("</fileDescription>");
        }

        /// <summary>
        /// Static method to write instrument configuration list.
        /// </summary>
        /// <param name="spectra"></param>
        /// <param name="outStream"></param>
        private static void WriteInstrumentConfigurationList(Spectra spectra, TextWriter outStream)
        {
            // Taken from the instrument mode, or "Unknown" when there are no parameters. WriteRun
            // computes the same value so its reference matches this id.
            string instrumentId = GetInstrumentId(spectra);
            //   <instrumentConfigurationList count="1">
            outStream.WriteLine("<instrumentConfigurationList count=\"1\">");
            //      <instrumentConfiguration id="...">
            outStream.Write("<instrumentConfiguration id=\"");
            // Inserted into the attribute as it is, so the mode string must not contain characters
            // that need escaping in XML.
            outStream.Write(instrumentId);
            outStream.WriteLine("\">");
            // The instrument model term is written with an empty value.
            outStream.WriteLine("<cvParam accession=\"MS:1000126\" cvRef=\"MS\" name=\"Talrelor instrument model\" value=\"\"/>");

            //      </instrumentConfiguration>
            //   </instrumentConfigurationList>
            outStream.WriteLine("</instrumentConfiguration>");
            outStream.WriteLine("</instrumentConfigurationList>");
        }

        /// <summary>
        /// Static method to write the MaldiMS parameter.
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="outStream"></param>
        private static void WriteMaldiMSProcessingParameters(ProcessingParameters parameters, TextWriter outStream)
        {
            // The cast throws unless the parameters are MSParameters. Only survey settings are
            // written.
            var msParams = (MSParameters)parameters;
            outStream.WriteLine(msParams.GetSurveyMzML());
        }

        /// <summary>
        /// Static method to write the MsPSD parameter.
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="outStream"></param>
        private static void WriteMaldiPSDProcessingParameters(ProcessingParameters parameters, TextWriter outStream)
        {
            // The cast throws unless the parameters are MaldiPSDParameters.
            var msParams = (MaldiPSDParameters)parameters;

            outStream.WriteLine(msParams.GetSurveyMzML());
            outStream.WriteLine(msParams.GetDaughterMzML());
        }

        /// <summary>
        /// Static method to write the MaldiMSMS parameter.
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="outStream"></param>
        private static void WriteMaldiQtofMSMSProcessingParameters(ProcessingParameters parameters, TextWriter outStream)
        {
            // The cast throws unless the parameters are MQTOFParameters.
            var mQtofParams = (MQTOFParameters)parameters;

            outStream.WriteLine(mQtofParams.GetSurveyMzML());
            outStream.WriteLine(mQtofParams.GetDaughterMzML());
        }

        /// <summary>
        /// Method which writes the run element.
        /// </summary>
        /// <param name="spectra"></param>
        /// <param name="outStream"></param>
        private void WriteRun(Spectra spectra, TextWriter outStream)
        {
            //  <run id="RN1" defaultInstrumentConfigurationRef="..." sampleRef="SMP1">

            string instrumentId = GetInstrumentId(spectra);
            // The run id and sampleRef are fixed. sampleRef must match the sample id written by
            // WriteSampleList.
            outStream.Write("<run id=\"RN1\" defaultInstrumentConfigurationRef=\"");
            outStream.Write(instrumentId);
            // Closes only the start tag. The spectrum list follows inside the run.
            outStream.WriteLine("\" sampleRef=\"SMP1\">");

            // Every MODE value has a case, so the run always holds the output of exactly one
            // spectrum-list writer, which may itself write nothing.
            switch (mode)
            {
                case MODE.MSN:
                    // Writes one MS2 spectrum per precursor peak, with that precursor's daughter
                    // peaks as its data.
                    WriteMSNSpectrumList(spectra, outStream);
                    break;
                case MODE.MS1:
                    // Writes the precursor spectrum as one MS1 spectrum.
                    WriteMS1SpectrumList(spectra, outStream, false);
                    break;
                case MODE.MS1_FromDaughterSpectra:
                    // Merges the peaks of all daughter spectra into one MS1 spectrum.
                    WriteMS1SpectrumList(spectra, outStream, true);
                    break;
            }

            //  </run>
            outStream.WriteLine("</run>");
        }

        /// <summary>
        /// Static helper method to retrieve the instrument id based on processing parameter.
        /// </summary>
        /// <param name="spectra"></param>
        /// <returns></returns>
        private static string GetInstrumentId(Spectra spectra)
        {
            var parameters = spectra.ProcessingParameters;

            // Used both as an XML id and as an id reference. Null parameters give "Unknown" in
            // both places.
            return parameters != null ? parameters.GetInstrumentMode() : "Unknown";
        }

        /// <summary>
        /// Static method to write sample list.
        /// </summary>
        /// <param name="spectra"></param>
        /// <param name="outStream"></param>
        private static void WriteSampleList(Spectra spectra, TextWriter outStream)
        {
            // Always exactly one sample, with id SMP1.
            outStream.WriteLine("<sampleList count=\"1\">");
            // The raw file name becomes the sample name. SecurityElement.Escape replaces the
            // characters that are not allowed in an XML attribute value, such as quotes,
            // ampersands and angle brackets.
            outStream.Write("<sample id=\"SMP1\" name=\"");
            // The raw file name is escaped for the XML attribute.
            outStream.Write(SecurityElement.Escape(spectra.GetRawFilename()));
            outStream.WriteLine("\"/>");
            // Closes the list opened with count 1.
            outStream.WriteLine("</sampleList>");
        }

        /// <summary>
        /// Static method to write software list.
        /// </summary>
        /// <param name="outStream"></param>
        private static void WriteSoftwareList(TextWriter outStream)
        {
            // The count matches the single software element below.
            outStream.WriteLine("<softwareList count=\"1\">");

            // This id is what both processingMethod elements in WriteDataProcessingList name as
            // softwareRef.
            outStream.WriteLine("<software id=\"Unifi\" version=\"1\">");
            outStream.WriteLine("<cvParam accession=\"MS:1001796\" cvRef=\"MS\" name=\"Unify\"/>");
            outStream.WriteLine("</software>");

            outStream.WriteLine("</softwareList>");
        }

        /// <summary>
        /// Static method which write the MSN spectrum list.
        /// MSN pattern: one msn spectrum for one precursor.
        /// Data reside in the m/z range, intensity range fields.
        /// </summary>
        /// <param name="spectra"></param>
        /// <param name="outStream"></param>
        private static void WriteMSNSpectrumList(Spectra spectra, TextWriter outStream)
        {
            // As in the MS1 writer, no precursor spectrum means no spectrumList is written.
            if (null == spectra.PrecursorSpectrum)
            {
                // The method returns before the opening tag, so the run element closes with no
                // spectrumList inside it.
                return;
            }

            // Decided once from the precursor spectrum. Either every precursor gets the drift-time
            // parameters or none does.
            bool hasDriftTimeValues = spectra.PrecursorSpectrum.HasDriftTimeValues();
            // spectrumList, with count
            Spectrum spectrum = spectra.PrecursorSpectrum;
            // The count is the precursor spectrum's peak count.
            int count = spectrum.NumberOfPeaks;
            WriteData("<spectrumList defaultDataProcessingRef=\"Unifi_data_processing\" count=\"", outStream, false);
            WriteData(count.ToString(CultureInfo.InvariantCulture), outStream, false);
            WriteData("\">", outStream, true);

            // Copies the precursor peaks out of the peak map into a list so they can be sorted
            // without touching the map.
            var precursors = new List<Peak>(spectra.PrecursorSpectrum.PeakMap.Values);
            IComparer<Peak> comparator = new PeakComparator(PeakComparator.COMPAREBYMODE.COMPARE_BY_PEAK_ID, true);
            // Sorted by peak id, so spectrum indexes follow precursor ids rather than the map's
            // enumeration order.
            precursors.Sort(comparator);

            // Each peak represent a precursor
            foreach (var lePeak in precursors.Where(lePeak => null != lePeak))
            {
                // spectrum, with id="merged=${lePeak.PeakId - 1}"
                int index = lePeak.PeakId - 1;
                // Looked up by the precursor's own id, the key AddSpectra used. A precursor with
                // no daughter entry gives null, and the helpers below then return 0.
                Spectrum spec = spectra.GetDaughterSpectrum(lePeak.PeakId);

                // Get dynamic range values, etc.
                int peakCount = spec == null ? 0 : spec.NumberOfPeaks;
                // Lowest and highest m/z come from the daughter peaks, not from the precursor, and
                // are 0 when there are none.
                double lowestMZ = GetMZ(spec, false);
                double highestMZ = GetMZ(spec, true);
                double totalIonCurrentValue = GetTotalIonCurrent(spec);
                double basePeakMZValue = GetBasePeakMZ(spec);
                double basePeakIntensityValue = GetBasePeakIntensity(spec);
                // Math.Round uses banker's rounding by default. An average charge of 2.6 gives 3,
                // but 2.5 gives 2 and 3.5 gives 4.
                int chargeValue = (int)Math.Round(lePeak.GetBestAvailableChargeValue());

                // Ids are zero-based: a precursor with PeakId 3 gives id "merged=2" and index 2.
                // With ids 1 to n from AddPrecursorProducts, the indexes run from 0 to n−1.
                WriteData("<spectrum id=\"merged=", outStream, false);
                WriteData(index.ToString(CultureInfo.InvariantCulture), outStream, false);
                WriteData("\" index=\"", outStream, false);
                WriteData(index.ToString(CultureInfo.InvariantCulture), outStream, false);
                WriteData("\" defaultArrayLength=\"", outStream, false);
                WriteData(peakCount.ToString(CultureInfo.InvariantCulture), outStream, false);
                WriteData("\">", outStream, true);


                // for whatever metadata we have available.
                //       <cvParam accession="MS:1000580" cvRef="MS" name="MSn Spectrum"/>
                WriteData("<cvParam accession=\"MS:1000580\" cvRef=\"MS\" name=\"MSn spectrum\"/>", outStream,
                          true);
                //       <cvParam accession="MS:1000511" cvRef="MS" name="mS level" value="2"/>
                WriteData("<cvParam accession=\"MS:1000511\" cvRef=\"MS\" name=\"ms level\" value=\"2\"/>",
                          outStream, true);
                //       <cvParam accession="MS:1000127" cvRef="MS" name="centroid spectrum"/>
                WriteData("<cvParam accession=\"MS:1000127\" cvRef=\"MS\" name=\"centroid spectrum\"/>", outStream,
                          true);
                //       <cvParam accession="MS:1000796" cvRef="MS" name="spectrum title" value="PeakId"/>
                WriteData("<cvParam accession=\"MS:1000796\" cvRef=\"MS\" name=\"spectrum title\" value=\"", outStream, false);
                // The spectrum title is the precursor's PeakId itself, one more than the index
                // written above.
                WriteData(lePeak.PeakId.ToString(CultureInfo.InvariantCulture), outStream, false);
                WriteData("\"/>", outStream, true);
                //       <cvParam accession="MS:1000130" cvRef="MS" name="positive scan"/>
                WriteData("<cvParam accession=\"MS:1000130\" cvRef=\"MS\" name=\"positive scan\"/>", outStream, true);
                //       <cvParam accession="MS:1000341" cvRef="MS" name="precursor ion spectrum"/>
                WriteData("<cvParam accession=\"MS:1000341\" cvRef=\"MS\" name=\"precursor ion spectrum\"/>",
                          outStream, true);
                //       <cvParam accession="MS:1000528" cvRef="MS" name="lowest observed m/z" value="0"/>
                WriteData("<cvParam accession=\"MS:1000528\" cvRef=\"MS\" name=\"lowest observed m/z\" value=\"",
                          outStream, false);
                // Every number is formatted with the invariant culture so decimals use a dot
                // whatever the machine's locale is.
                WriteData(lowestMZ.ToString(CultureInfo.InvariantCulture), outStream, false);
                WriteData("\"/>", outStream, true);
                //       <cvParam accession="MS:1000527" cvRef="MS" name="highest observed m/z" value="0"/>
                WriteData("<cvParam accession=\"MS:1000527\" cvRef=\"MS\" name=\"highest observed m/z\" value=\"",
                          outStream, false);
                WriteData(highestMZ.ToString(CultureInfo.InvariantCulture), outStream, false);
                WriteData("\"/>", outStream, true);
                //       <cvParam accession="MS:1000285" cvRef="MS" name="total ion current"/>
                WriteData("<cvParam accession=\"MS:1000285\" cvRef=\"MS\" name=\"total ion current\" value=\"",
                          outStream, false);
                WriteData(totalIonCurrentValue.ToString(CultureInfo.InvariantCulture), outStream, false);
                WriteData("\"/>", outStream, true);
                //       <cvParam accession="MS:1000504" cvRef="MS" name="base peak m/z" value="609.8"/>
                WriteData("<cvParam accession=\"MS:1000504\" cvRef=\"MS\" name=\"base peak m/z\" value=\"",
                          outStream, false);
                WriteData(basePeakMZValue.ToString(CultureInfo.InvariantCulture), outStream, false);
                WriteData("\"/>", outStream, true);
                //       <cvParam accession="MS:1000505" cvRef="MS" name="base peak intensity" value="5.5E5"/>
                WriteData("<cvParam accession=\"MS:1000505\" cvRef=\"MS\" name=\"base peak intensity\" value=\"",
                          outStream, false);
                WriteData(basePeakIntensityValue.ToString(CultureInfo.InvariantCulture), outStream, false);
                WriteData("\"/>", outStream, true);
                //       <scanList count="1">
                WriteData("<scanList count=\"1\">", outStream, true);
                //         <cvParam accession="MS:1000795" cvRef="MS" name="no combination"/>
                WriteData("<cvParam accession=\"MS:1000795\" cvRef=\"MS\" name=\"no combination\"/>", outStream,
                          true);
                //         <scan>
                WriteData("<scan>", outStream, true);
                //        <cvParam accession="MS:1000016" cvRef="MS" name="scan start time" value="17.4366" unitCvRef="UO" unitAccession="UO:0000031" unitName="minute" />
                WriteData("<cvParam accession=\"MS:1000016\" cvRef=\"MS\" name=\"scan start time\" value=\"", outStream, false);
                // The precursor's retention time is written as the scan start time, labelled in
                // minutes.
                WriteData(lePeak.RetentionTime.ToString(CultureInfo.InvariantCulture), outStream, false);
                WriteData("\" unitCvRef=\"UO\" unitAccession=\"UO:0000031\" unitName=\"minute\"/>", outStream, true);
                WriteData("</scan>", outStream, true);
                WriteData("</scanList>", outStream, true);
                //<precursorList count="1">
                WriteData("<precursorList count=\"1\">", outStream, true);
                WriteData("<precursor>", outStream, true);
                // <selectedIonList count="1">
                WriteData("<selectedIonList count=\"1\">", outStream, true);
                WriteData("<selectedIon>", outStream, true);
                //         <cvParam accession="MS:1000744" cvRef="MS" name="selected ion m/z" value="557.2753730009" unitCvRef="MS" unitName="m/z" unitAccession="MS:1000040"/>
                WriteData("<cvParam accession=\"MS:1000744\" cvRef=\"MS\" name=\"selected ion m/z\" unitAccession=\"MS:1000040\" unitCvRef=\"MS\" unitName=\"m/z\" value=\"", outStream, false);
                // The selected ion m/z takes the precursor's best available m/z value rather than
                // its mass.
                WriteData(lePeak.GetBestAvailableMassChargeValue().ToString(CultureInfo.InvariantCulture), outStream, false);
                WriteData("\"/>", outStream, true); 
                //         <cvParam accession="MS:1000041" cvRef="MS" name="charge state" value="2"/>
                WriteData("<cvParam accession=\"MS:1000041\" cvRef=\"MS\" name=\"charge state\" value=\"", outStream, false);
                // Writes the rounded integer charge computed before the spectrum element.
                WriteData(chargeValue.ToString(CultureInfo.InvariantCulture), outStream, false);
                WriteData("\"/>", outStream, true);
                //         <cvParam accession="MS:1000042" cvRef="MS" name="intensity" value="140180" unitCvRef="MS" unitName="number of counts" unitAccession="MS:1000131"/>
                WriteData("<cvParam accession=\"MS:1000042\" cvRef=\"MS\" name=\"intensity\" unitAccession=\"MS:1000131\" unitCvRef=\"MS\" unitName=\"number of counts\" value=\"", outStream, false);
                WriteData(lePeak.Intensity.ToString(CultureInfo.InvariantCulture), outStream, false);
                WriteData("\"/>", outStream, true);
                // Written only when the precursor spectrum has drift-time values. Both the
                // millisecond term and the bins user parameter read values that
                // TryExtractComponent set from the same Mobility number.
                if (hasDriftTimeValues)
                {
                    WriteData("<cvParam accession=\"MS:1002476\" cvRef=\"MS\" name=\"ion mobility drift time\" value=\"", outStream, false);
                    WriteData(lePeak.DriftTimeInMilliseconds.ToString(CultureInfo.InvariantCulture), outStream, false);
                    WriteData("\" unitCvRef=\"UO\" unitAccession=\"UO:0000028\" unitName=\"millisecond\" />", outStream,
                              true);
                    WriteData(MzDataConverter.getUserParam("drift time in bins", "float", lePeak.DriftTimeInBins.ToString(CultureInfo.InvariantCulture)), outStream, true);
                }
                //     </selectedIon>
                WriteData("</selectedIon>", outStream, true);
                //   </selectedIonList>
                WriteData("</selectedIonList>", outStream, true);
                //   <activation>
                WriteData("<activation>", outStream, true);
                // Only ETDMode gives the ETD term. Every other dissociation value, including CID,
                // is written as collision-induced dissociation.
                WriteData(Spectrum.ETDMode == lePeak.DissociationMode ?
                           "<cvParam cvRef=\"MS\" accession=\"MS:1000598\" name=\"electron transfer dissociation\"/>" :
                           "<cvParam cvRef=\"MS\" accession=\"MS:1000133\" name=\"collision-induced dissociation\"/>",
                          outStream, true);
                //   </activation>
                WriteData("</activation>", outStream, true);
                // </precursor>
                WriteData("</precursor>", outStream, true);
                // </precursorList>
                WriteData("</precursorList>", outStream, true);

                // The three arrays are filled in one pass, so entry i of each describes the same
                // daughter peak.
                List<double> massArray = new List<double>(), intensityArray = new List<double>(), chargeArray = new List<double>();
                // With no daughter spectrum the arrays stay empty, and the check below then skips
                // the whole binary data list.
                if (spec != null)
                {
                    // binaryDataArrayList, with count
                    var daughters = new List<Peak>(spec.PeakMap.Values);
                    // Null entries in the peak map are skipped. Products are listed in the order
                    // of the map's values, without sorting.
                    foreach (var hePeak in daughters.Where(hePeak => null != hePeak))
                    {
                        // Daughter arrays use Mass, which AddSpectra fills from MHPlus, while the
                        // precursor's selected ion uses its m/z value.
                        massArray.Add(hePeak.Mass);
                        intensityArray.Add(hePeak.Intensity);
                        // Charges are rounded to whole numbers but stored as doubles, which is why
                        // the charge array is also described as 64-bit float.
                        chargeArray.Add((int)Math.Round(hePeak.GetBestAvailableChargeValue()));
                    }
                }
                // All three lists grow together, so this is true exactly when at least one
                // non-null daughter peak exists.
                if (massArray.Count > 0 && intensityArray.Count > 0 && chargeArray.Count > 0)
                {
                    WriteData("<binaryDataArrayList count=\"", outStream, false);
                    // The count must equal the number of binaryDataArray elements written below:
                    // m/z, intensity and charge.
                    const int totalDataArrays = 3;
                    WriteData(totalDataArrays.ToString(CultureInfo.InvariantCulture), outStream, false);
                    WriteData("\">", outStream, true);

                    // binaryDataArray mz, with encodedLength & binary array
                    string massArrayString = Base64.encodeBytes(NumberUtils.Convert(massArray, ByteOrder.LITTLE_ENDIAN));
                    WriteData("<binaryDataArray encodedLength=\"", outStream, false);
                    // encodedLength is the length of the Base64 text. For example, two doubles are
                    // 16 bytes, which encode to 24 Base64 characters.
                    WriteData(massArrayString.Length.ToString(CultureInfo.InvariantCulture), outStream, false);
                    WriteData("\" dataProcessingRef=\"Unifi_data_processing\">", outStream, true);
                    WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000523\" name=\"64-bit float\"/>", outStream, true);
                    WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000576\" name=\"no compression\"/>", outStream, true);
                    WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000514\" name=\"m/z array\" unitCvRef=\"MS\" unitAccession=\"MS:1000040\" unitName=\"m/z\"/>", outStream, true);
                    WriteData("<binary>", outStream, true);
                    WriteData(massArrayString, outStream, true);
                    WriteData("</binary>", outStream, true);
                    WriteData("</binaryDataArray>", outStream, true);

                    // binaryDataArray intensity, with encodedLength & binary array
                    string intensityArrayString = Base64.encodeBytes(NumberUtils.Convert(intensityArray, ByteOrder.LITTLE_ENDIAN));
                    WriteData("<binaryDataArray encodedLength=\"", outStream, false);
                    WriteData(intensityArrayString.Length.ToString(CultureInfo.InvariantCulture), outStream, false);
                    WriteData("\" dataProcessingRef=\"Unifi_data_processing\">", outStream, true);
                    WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000523\" name=\"64-bit float\"/>", outStream, true);
                    WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000576\" name=\"no compression\"/>", outStream, true);
                    WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000515\" name=\"intensity array\" unitCvRef=\"MS\" unitAccession=\"MS:1000131\" unitName=\"number of counts\"/>", outStream, true);
                    WriteData("<binary>", outStream, true);
                    WriteData(intensityArrayString, outStream, true);
                    WriteData("</binary>", outStream, true);
                    WriteData("</binaryDataArray>", outStream, true);

                    // binaryDataArray charge, with encodedLength & binary array
                    string chargeArrayString = Base64.encodeBytes(NumberUtils.Convert(chargeArray, ByteOrder.LITTLE_ENDIAN));
                    WriteData("<binaryDataArray encodedLength=\"", outStream, false);
                    WriteData(chargeArrayString.Length.ToString(CultureInfo.InvariantCulture), outStream, false);
                    WriteData("\" dataProcessingRef=\"Unifi_data_processing\">", outStream, true);
                    WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000523\" name=\"64-bit float\"/>", outStream, true);
                    WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000576\" name=\"no compression\"/>", outStream, true);
                    WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000516\" name=\"charge array\"/>", outStream, true);
                    WriteData("<binary>", outStream, true);
                    WriteData(chargeArrayString, outStream, true);
                    WriteData("</binary>", outStream, true);
                    WriteData("</binaryDataArray>", outStream, true);

                    //   </binaryDataArrayList>
                    WriteData("</binaryDataArrayList>", outStream, true);
                }
                //  </spectrum>
                WriteData("</spectrum>", outStream, true);
            }

            //</spectrumList>
            WriteData("</spectrumList>", outStream, true);
        }

        /// <summary>
        /// Static method which writes the MS1 spectrum list.
        /// MS Survey Scan format mode: only one spectrum element exists in the entire spectrumList. 
        /// The precursor parameter in the binaryDataArrayList is empty.
        /// </summary>
        /// <param name="spectra"></param>
        /// <param name="outStream"></param>
        /// <param name="useDaughterSpectra"></param>
        private static void WriteMS1SpectrumList(Spectra spectra, TextWriter outStream, bool useDaughterSpectra)
        {
            // Chosen from the flag: either a new spectrum built from all daughter peaks, or the
            // precursor spectrum itself.
            Spectrum spectrumToUse;
            if (useDaughterSpectra)
            {
                // The merged spectrum holds the same peak objects that SelectMany reads from the
                // daughter spectra, and it is not stored on Spectra.
                spectrumToUse = new Spectrum();
                spectra.DaughterSpectra.Values.SelectMany(s => s.PeakMap.Values).Select((p, index) =>
                {
                    // Ids are reassigned in the order SelectMany yields peaks. With two daughters
                    // of 2 and 3 peaks they become 1 to 5. This sets PeakId on the daughter peaks
                    // read from the spectra, which AddSpectra had numbered from 0 within each
                    // daughter.
                    p.PeakId = index + 1;
                    return p;
                }).ToList().ForEach(p => spectrumToUse.AddPeak(p));
            }
            else
            {
                // Null when no precursor spectrum was set, in which case the return below skips
                // the whole list.
                spectrumToUse = spectra.PrecursorSpectrum;
            }

            if (null == spectrumToUse)
            {
                // Returns before the spectrumList tag, so the run element closes empty.
                return;
            }

            // When drift-time values exist, two extra arrays are written and the array count rises
            // from 4 to 6.
            bool hasDriftTimeValues = spectrumToUse.HasDriftTimeValues();
            List<double> massArray = new List<double>();
            List<double> intensityArray = new List<double>();
            List<double> chargeArray = new List<double>();
            List<double> timeArray = new List<double>();
            List<double> driftTimeInBins = new List<double>();
            List<double> driftTimeInMS = new List<double>();

            // Copies the peak map's values. Null entries are skipped in the loop, so every array
            // has one entry per non-null peak, in the same order.
            var spec = new List<Peak>(spectrumToUse.PeakMap.Values);
            foreach (var lePeak in spec.Where(lePeak => null != lePeak))
            {
                // MS1 arrays use the best available m/z value, not Mass as the MSn daughter arrays
                // do.
                massArray.Add(lePeak.GetBestAvailableMassChargeValue());
                intensityArray.Add(lePeak.Intensity);
                // Charges use the same banker's rounding as in the MSn writer, for example 2.5
                // becomes 2, and are stored as doubles.
                chargeArray.Add((int)Math.Round(lePeak.GetBestAvailableChargeValue()));
                timeArray.Add(lePeak.RetentionTime);
                driftTimeInBins.Add(lePeak.DriftTimeInBins);
                // Drift-time lists are filled for every peak even when they are not written, which
                // keeps all six lists the same length.
                driftTimeInMS.Add(lePeak.DriftTimeInMilliseconds);
            }

            // get Max and min mz.
            double highestMZ = GetMZ(spectrumToUse, true);
            // Minimum and maximum skip NaN values and values equal to int.MinValue, and are 0 when
            // nothing remains.
            double lowestMZ = GetMZ(spectrumToUse, false);

            // Retrieve other infos.
            double basePeakMZValue = GetBasePeakMZ(spectrumToUse);
            double basePeakIntensityValue = GetBasePeakIntensity(spectrumToUse);
            double totalIonCurrentValue = GetTotalIonCurrent(spectrumToUse);
            // The earliest retention time among the peaks becomes the single scan start time.
            double startScanTimeValue = GetScanTime(spectrumToUse, true);

            // spectrumList, with count
            //<spectrumList defaultDataProcessingRef="Unifi_data_processing" count="1">
            WriteData("<spectrumList defaultDataProcessingRef=\"Unifi_data_processing\" count=\"1\">", outStream, true);

            // spectrum, with id="merged"
            WriteData("<spectrum id=\"merged=0\" index=\"0\" defaultArrayLength=\"", outStream, false);
            // The array length comes from the number of peaks actually collected, so skipped null
            // peaks are not counted.
            WriteData(massArray.Count.ToString(CultureInfo.InvariantCulture), outStream, false);
            WriteData("\">", outStream, true);

            // for whatever metadata we have available,
            // <cvParam cvRef="MS" accession="MS:1000579" name="MS1 spectrum"/>
            WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000579\" name=\"MS1 spectrum\"/>", outStream, true);
            // <cvParam cvRef="MS" accession="MS:1000511" name="ms level" value="1"/>
            WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000511\" name=\"ms level\" value=\"1\"/>", outStream, true);

            // <cvParam cvRef="MS" accession="MS:1000127" name="centroid spectrum"/>
            WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000127\" name=\"centroid spectrum\"/>", outStream, true);
            
            // <cvParam cvRef="MS" accession="MS:1000130" name="positive scan"/>
            WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000130\" name=\"positive scan\"/>", outStream, true);
            
            // <cvParam cvRef="MS" accession="MS:1000341" name="precursor ion spectrum"/>
            WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000341\" name=\"precursor ion spectrum\"/>", outStream, true);
            
            // <cvParam accession="MS:1000528" cvRef="MS" name="lowest observed m/z" unitAccession="MS:1000040" unitCvRef="MS" unitName="m/z" value="50.00488"/>
            WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000528\" name=\"lowest observed m/z\" value=\"", outStream, false);
            WriteData(lowestMZ.ToString(CultureInfo.InvariantCulture), outStream, false);
            WriteData("\" unitAccession=\"MS:1000040\" unitName=\"m/z\"/>", outStream, true);

            // <cvParam accession="MS:1000527" cvRef="MS" name="highest observed m/z" unitAccession="MS:1000040" unitCvRef="MS" unitName="m/z" value="1986.00488037109"/>
            WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000527\" name=\"highest observed m/z\" value=\"", outStream, false);
            WriteData(highestMZ.ToString(CultureInfo.InvariantCulture), outStream, false);
            WriteData("\" unitAccession=\"MS:1000040\" unitName=\"m/z\"/>", outStream, true);
            
            // <cvParam accession="MS:1000504" cvRef="MS" name="base peak m/z" unitAccession="MS:1000040" unitCvRef="MS" unitName="m/z" value="195.098732"/>
            WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000504\" name=\"base peak m/z\" value=\"", outStream, false);
            WriteData(basePeakMZValue.ToString(CultureInfo.InvariantCulture), outStream, false);
            WriteData("\" unitAccession=\"MS:1000040\" unitName=\"m/z\"/>", outStream, true);
            
            // <cvParam accession="MS:1000505" cvRef="MS" name="base peak intensity" unitAccession="MS:1000131" unitCvRef="MS" unitName="number of counts" value="1.02084804083337E297"/>
            WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000505\" name=\"base peak intensity\" value=\"", outStream, false);
            WriteData(basePeakIntensityValue.ToString(CultureInfo.InvariantCulture), outStream, false);
            WriteData("\" unitAccession=\"MS:1000131\" unitName=\"number of counts\"/>", outStream, true);
            
            // <cvParam cvRef="MS" accession="MS:1000285" name="total ion current" unitAccession="MS:1000131" unitCvRef="MS" unitName="number of counts" value="2.38606893099818E300"/>
            WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000285\" name=\"total ion current\" value=\"", outStream, false);
            WriteData(totalIonCurrentValue.ToString(CultureInfo.InvariantCulture), outStream, false);
            WriteData("\"/>", outStream, true);
            
            // <scanList count="1">
            WriteData("<scanList count=\"1\">", outStream, true);
            
            // <cvParam cvRef="MS" accession="MS:1000795" name="no combination"/>
            WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000795\" name=\"no combination\"/>", outStream, true);
            
            // <scan >
            WriteData("<scan>", outStream, true);
            
            // <cvParam accession="MS:1000016" cvRef="MS" name="scan start time" unitAccession="UO:0000031" unitCvRef="MS" unitName="minute" value="17.5333123779297"/>
            WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000016\" name=\"scan start time\" value=\"", outStream, false);
            WriteData(startScanTimeValue.ToString(CultureInfo.InvariantCulture), outStream, false);
            WriteData("\" unitAccession=\"UO:0000031\" unitName=\"minute\"/>", outStream, true);
            
            // </scan>
            WriteData("</scan>", outStream, true);
            
            // </scanList>
            WriteData("</scanList>", outStream, true);

            // binaryDataArrayList, with count
            WriteData("<binaryDataArrayList count=\"", outStream, false);
            // The count must match the binaryDataArray elements written below: m/z, intensity,
            // charge and time, plus the two drift-time arrays only when drift-time values exist.
            var totalDataArrays = hasDriftTimeValues ? 6 : 4;
            WriteData(totalDataArrays.ToString(CultureInfo.InvariantCulture), outStream, false);
            WriteData("\">", outStream, true);

            // binaryDataArray mz, with encodedLength & binary array
            string massArrayString = Base64.encodeBytes(NumberUtils.Convert(massArray, ByteOrder.LITTLE_ENDIAN));
            WriteData("<binaryDataArray encodedLength=\"", outStream, false);
            // As in the MSn writer, encodedLength is the Base64 text length. Eight bytes per value
            // means three values, 24 bytes, encode to 32 characters.
            WriteData(massArrayString.Length.ToString(CultureInfo.InvariantCulture), outStream, false);
            WriteData("\" dataProcessingRef=\"Unifi_data_processing\">", outStream, true);

            WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000523\" name=\"64-bit float\"/>", outStream, true);
            WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000576\" name=\"no compression\"/>", outStream, true);
            WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000514\" name=\"m/z array\" unitCvRef=\"MS\" unitAccession=\"MS:1000040\" unitName=\"m/z\"/>", outStream, true);

            WriteData("<binary>", outStream, true);
            WriteData(massArrayString, outStream, true);
            WriteData("</binary>", outStream, true);

            WriteData("</binaryDataArray>", outStream, true);

            // binaryDataArray intensity, with encodedLength & binary array
            string intensityArrayString = Base64.encodeBytes(NumberUtils.Convert(intensityArray, ByteOrder.LITTLE_ENDIAN));
            WriteData("<binaryDataArray encodedLength=\"", outStream, false);
            WriteData(intensityArrayString.Length.ToString(CultureInfo.InvariantCulture), outStream, false);
            WriteData("\" dataProcessingRef=\"Unifi_data_processing\">", outStream, true);

            WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000523\" name=\"64-bit float\"/>", outStream, true);
            WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000576\" name=\"no compression\"/>", outStream, true);
            WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000515\" name=\"intensity array\" unitCvRef=\"MS\" unitAccession=\"MS:1000131\" unitName=\"number of counts\"/>", outStream, true);

            WriteData("<binary>", outStream, true);
            WriteData(intensityArrayString, outStream, true);
            WriteData("</binary>", outStream, true);

            WriteData("</binaryDataArray>", outStream, true);

            // binaryDataArray charge, with encodedLength & binary array
            string chargeArrayString = Base64.encodeBytes(NumberUtils.Convert(chargeArray, ByteOrder.LITTLE_ENDIAN));
            WriteData("<binaryDataArray encodedLength=\"", outStream, false);
            WriteData(chargeArrayString.Length.ToString(CultureInfo.InvariantCulture), outStream, false);
            WriteData("\" dataProcessingRef=\"Unifi_data_processing\">", outStream, true);

            WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000523\" name=\"64-bit float\"/>", outStream, true);
            WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000576\" name=\"no compression\"/>", outStream, true);
            WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000516\" name=\"charge array\"/>", outStream, true);

            WriteData("<binary>", outStream, true);
            WriteData(chargeArrayString, outStream, true);
            WriteData("</binary>", outStream, true);

            WriteData("</binaryDataArray>", outStream, true);

            // binaryDataArray time, with encodedLength & binary array
            string timeArrayString = Base64.encodeBytes(NumberUtils.Convert(timeArray, ByteOrder.LITTLE_ENDIAN));
            WriteData("<binaryDataArray encodedLength=\"", outStream, false);
            WriteData(timeArrayString.Length.ToString(CultureInfo.InvariantCulture), outStream, false);
            WriteData("\" dataProcessingRef=\"Unifi_data_processing\">", outStream, true);

            WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000523\" name=\"64-bit float\"/>", outStream, true);
            WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000576\" name=\"no compression\"/>", outStream, true);
            WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000595\" name=\"time array\"/>", outStream, true);

            WriteData("<binary>", outStream, true);
            WriteData(timeArrayString, outStream, true);
            WriteData("</binary>", outStream, true);

            WriteData("</binaryDataArray>", outStream, true);

            // Same test as the array count above, so the declared count and the arrays written
            // always agree.
            if (hasDriftTimeValues)
            {
                // binaryDataArray driftTimeInBins, with encodedLength & binary array
                string driftTimeInBinsArrayString = Base64.encodeBytes(NumberUtils.Convert(driftTimeInBins, ByteOrder.LITTLE_ENDIAN));
                WriteData("<binaryDataArray encodedLength=\"", outStream, false);
                WriteData(driftTimeInBinsArrayString.Length.ToString(CultureInfo.InvariantCulture), outStream, false);
                WriteData("\" dataProcessingRef=\"Unifi_data_processing\">", outStream, true);

                WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000523\" name=\"64-bit float\"/>", outStream, true);
                WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000576\" name=\"no compression\"/>", outStream, true);
                WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000786\" name=\"non-standard data array\"/>", outStream, true);

                WriteData("<binary>", outStream, true);
                WriteData(driftTimeInBinsArrayString, outStream, true);
                WriteData("</binary>", outStream, true);

                WriteData("</binaryDataArray>", outStream, true);

                // binaryDataArray driftTimeInMillisecond, with encodedLength & binary array
                string driftTimeInMillisecondArrayString = Base64.encodeBytes(NumberUtils.Convert(driftTimeInMS, ByteOrder.LITTLE_ENDIAN));
                WriteData("<binaryDataArray encodedLength=\"", outStream, false);
                WriteData(driftTimeInMillisecondArrayString.Length.ToString(CultureInfo.InvariantCulture), outStream, false);
                WriteData("\" dataProcessingRef=\"Unifi_data_processing\">", outStream, true);

                WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000523\" name=\"64-bit float\"/>", outStream, true);
                WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000576\" name=\"no compression\"/>", outStream, true);
                WriteData("<cvParam cvRef=\"MS\" accession=\"MS:1000786\" name=\"non-standard data array\"/>", outStream, true);

                WriteData("<binary>", outStream, true);
                WriteData(driftTimeInMillisecondArrayString, outStream, true);
                WriteData("</binary>", outStream, true);

                WriteData("</binaryDataArray>", outStream, true);
            }

            // </binaryDataArrayList>
            WriteData("</binaryDataArrayList>", outStream, true);

            // </spectrum>
            WriteData("</spectrum>", outStream, true);

            // </spectrumList>
            WriteData("</spectrumList>", outStream, true);
        }

        /// <summary>
        /// Static method to get the mz values from spectrum.
        /// </summary>
        /// <param name="spectrum"></param>
        /// <param name="highestMZ"></param>
        /// <returns></returns>
        private static double GetMZ(Spectrum spectrum, bool highestMZ)
        {
            // A null spectrum or a null peak map gives 0 for both the lowest and the highest m/z.
            if (null == spectrum || null == spectrum.PeakMap)
            {
                return 0;
            }

            // Values that are NaN or equal to int.MinValue are left out, so those entries never
            // become the lowest or highest m/z.
            var values = from peak in spectrum.PeakMap.Values
                         select peak.GetBestAvailableMassChargeValue() into n
                         where !double.IsNaN(n) && n != int.MinValue
                         select n;
            // Guards Max and Min, which throw on an empty sequence. A spectrum whose m/z values
            // were all filtered out gives 0. Count, Max and Min each run the query again over the
            // peak map.
            if (values.Count() == 0)
            {
                return 0;
            }

            if (highestMZ)
            {
                // Example: for m/z values 400.2, NaN and 812.5, the highest is 812.5 and the
                // lowest is 400.2.
                return values.Max();
            }
            return values.Min();
        }

        /// <summary>
        /// Static method to get the intensity value from spectrum.
        /// </summary>
        /// <param name="spectrum"></param>
        /// <returns></returns>
        private static double GetBasePeakIntensity(Spectrum spectrum)
        {
            // The extra 0 keeps Max from throwing when the peak map is empty. The result is
            // therefore never below 0: intensities of −3 and −1 give 0.
            return spectrum != null ? spectrum.PeakMap.Values.Select(peak => peak.Intensity).Concat(new double[] { 0 }).Max() : 0;
        }

        /// <summary>
        /// Static method to retrieve the mass value from the spectrum based on intensity.
        /// </summary>
        /// <param name="spectrum"></param>
        /// <returns></returns>
        private static double GetBasePeakMZ(Spectrum spectrum)
        {
            if (spectrum == null)
                return 0;

            // Both start at 0, so with no peaks, or only peaks of zero or negative intensity, the
            // base peak m/z is 0.
            double mzValue = 0;
            double intensity = 0;
            // The filter reads the captured intensity while the peaks are enumerated, so each peak
            // that passes raises the bar for the next. The result is the m/z of the first peak
            // with the highest intensity. For intensities 5, 9, 9 and 3, the first peak of
            // intensity 9 is kept.
            spectrum.PeakMap.Values.Where(peak => null != peak).Where(peak => peak.Intensity > intensity)
                .ForEach(peak =>
                {
                    intensity = peak.Intensity;
                    mzValue = peak.GetBestAvailableMassChargeValue();
                });

            return mzValue;
        }

        /// <summary>
        /// Static method to get the scan time for spectrum, either first or last one.
        /// </summary>
        /// <param name="spectrum"></param>
        /// <param name="startTime"></param>
        /// <returns></returns>
        private static double GetScanTime(Spectrum spectrum, bool startTime)
        {
            // A null spectrum gives 0.
            if (spectrum == null)
                return 0;

            // Get scan time value
            double time = startTime ? double.MaxValue : double.MinValue;
            // Keeps a running minimum for the start time, or a running maximum otherwise.
            // Retention times 3.2, 1.7 and 2.5 give 1.7 for the start. With no peaks the seed
            // value is returned as it is.
            spectrum.PeakMap.Values.Select(peak => peak.RetentionTime).Where(rt => (startTime && rt < time) || (!startTime && rt > time))
                .ForEach(rt => time = rt);

            return time;
        }

        /// <summary>
        /// Static helper method to write the data line with the option to create a breakline or not.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="outStream"></param>
        /// <param name="writeLine"></param>
        private static void WriteData(string data, TextWriter outStream, bool writeLine)
        {
            // A null writer silently writes nothing. Write rejects a null writer before any
            // section is written.
            if (null == outStream)
            {
                return;
            }

            // Passing false lets a caller build one line from several pieces, such as an
            // attribute's opening text, its value and its closing quote.
            if (writeLine)
            {
                outStream.WriteLine(data);
            }
            else
            {
                outStream.Write(data);
            }
        }

        /// <summary>
        /// Static method to retrieve the total ion current of the spectrum.
        /// </summary>
        /// <param name="spectrum"></param>
        /// <returns></returns>
        private static double GetTotalIonCurrent(Spectrum spectrum)
        {
            // Sums every peak's intensity. An empty spectrum sums to 0, and a null spectrum also
            // gives 0.
            return spectrum == null ? 0 : spectrum.PeakMap.Values.Sum(peak => peak.Intensity);
        }

        /// <summary>
        /// Convert an XML string to an MZMLData object.
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static MZMLData FromXml(String xml)
        {
            // Uses DataContract deserialization. The mode field is not a data member, so it is
            // recomputed by Write on the deserialized object.
            return XmlAccessor.DeserializeDataContract<MZMLData>(xml);
        }

        /// <summary>
        /// Mode component.
        /// </summary>
        private enum MODE
        {
            /// <summary>
            /// Being first, MSN is the default value, so mode reads as MSN until Write assigns it.
            /// </summary>
            MSN,                    // 0
            MS1,                    // 1
            MS1_FromDaughterSpectra // 2
        };
    }
}
