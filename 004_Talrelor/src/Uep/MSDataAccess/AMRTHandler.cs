/*
 * Turns the records of mass-spectrometry channels into AMRT objects and writes them out as one
 * binary spectrum. Each conversion method initialises a low-energy and a high-energy channel
 * reader with the same stream lookup. It builds an AMRT array from each reader through
 * GetAMRTsFromChannel. GetPreProds then joins the two lists through a binning channel's precursor
 * and product id records. The writer gets both lists as a two-element array, low energy first,
 * together with those mappings. GetAMRTsFromChannel fills each AMRT from per-AMRT vectors, then
 * nests charge clusters and isotope peaks read from that AMRT's cluster and peak records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Talrelor.MSDataAccess;

namespace Talrelor.Uep.MSDataAccess
{
    class AMRTHandler
    {
        private const double PROTON_MASS_AMU = 1.007276467;
        /// <summary>
        /// Subtracted from MH+ before dividing by charge to give every m/z in this class, at both
        /// AMRT and charge-cluster level.
        /// </summary>
        const double HYDROGEN = 1.00782;

        /// <summary>
        /// Returns the stream it was given, after the writer has written to it. Each channel's
        /// ChannelReader must be a RecordReader, because it is cast without a check.
        /// </summary>
        public static Stream ConvertToBinary(string resultName, IChannel lowE, IChannel highE, IChannel binning, Stream outputStream, Func<Guid, Stream> getStream)
        {
            RecordReader lowReader = (RecordReader)lowE.ChannelReader;
            // A reader is initialised before any field is read from it, and both readers get the
            // same stream lookup.
            lowReader.Initialise(getStream);

            List<AMRT> lowEnergyAmrts = GetAMRTsFromChannel(lowReader).ToList();

            RecordReader highReader = (RecordReader)highE.ChannelReader;
            highReader.Initialise(getStream);

            // Both lists are complete before the mapping step, because GetPreProds picks products
            // by their position in the high-energy list.
            List<AMRT> highEnergyAmrts = GetAMRTsFromChannel(highReader).ToList();

            // The value returned by Initialise is the reader that GetPreProds takes its binning
            // records from.
            List<PrecursorProducts> ppMappings = GetPreProds(lowEnergyAmrts, highEnergyAmrts, ((RecordReader)binning.ChannelReader).Initialise(getStream));

            // Index 0 holds the low-energy AMRTs and index 1 the high-energy ones.
            var energySpectra = new List<AMRT>[2] { lowEnergyAmrts, highEnergyAmrts };

            // An empty double array and true are passed as the last two arguments.
            IADBSData.Peptide3DWriter.WriteSpectrumBinary(outputStream, resultName,
                energySpectra, ppMappings, new double[] { },
                true);

            return outputStream;
        }

        /// <summary>
        /// The set-mass channel is read as the low-energy AMRT list; a channel without AMRT fields
        /// gives an empty list.
        /// </summary>
        public static Stream ConvertDDAToBinary12(string resultName, IChannel setMassChannel, IChannel highE, IChannel binning, Stream outputStream, Func<Guid, Stream> getStream)
        {
            // Apart from the channel read first, the steps match ConvertToBinary one for one.
            RecordReader lowReader = (RecordReader)setMassChannel.ChannelReader;
            lowReader.Initialise(getStream);

            List<AMRT> lowEnergyAmrts = GetAMRTsFromChannel(lowReader).ToList();

            RecordReader highReader = (RecordReader)highE.ChannelReader;
            highReader.Initialise(getStream);

            List<AMRT> highEnergyAmrts = GetAMRTsFromChannel(highReader).ToList();

            List<PrecursorProducts> ppMappings = GetPreProds(lowEnergyAmrts, highEnergyAmrts, ((RecordReader)binning.ChannelReader).Initialise(getStream));

            var energySpectra = new List<AMRT>[2] { lowEnergyAmrts, highEnergyAmrts };

            IADBSData.Peptide3DWriter.WriteSpectrumBinary(outputStream, resultName,
                energySpectra, ppMappings, new double[] { },
                true);

            return outputStream;
        }

        /// <summary>
        /// Deserialise the precursor-product binning mappings
        /// </summary>
        /// <param name="lowEnergyAmrts"></param>
        /// <param name="highEnergyAmrts"></param>
        /// <param name="reader">Reader holding the "precursorIdVector" field and the "productIdStream" records</param>
        /// <returns></returns>
        internal static List<PrecursorProducts> GetPreProds(List<AMRT> lowEnergyAmrts, List<AMRT> highEnergyAmrts, RecordReader reader)
        {
            // Keeps only high-energy AMRTs whose first charge cluster has more than one isotope.
            // An AMRT with no clusters is left out.
            AMRT[] highEnergyAmrtsFiltered = highEnergyAmrts.Where(a => a.chargeClusters.Count > 0 && a.chargeClusters[0].isotopes.Count > 1).ToArray();

            //Load the precursor/product mappings into
            var midProducts = new Dictionary<uint, List<uint>>();

            // Each precursor id pairs with one product record: record i of productIdStream lists
            // the products of pIds[i].
            uint[] pIds = reader.ReadFieldUInt32("precursorIdVector");

            for (int i = 0; i < pIds.Length; i++)
            {
                // Given a stream name and a record index, ReadFieldUInt32 reads one field from
                // that record, and GetAMRTsFromChannel uses the same pattern.
                List<uint> ids = reader.ReadFieldUInt32("productIdStream", "productIdVector", i).ToList();
                // Dictionary.Add throws ArgumentException if the same precursor id appears twice
                // in the vector.
                midProducts.Add(pIds[i], ids); //product Id 10 = amrt id 9
            }

            var pps = new List<PrecursorProducts>();

            // Low-energy AMRTs are walked in order, so the mappings keep that order. A precursor
            // with no mapping entry, or an empty one, gets no PrecursorProducts at all, so the
            // result can be shorter than the low-energy list.
            for (int i = 0; i < lowEnergyAmrts.Count; i++)
            {
                var pp = new PrecursorProducts();
                List<uint> prodIds = null;

                pp.Precursor = lowEnergyAmrts[i];

                //If we can find products for the cluster, add them as second level, otherwise move on
                if (!midProducts.TryGetValue((uint)pp.Precursor.amrtID, out prodIds) || prodIds.Count == 0)
                    continue;

                //Add the bin Index mapped products as second level PPs
                List<AMRT> prodsAmrts = new List<AMRT>();

                for (int j = 0; j < prodIds.Count; j++)
                {
                    // Product ids count from 1 into the unfiltered high-energy list, so id 1 picks
                    // highEnergyAmrts[0]. With default unchecked arithmetic, an id of 0 wraps to
                    // uint.MaxValue and fails the count check below.
                    uint binIndex = prodIds[j] - 1;

                    //Data is dirty, we don't really mind if there's no actual products. Continue to next product
                    if (binIndex >= highEnergyAmrts.Count || binIndex < 0) { continue; }
                    // Products keep the order of the id list, and a repeated id adds the same AMRT
                    // again.
                    prodsAmrts.Add(highEnergyAmrts[(int)binIndex]);
                }

                // If every id fell out of range, the precursor is still added, with an empty
                // Products array.
                pp.Products = prodsAmrts.ToArray();

                pps.Add(pp);
            }

            return pps;
        }

        /// <summary>
        /// Builds one AMRT per entry of the clusterStream index field, in record order, and sets
        /// amrtIndex to that position. Every other top-level vector except the two drift vectors
        /// must have at least that many entries, or indexing throws IndexOutOfRangeException.
        /// </summary>
        public static AMRT[] GetAMRTsFromChannel(RecordReader reader)
        {
            // Only the length of this vector is used: it sets how many AMRTs are built.
            int[] chargeClusterIndices = reader.ReadFieldInt32("clusterStream").ToArray();
            int[] peakIndices = reader.ReadFieldInt32("peakStream").ToArray();
            uint[] amrtIds = reader.ReadFieldUInt32("amrtIDVector").ToArray();

            // Gives each AMRT its MH+ and the base of its m/z.
            double[] massVector = reader.ReadFieldDouble("deconvolutedMassVector");
            double[] errorMHPlusV = reader.ReadFieldDouble("errorMHPlusVector").ToArray();

            float[] retTimeV = reader.ReadFieldFloat("rtVector").ToArray();
            float[] retTimeSDV = reader.ReadFieldFloat("rtSDVector").ToArray();
            float[] intensityV = reader.ReadFieldFloat("intensityVector").ToArray();
            float[] intensitySDV = reader.ReadFieldFloat("intensitySDVector").ToArray();
            float[] countsV = reader.ReadFieldFloat("countsVector").ToArray();
            float[] countsSDV = reader.ReadFieldFloat("countsSDVector").ToArray();
            float[] averageChargeV = reader.ReadFieldFloat("averageChargeVector").ToArray();
            int[] chargeMostIntenseIonV = reader.ReadFieldInt32("chargeMostIntenseIonVector").ToArray();
            float[] rtFWHMV = reader.ReadFieldFloat("rtFWHMVector").ToArray();
            float[] liftOffRTV = reader.ReadFieldFloat("liftOffRTVector").ToArray();
            float[] infUpRTV = reader.ReadFieldFloat("infUpRTVector").ToArray();
            float[] infDownRTV = reader.ReadFieldFloat("infDownRTVector").ToArray();
            float[] touchDownRTV = reader.ReadFieldFloat("touchDownRTVector").ToArray();
            // The two drift vectors may be missing or short. An AMRT past their end gets 0 for its
            // mobility and its mobility error.
            float[] driftTimeV = reader.ReadFieldFloat("driftTimeVector").ToArray();
            float[] driftSD = reader.ReadFieldFloat("driftTimeSDVector").ToArray();

            List<AMRT> amrts = new List<AMRT>();

            for (int i = 0; i < chargeClusterIndices.Length; i++)
            {
                AMRT amrt = new AMRT();

                amrt.amrtIndex = i;
                // GetPreProds matches precursor ids against this id, not against the position.
                amrt.amrtID = (int)amrtIds[i];
                amrt.averageCharge = averageChargeV[i];
                amrt.chargeMostIntenseIon = chargeMostIntenseIonV[i];
                amrt.counts = countsV[i];
                amrt.errorCounts = countsSDV[i];
                amrt.errorIntensity = intensitySDV[i];
                amrt.errorMHPlus = errorMHPlusV[i];
                // m/z is worked out as (MH+ − 1.00782) / average charge. For example, MH+
                // 1001.00782 at charge 2 gives 500.0. Its error is the MH+ error / average charge,
                // with no hydrogen shift. A zero average charge gives infinity or NaN rather than an
                // exception.
                amrt.errorMOverZ = amrt.errorMHPlus / averageChargeV[i];
                amrt.errorRetTime = retTimeSDV[i];
                amrt.fwhm = rtFWHMV[i];
                amrt.infDownRT = infDownRTV[i];
                amrt.infUpRT = infUpRTV[i];
                amrt.intensity = intensityV[i];
                // Every AMRT is marked binned and good, and its sigma and mobility FWHM are set to
                // 0.
                amrt.isBinned = true;
                amrt.isGood = true;
                amrt.liftOffRT = liftOffRTV[i];
                amrt.MHPlus = massVector[i];
                amrt.MOverZ = (amrt.MHPlus - HYDROGEN) / averageChargeV[i];
                amrt.retTime = retTimeV[i];
                amrt.touchDownRT = touchDownRTV[i];
                amrt.sigmaAMU = 0;
                amrt.errorMobilityMostIntenseIon = (driftSD != null && i < driftSD.Length) ? driftSD[i] : 0;
                amrt.mobilityFWHM = 0;
                amrt.mobilityMostIntenseIon = (driftTimeV != null && i < driftTimeV.Length) ? driftTimeV[i] : 0;

                // Record i of peakStream and of clusterStream holds the peaks and charge clusters
                // of AMRT i. The vectors read here are indexed by peak or cluster position within
                // that record, not by i.
                uint[] peakClusterIds = reader.ReadFieldUInt32("peakStream", "chargeClusterIDVector", i).ToArray();
                uint[] isotopeIds = reader.ReadFieldUInt32("peakStream", "isotopeIDVector", i).ToArray();
                int[] isotopeNumbers = reader.ReadFieldInt32("peakStream", "isotopeNumberVector", i).ToArray();
                int[] peakCharges = reader.ReadFieldInt32("peakStream", "chargeVector", i).ToArray();
                uint[] massPeakId = reader.ReadFieldUInt32("peakStream", "massPeakIDVector", i).ToArray();
                double[] massV = reader.ReadFieldDouble("peakStream", "massVector", i).ToArray();
                double[] massSDV = reader.ReadFieldDouble("peakStream", "massSDVector", i).ToArray();
                float[] rtimeV = reader.ReadFieldFloat("peakStream", "rtVector", i).ToArray();
                float[] rtimeSDV = reader.ReadFieldFloat("peakStream", "rtSDVector", i).ToArray();
                float[] intV = reader.ReadFieldFloat("peakStream", "intensityVector", i).ToArray();
                float[] intSDV = reader.ReadFieldFloat("peakStream", "intensitySDVector", i).ToArray();
                float[] countV = reader.ReadFieldFloat("peakStream", "countsVector", i).ToArray();
                float[] driftTimeMSV = reader.ReadFieldFloat("peakStream", "driftTimeInMilliSecondsVector", i).ToArray();
                float[] peakDriftTimeV = reader.ReadFieldFloat("peakStream", "driftTimeVector", i).ToArray();
                float[] driftTimeSDV = reader.ReadFieldFloat("peakStream", "driftTimeSDVector", i).ToArray();
                float[] reducedCCSV = reader.ReadFieldFloat("peakStream", "reducedCollisionCrossSectionVector", i).ToArray();
                float[] ccsV = reader.ReadFieldFloat("peakStream", "collisionCrossSectionVector", i).ToArray();
                float[] peakCountsSDV = reader.ReadFieldFloat("peakStream", "countsSDVector", i).ToArray();
                float[] retTimeFWHMV = reader.ReadFieldFloat("peakStream", "rtFWHMVector", i).ToArray();
                float[] peakClusterLiftOffRTV = reader.ReadFieldFloat("peakStream", "clusterLiftOffRTVector", i).ToArray();
                float[] peakLiftOffRTV = reader.ReadFieldFloat("peakStream", "liftOffRTVector", i).ToArray();
                float[] peakInflectionUpRTV = reader.ReadFieldFloat("peakStream", "infUpRTVector", i).ToArray();
                float[] peakInflectionDownRTV = reader.ReadFieldFloat("peakStream", "infDownRTVector", i).ToArray();
                float[] peakTouchDownRTV = reader.ReadFieldFloat("peakStream", "touchDownRTVector", i).ToArray();
                float[] peakClusterTouchDownRTV = reader.ReadFieldFloat("peakStream", "clusterTouchDownRTVector", i).ToArray();

                uint[] chargeClusterids = reader.ReadFieldUInt32("clusterStream", "chargeClusterIDVector", i).ToArray();
                double[] clusterMHPlus = reader.ReadFieldDouble("clusterStream", "MHPlusVector", i).ToArray();
                double[] clusterMHPlusError = reader.ReadFieldDouble("clusterStream", "errorMHPlusVector", i).ToArray();
                float[] clusterDriftTimeMS = reader.ReadFieldFloat("clusterStream", "driftTimeInMilliSecondsVector", i).ToArray();
                float[] clusterDriftTimeSD = reader.ReadFieldFloat("clusterStream", "driftTimeSDVector", i).ToArray();
                float[] clusterDriftTimeV = reader.ReadFieldFloat("clusterStream", "driftTimeVector", i).ToArray();
                float[] clusterRetTimeV = reader.ReadFieldFloat("clusterStream", "rtVector", i).ToArray();
                float[] clusterRetTimeSDV = reader.ReadFieldFloat("clusterStream", "rtSDVector", i).ToArray();
                float[] clusterIntensityV = reader.ReadFieldFloat("clusterStream", "intensityVector", i).ToArray();
                float[] clusterIntensitySDV = reader.ReadFieldFloat("clusterStream", "intensitySDVector", i).ToArray();
                float[] clusterCountsV = reader.ReadFieldFloat("clusterStream", "countsVector", i).ToArray();
                float[] clusterCountsSDV = reader.ReadFieldFloat("clusterStream", "countsSDVector", i).ToArray();
                int[] clusterChargeV = reader.ReadFieldInt32("clusterStream", "chargeVector", i).ToArray();
                float[] clusterRetTimeFWHMV = reader.ReadFieldFloat("clusterStream", "rtFWHMVector", i).ToArray();
                float[] clusterLiftOffRTV = reader.ReadFieldFloat("clusterStream", "liftOffRTVector", i).ToArray();
                float[] clusterInflectionUpRTV = reader.ReadFieldFloat("clusterStream", "infUpRTVector", i).ToArray();
                float[] clusterInflectionDownRTV = reader.ReadFieldFloat("clusterStream", "infDownRTVector", i).ToArray();
                float[] clusterTouchDownRTV = reader.ReadFieldFloat("clusterStream", "touchDownRTVector", i).ToArray();

                // One cluster is built per entry of the record's cluster id vector. Each cluster
                // vector read without a bounds check must be at least that long.
                amrt.chargeClusters = new List<ChargeCluster>(chargeClusterids.Length);

                for (int j = 0; j < chargeClusterids.Length; j++)
                {
                    amrt.chargeClusters.Add(new ChargeCluster());

                    amrt.chargeClusters[j].charge = clusterChargeV[j];
                    amrt.chargeClusters[j].chargeClusterID = chargeClusterids[j];
                    amrt.chargeClusters[j].counts = clusterCountsV[j];
                    amrt.chargeClusters[j].errorCounts = clusterCountsSDV[j];
                    amrt.chargeClusters[j].errorIntensity = clusterIntensitySDV[j];
                    amrt.chargeClusters[j].errorMHPlus = clusterMHPlusError[j];
                    // Cluster drift fields may be missing, and a cluster past their end gets 0.
                    amrt.chargeClusters[j].errorMobility = (clusterDriftTimeSD != null && j < clusterDriftTimeSD.Length) ? clusterDriftTimeSD[j] : 0;
                    // The error is divided by the charge only; the hydrogen shift applies to the m/z
                    // below it. A cluster with charge 0 gives infinity or NaN.
                    amrt.chargeClusters[j].errorMOverZ = amrt.chargeClusters[j].errorMHPlus / amrt.chargeClusters[j].charge;
                    amrt.chargeClusters[j].errorRetTime = clusterRetTimeSDV[j];
                    amrt.chargeClusters[j].fwhm = clusterRetTimeFWHMV[j];
                    amrt.chargeClusters[j].infDownRT = clusterInflectionDownRTV[j];
                    amrt.chargeClusters[j].infUpRT = clusterInflectionUpRTV[j];
                    amrt.chargeClusters[j].intensity = clusterIntensityV[j];
                    amrt.chargeClusters[j].liftOffRT = clusterLiftOffRTV[j];
                    amrt.chargeClusters[j].MHPlus = clusterMHPlus[j];
                    amrt.chargeClusters[j].Mobility = (clusterDriftTimeV != null && j < clusterDriftTimeV.Length) ? clusterDriftTimeV[j] : 0;
                    amrt.chargeClusters[j].MobilityFWHM = 0;
                    // For example, a cluster MH+ of 1501.00782 at charge 3 gives an m/z of 500.0.
                    amrt.chargeClusters[j].MOverZ = (amrt.chargeClusters[j].MHPlus - HYDROGEN) / amrt.chargeClusters[j].charge;
                    amrt.chargeClusters[j].retTime = clusterRetTimeV[j];
                    amrt.chargeClusters[j].sigmaAMU = 0;
                    amrt.chargeClusters[j].touchDownRT = clusterTouchDownRTV[j];

                    //get peaks corresponding to the cluster
                    uint currentClusterId = amrt.chargeClusters[j].chargeClusterID;

                    // Collects, in peak order, the position of every peak whose cluster id equals
                    // this cluster's id. Peak cluster ids [7, 8, 7] give indices [0, 2] for
                    // cluster 7. A peak whose id matches no cluster is left out, and a peak whose
                    // id is shared by two clusters goes into both.
                    int[] clusterPeakIndices = peakClusterIds.Select((a, b) => (a == currentClusterId) ? b : -1).Where(c => c != -1).ToArray();
                    amrt.chargeClusters[j].isotopes = new List<IsotopeWrapper>(clusterPeakIndices.Length);

                    for (int k = 0; k < clusterPeakIndices.Length; k++)
                    {
                        int peakIndex = clusterPeakIndices[k];

                        amrt.chargeClusters[j].isotopes.Add(new IsotopeWrapper());
                        amrt.chargeClusters[j].isotopes[k].peakProperties = new MassPeak();
                        amrt.chargeClusters[j].isotopes[k].charge = peakCharges[peakIndex];
                        amrt.chargeClusters[j].isotopes[k].isotopeID = isotopeIds[peakIndex];
                        amrt.chargeClusters[j].isotopes[k].isotopeNumber = isotopeNumbers[peakIndex];
                        // Fields with no source in the peak record are set to 0, among them the
                        // signal-to-noise ratios, drift start and end, and peak width.
                        amrt.chargeClusters[j].isotopes[k].peakProperties.ChrSNR = 0;
                        amrt.chargeClusters[j].isotopes[k].peakProperties.Counts = countV[peakIndex];
                        amrt.chargeClusters[j].isotopes[k].peakProperties.CountsSD = peakCountsSDV[peakIndex];
                        amrt.chargeClusters[j].isotopes[k].peakProperties.DriftFWHM = 0;
                        // Optional peak drift fields default to 0 for a peak past the end of their
                        // vector.
                        amrt.chargeClusters[j].isotopes[k].peakProperties.DriftTime = (peakDriftTimeV != null && peakIndex < peakDriftTimeV.Length) ? peakDriftTimeV[peakIndex] : 0;
                        amrt.chargeClusters[j].isotopes[k].peakProperties.DriftTimeInMilliSeconds = (driftTimeMSV != null && peakIndex < driftTimeMSV.Length) ? driftTimeMSV[peakIndex] : 0;
                        amrt.chargeClusters[j].isotopes[k].peakProperties.CollisionCrossSection = (ccsV != null && peakIndex < ccsV.Length) ? ccsV[peakIndex] : 0;
                        amrt.chargeClusters[j].isotopes[k].peakProperties.ReducedCollisionCrossSection = (reducedCCSV != null && peakIndex < reducedCCSV.Length) ? reducedCCSV[peakIndex] : 0;
                        amrt.chargeClusters[j].isotopes[k].peakProperties.DriftTimeEnd = 0;
                        amrt.chargeClusters[j].isotopes[k].peakProperties.DriftTimeSD = (driftTimeSDV != null && peakIndex < driftTimeSDV.Length) ? driftTimeSDV[peakIndex] : 0;
                        amrt.chargeClusters[j].isotopes[k].peakProperties.DriftTimeStart = 0;
                        amrt.chargeClusters[j].isotopes[k].peakProperties.DrSNR = 0;
                        amrt.chargeClusters[j].isotopes[k].peakProperties.filterFlags = 0;
                        // Set from whether the record has any peak drift times at all, not from
                        // whether this peak has one.
                        amrt.chargeClusters[j].isotopes[k].peakProperties.HasDriftTime = peakDriftTimeV != null && peakDriftTimeV.Length > 0;
                        amrt.chargeClusters[j].isotopes[k].peakProperties.HasMSPeakWidth = true;
                        amrt.chargeClusters[j].isotopes[k].peakProperties.HasRetentionTime = true;
                        amrt.chargeClusters[j].isotopes[k].peakProperties.Intensity = intV[peakIndex];
                        amrt.chargeClusters[j].isotopes[k].peakProperties.IntensitySD = intSDV[peakIndex];
                        amrt.chargeClusters[j].isotopes[k].peakProperties.IsAccurate = true;
                        amrt.chargeClusters[j].isotopes[k].peakProperties.IsLockMassCorrected = true;
                        // Every peak is flagged accurate and lock-mass corrected; only isotope
                        // number 0 is flagged monoisotopic.
                        amrt.chargeClusters[j].isotopes[k].peakProperties.IsMonoisotopic = isotopeNumbers[peakIndex] == 0;
                        amrt.chargeClusters[j].isotopes[k].peakProperties.IsSaturated = false;
                        amrt.chargeClusters[j].isotopes[k].peakProperties.Mass = massV[peakIndex];
                        // MassIndexSD and MassSD are both taken from the mass SD vector.
                        amrt.chargeClusters[j].isotopes[k].peakProperties.MassIndexSD = massSDV[peakIndex];
                        amrt.chargeClusters[j].isotopes[k].peakProperties.MassPeakID = massPeakId[peakIndex];
                        amrt.chargeClusters[j].isotopes[k].peakProperties.MassSD = massSDV[peakIndex];
                        amrt.chargeClusters[j].isotopes[k].peakProperties.Mobility = (peakDriftTimeV != null && peakIndex < peakDriftTimeV.Length) ? peakDriftTimeV[peakIndex] : 0;
                        amrt.chargeClusters[j].isotopes[k].peakProperties.MSPeakWidth = 0;
                        amrt.chargeClusters[j].isotopes[k].peakProperties.MsSNR = 0;
                        amrt.chargeClusters[j].isotopes[k].peakProperties.RetentionTime = rtimeV[peakIndex];
                        amrt.chargeClusters[j].isotopes[k].peakProperties.RetentionTimeClusterEnd = peakClusterTouchDownRTV[peakIndex];
                        // The cluster start and end come from the peak's cluster lift-off and
                        // touch-down vectors; its own start and end from its own times.
                        amrt.chargeClusters[j].isotopes[k].peakProperties.RetentionTimeClusterStart = peakClusterLiftOffRTV[peakIndex];
                        amrt.chargeClusters[j].isotopes[k].peakProperties.RetentionTimeEnd = peakTouchDownRTV[peakIndex];
                        amrt.chargeClusters[j].isotopes[k].peakProperties.RetentionTimeFWHM = retTimeFWHMV[peakIndex];
                        amrt.chargeClusters[j].isotopes[k].peakProperties.RetentionTimeInflectionDown = peakInflectionDownRTV[peakIndex];
                        amrt.chargeClusters[j].isotopes[k].peakProperties.RetentionTimeInflectionUp = peakInflectionUpRTV[peakIndex];
                        amrt.chargeClusters[j].isotopes[k].peakProperties.RetentionTimeSD = rtimeSDV[peakIndex];
                        amrt.chargeClusters[j].isotopes[k].peakProperties.RetentionTimeStart = peakLiftOffRTV[peakIndex];
                        amrt.chargeClusters[j].isotopes[k].peakProperties.uncalibratedM_z = 0;
                    }
                }

                // The AMRT is added only after all its clusters and isotopes are built.
                amrts.Add(amrt);
            }

            return amrts.ToArray();
        }
    }
}
