/*
 * Builds precursor and product pairs from DDA set mass records and writes them as mzML through
 * MZMLData. Low energy peak and AMRT data are used when present. ConvertDDAToBinary first
 * initialises the record reader of every channel, because every later read goes through those
 * readers. GetSetMasses rebuilds one ProcessedSetMass per set mass id. GetCandidates turns each
 * into a MassCandidate, using GetMassPeaks and GetMatchingAMRT to take charge and m/z from a
 * matched low energy AMRT. GetPrecursorProducts joins the candidates to binning-channel product
 * ids by the candidate's set mass position and fetches the product AMRTs from the high energy
 * channel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Talrelor.MS.Common.MassSpectrometer;
using Talrelor.Uep.MSDataAccess.MZML;
using Talrelor.MSDataAccess;



namespace Talrelor.Uep.MSDataAccess
{    
    /// <summary>
    /// Handler for DDA set mass / product data
    /// </summary>
    class DDASetMassHandler
    {
        /// <summary>
        /// Converts the specified streams to Binary Output
        /// </summary>
        /// <param name="resultName">Name of result directory</param>
        /// <param name="setMassChannel">SetMass Channel data</param>
        /// <param name="binningChannel">Binning Channel data</param>
        /// <param name="heAMRTChannel">He AMRT Channel</param>
        /// <param name="leAMRTChannel">Le AMRT channel</param>
        /// <param name="outputStream">Output stream to write mzml data to</param>
        /// <param name="lePlGChannel">Low Energy PLG Channel</param>
        /// <param name="hePlGChannel">High Energy PLG Channel</param>
        /// <param name="getStream">Function to retrieve data streams from their Guid</param>
        /// <returns>The output stream holding the mzml data</returns>
        public static Stream ConvertDDAToBinary(string resultName , IChannel setMassChannel, IChannel leAMRTChannel, IChannel heAMRTChannel, IChannel lePlGChannel, IChannel hePlGChannel, IChannel binningChannel, Stream outputStream, Func<Guid, Stream> getStream)
        {   
            // Each channel reader is cast to RecordReader and initialised with getStream before
            // any field is read. All reads in GetPrecursorProducts and its helpers go through
            // these readers, so this block must run first. A reader of any other type makes the
            // cast throw InvalidCastException.
            var reader = (RecordReader)setMassChannel.ChannelReader;
            reader.Initialise(getStream);
            ((RecordReader)lePlGChannel.ChannelReader).Initialise(getStream);
            ((RecordReader)hePlGChannel.ChannelReader).Initialise(getStream);
            ((RecordReader)leAMRTChannel.ChannelReader).Initialise(getStream);
            ((RecordReader)heAMRTChannel.ChannelReader).Initialise(getStream);
            ((RecordReader)binningChannel.ChannelReader).Initialise(getStream);
            // All parsing, matching and filtering happens here. The result holds one entry per
            // candidate that survives GetCandidates.
            var allData = GetPrecursorProducts(setMassChannel, leAMRTChannel, heAMRTChannel, lePlGChannel, hePlGChannel, binningChannel);
            var mzmlData = new MZMLData();
            mzmlData.AddPrecursorProducts(allData);
            // The mzML goes into the caller's stream, and that same instance is returned rather
            // than a new one, so the caller keeps ownership of it.
            mzmlData.Write(outputStream);
            return outputStream;
        }

        /// <summary>
        /// Get List of Precursors product pairs
        /// </summary>        
        /// <param name="binningChannel">Binning Channel containing precursor product ids</param>
        /// <param name="msmsModel">The MS/MS model Setmass model data</param>
        /// <param name="leAMRTModel">The low energy AMRT model data</param>
        /// <param name="heAMRTModel">The High energy AMRT model data</param>
        /// <param name="lePLGChannel">The Low energy PLG model data</param>
        /// <param name="hePLGChannel">The High energy PLG model data</param>
        /// <returns>List of Precursor product pair without any further information</returns>
        static List<PrecursorProducts> GetPrecursorProducts(IChannel msmsModel, IChannel leAMRTModel, IChannel heAMRTModel, IChannel lePLGChannel, IChannel hePLGChannel, IChannel binningChannel)
        {
            var outputs = new List<PrecursorProducts>();
            // This list is shared by every later step. GetCandidates stores each set mass's
            // position in it, and the loop below and the id map index back into it by that
            // position, so its order must not change between the calls.
            var setMasses = GetSetMasses((RecordReader)msmsModel.ChannelReader);

            var candidates = GetCandidates(lePLGChannel, leAMRTModel, msmsModel, setMasses);
            // The high energy AMRTs are the pool of products. Product ids from the binning channel
            // select entries from this list.
            var heAmrts = AMRTHandler.GetAMRTsFromChannel((RecordReader)heAMRTModel.ChannelReader);

            var setMassProductIds = GetSetMassIdsToProductIdsMap(binningChannel, setMasses,candidates);

            // Starts at -1 and is incremented at the top of each pass, so precursor AMRT ids run
            // 0, 1, 2 in candidate order.
            int counter = -1;

            foreach (var candidate in candidates)
            {
                var precursorProduct = new PrecursorProducts();
                counter++;
                var amrt = new AMRT();
                amrt.chargeClusters = new List<ChargeCluster>();
                var cluster = new Talrelor.Uep.MSDataAccess.ChargeCluster();
                amrt.amrtID = counter;
                // PeakIndex is the set mass's position in setMasses, assigned by GetCandidates,
                // not a PLG peak id. It is stored as the single isotope's MassPeakID and reused
                // below as the setMasses index.
                var peakIndex = candidate.Features[0].PeakIndex;
                cluster.isotopes = new List<IsotopeWrapper>();
                cluster.isotopes.Add(new IsotopeWrapper { peakProperties = new MassPeak { MassPeakID = peakIndex } });
                amrt.chargeClusters.Add(cluster);
                // Charge, MH+ and m/z come from GetCandidates. They are either derived from a
                // matched low energy AMRT or, without a match, set to the corrected set mass with
                // charge 1.
                amrt.averageCharge = (float)candidate.Charge;
                amrt.retTime = (float)candidate.RetentionTime;
                amrt.intensity = (float)candidate.Response;
                amrt.MHPlus = candidate.MHPlus;
                amrt.MOverZ = candidate.MOverZ;
                amrt.FragmentationMode = candidate.FragmentationMode;

                var setMass = setMasses[(int)peakIndex];
                // Every set mass reached here must have an entry in setMassProductIds, or the indexer
                // throws. GetSetMassIdsToProductIdsMap only adds ids that had a row in the binning
                // channel.
                var productIds = setMassProductIds[setMass.Id];
                precursorProduct.Precursor = amrt;
                // Product ids are treated as one-based positions in the high energy AMRT list: id
                // 1 takes the first AMRT and id 5 the fifth. Each id must therefore lie between 1
                // and the list's size.
                var productAmrts = productIds.Aggregate(new List<AMRT>(), (list, id) =>
                    {                                            
                        list.Add(heAmrts[id - 1]);
                        return list;
                    });

                // RemoveDuplicates is called only on a non-empty list, with a tolerance of 0.01. A
                // precursor without products gets an empty Products array, not null.
                var tolerance = 0.01;
                var lists = productAmrts.Count > 0 ? productAmrts.RemoveDuplicates(tolerance) : new List<AMRT>();
                precursorProduct.Products = lists.ToArray();
                outputs.Add(precursorProduct);
            }
            return outputs;
        }

        
        
        /// <summary>
        /// Get a map keyed on set mass ids with the values the product mass peak ids
        /// </summary>
        /// <param name="binningChannel">Binning channel</param>
        /// 
        /// <param name="setMasses">A list of processed set masses</param>
        /// <param name="candidates">A list of mass candidates</param>
        /// <returns>A dictionary keyed on set mass id with pointing to a  set of product mass peak ids</returns>
        static Dictionary<uint, uint []> GetSetMassIdsToProductIdsMap(IChannel binningChannel, IList<ProcessedSetMass> setMasses, List<MassCandidate> candidates)
        {
            // precursorProducts holds every binning row keyed by its precursor id. spectra keeps
            // only the rows whose key equals the Id of a set mass that some candidate points to.
            var precursorProducts = new Dictionary<uint, uint[]>();
            var spectra = new Dictionary<uint, uint[]>();
            var reader = (RecordReader)binningChannel.ChannelReader;
            
            // get precursor id stream and associated vector of product id streams
            var precursorPeakIdList = reader.ReadFieldUInt32("precursorIdVector");

            // The precursor id vector and the per-row product id streams share the index i.
            // Dictionary.Add throws ArgumentException if a precursor id repeats.
            for (int i = 0; i < precursorPeakIdList.Length; i++)                    
            {
                var productsForPrecursor = reader.ReadFieldUInt32("productIdStream", "productIdVector", i);
                // Get precursor id:product id pairs
                precursorProducts.Add(precursorPeakIdList[i],productsForPrecursor);
            }

            // get array of setmass ids
            var ids = setMasses.Select(sm => sm.Id).ToArray();

            // get all products
            foreach (var candidate in candidates)
            {
                // The candidate's PeakIndex is a set mass position, and positions outside the id
                // array are skipped. PeakIndex is unsigned, so only the upper bound can reject it.
                var setmassindex = candidate.Features[0].PeakIndex;
                if (setmassindex < 0 || setmassindex >= ids.Length)
                {
                    continue;
                }

                // Binning rows are keyed by precursor id but looked up here by set mass Id. A set
                // mass gets products only when the two id values coincide.
                var id = ids[setmassindex];
                if (precursorProducts.ContainsKey(id))
                {
                    // ToArray stores a copy of the product ids. GetCandidates builds one candidate
                    // per set mass, so Add can only meet a duplicate key when two set masses share
                    // an Id, and it then throws.
                    spectra.Add(id, precursorProducts[id].ToArray());
                }
            }
            return spectra;
        }

        /// <summary>
        /// Gets set mass candidates
        /// </summary>
        /// <param name="msmsModel">MS/MS setmasse model</param>
        /// <param name="leAMRTModel">Low energy AMRT model</param>
        /// <param name="lePLGChannel">Low energy PLG Channel</param>
        /// <param name="setMasses">Set of processed set masses</param>        
        /// <returns>Candidates for DDA processings</returns>
        static List<MassCandidate> GetCandidates(IChannel lePLGChannel, IChannel leAMRTModel, IChannel msmsModel, IList<ProcessedSetMass> setMasses)
        {
            // massType stays MSMSSetMass unless a low energy AMRT model is given and reports
            // MHPlus. doRTCorrection is passed by ref to GetMassPeaks, which uses it only to
            // decide whether to call DoRTCorrection.
            var massType = MassType.MSMSSetMass;
            bool doRTCorrection = true;

            var ionDictionary = new Dictionary<uint, MassPeak>();

            var prevIonDictionary = new Dictionary<uint, AMRT>();

            const double ElectronMass = 0.000548579867;
            const double ProtonMass = 1.007825032;
            // BaseDelta = 1.007825032 - 0.000548579867 = 1.007276452133. It is the mass added per
            // extra charge when m/z is derived from MH+ below.
            const double BaseDelta = ProtonMass - ElectronMass;

            List<MassCandidate> results = new List<MassCandidate>();

            if (leAMRTModel != null)
            {
                if (leAMRTModel.MassType == MassType.MHPlus)
                {
                    massType = MassType.MHPlus;
                }

                // Low energy PLG peaks are keyed by MassPeakID, and only drift times are read
                // among the optional groups. GetMassPeaks returns null when mass or intensity is
                // missing, and Aggregate on a null source throws ArgumentNullException. That
                // channel must therefore hold both vectors whenever an AMRT model is given.
                ionDictionary = GetMassPeaks(lePLGChannel, false, false, true, ref doRTCorrection).Aggregate(ionDictionary,
                    (dic, p) => dic.AddToDictionary(p.MassPeakID, p));

                // Maps every isotope peak id of every low energy AMRT, across all its charge
                // clusters, back to that AMRT. When two AMRTs share a peak id, the first one read
                // keeps it.
                var prevAmrts = AMRTHandler.GetAMRTsFromChannel((RecordReader)leAMRTModel.ChannelReader);
                foreach (var amrt in prevAmrts)
                {
                    var ids = amrt.chargeClusters.SelectMany(cluster => cluster.isotopes).Select(i => i.peakProperties.MassPeakID).ToArray();
                    foreach (var id in ids)
                    {
                        if (!prevIonDictionary.ContainsKey(id))
                        {
                            prevIonDictionary.Add(id,amrt);
                        }
                    }
                }
            }

            // Groups candidates by the amrtIndex of the low energy AMRT they matched. Only the MH+
            // filter at the end reads these groups.
            var dictionary = new Dictionary<int, List<MassCandidate>>();            
            for (var counter = 0; counter < setMasses.Count; counter++)
            {
                var precursor = setMasses[counter];
                var candidate = new MassCandidate();

                // A positive retention time is used as is. Otherwise, including when the optional
                // rtVector was absent and the value stayed 0, the window midpoint is used: start
                // 10.0 and end 10.4 give 10.2.
                if (precursor.RetentionTime > 0)
                {
                    candidate.RetentionTime = precursor.RetentionTime;
                }
                else
                {
                    candidate.RetentionTime = (precursor.RetentionTimeStart +
                                               precursor.RetentionTimeEnd)/2;
                }
                candidate.RetentionTimeStart = precursor.RetentionTimeStart;
                candidate.RetentionTimeEnd = precursor.RetentionTimeEnd;
                // The summed product ion intensity becomes the Response that the MH+ filter
                // compares.
                candidate.Response = precursor.SummedProductIonIntensities;
                candidate.DetectorCounts = 0;
                candidate.FragmentationMode = precursor.FragmentationMode;

                if (leAMRTModel != null)
                {
                    var tempAmrt = GetMatchingAMRT(precursor, ionDictionary, prevIonDictionary);
                    if (tempAmrt != null)
                    {
                        dictionary.AddItem(tempAmrt.amrtIndex, candidate);
                        // Charge is the AMRT's MH+ divided by the set mass, rounded with
                        // Math.Round's default round-half-to-even rule. For example, 1000.5 /
                        // 500.75 = 1.998 gives 2, and an exact 2.5 also gives 2. A ratio under 0.5
                        // rounds to 0.
                        var charge = Math.Round(tempAmrt.MHPlus / precursor.CorrectedSetMass);
                        switch (massType)
                        {
                            case MassType.MSMSSetMass:
                                // In set mass mode only m/z is taken from the AMRT, and the
                                // candidate's MHPlus stays at its default of 0.
                                candidate.MOverZ = tempAmrt.MOverZ;
                                break;
                            case MassType.MHPlus:                                
                                candidate.MHPlus = tempAmrt.MHPlus;
                                // With MH+ 1000.5 and charge 2: (1000.5 + 1 × 1.007276452133) / 2
                                // = 500.7536382260665. With charge 1 the m/z equals MH+. A charge
                                // of 0 makes this division produce an infinite or NaN value.
                                candidate.MOverZ = (tempAmrt.MHPlus + (charge - 1) * BaseDelta) / charge;
                                break;
                        }
                        candidate.Charge = charge;
                        candidate.DriftTime = tempAmrt.mobilityMostIntenseIon;                                                                        
                    }
                    else // no amrt found
                    {                        
                        // No AMRT matched, so the corrected set mass serves as both MH+ and m/z,
                        // with charge 1. Such a candidate is never put in the grouping dictionary,
                        // so the MH+ filter cannot remove it.
                        candidate.MHPlus = precursor.CorrectedSetMass;
                        candidate.MOverZ = precursor.CorrectedSetMass;
                        candidate.Charge = 1;
                    }
                }
                else // no lowenergy used
                {                    
                    candidate.MHPlus = precursor.CorrectedSetMass;
                    candidate.MOverZ = precursor.CorrectedSetMass;
                    candidate.Charge = 1;
                }

                // The feature carries the MS/MS channel id and the set mass's position in
                // setMasses. GetPrecursorProducts and GetSetMassIdsToProductIdsMap both index
                // setMasses with that PeakIndex.
                candidate.Features.Add(new MassPeakFeature
                {
                    ChannelId = msmsModel.Id,
                    PeakIndex = (uint)counter
                });

                results.Add(candidate);
            }

            // Only the MH+ mass type keeps just the strongest candidate per AMRT. Any other mass
            // type returns every candidate built.
            if (massType != MassType.MHPlus)
            {
                return results;
            }

            // keep only the most intense candidate for each matched AMRT
            foreach (var candidateList in dictionary.Values)
            {
                if (!candidateList.Any())
                {
                    continue;
                }

                MassCandidate strongest = null;
                foreach (var item in candidateList)
                {
                    if (strongest == null || item.Response > strongest.Response)
                    {
                        strongest = item;
                    }
                }

                // strongest can only be null for an empty group, which the Any check has already
                // skipped.
                if (strongest == null)
                {
                    continue;
                }

                foreach (var item in candidateList)
                {
                    // MassCandidate does not override Equals, so both this test and List.Remove
                    // compare references. Only the losing instances are removed.
                    if (!object.Equals(item, strongest))
                    {
                        results.Remove(item);
                    }
                }
            }
            return results; 
        }

        /// <summary>
        /// Gets SetMasses models
        /// </summary>
        /// <param name="channelReader">Channel reader for the data</param>
        /// <returns>A List of processed setmasses with precursor and products</returns>
        static IList<ProcessedSetMass> GetSetMasses(RecordReader channelReader)
        {   
            IList<ProcessedSetMass> processedSetMasses = new List<ProcessedSetMass>();
            
            // The id vector sets the record count. The mass, retention time start and end, and
            // intensity vectors are indexed without bounds checks, so each must be at least as
            // long as the id vector.
            var setMassIds = channelReader.ReadFieldUInt32("setMassIdVector");
            var correctedSetMasses = channelReader.ReadFieldDouble("massVector");
            var retentionTimeStarts = channelReader.ReadFieldFloat("retentionTimeStartVector");
            var retentionTimeEnds = channelReader.ReadFieldFloat("retentionTimeEndVector");
            var intensities = channelReader.ReadFieldFloat("intensityVector");
            var fragmentationModes = channelReader.ReadFieldBool("fragmentationModeVector");
            
            //optional;
            IList<float> retentionTimes = channelReader.ReadFieldFloat("rtVector");            
            // The optional vectors are used only when present and long enough for position i.
            // Otherwise the property keeps its default: a retention time of 0 and Guid.Empty for
            // the chromatogram ids.
            IList<Guid> chroChannelIds = channelReader.ReadFieldGuid("chroChannelIdVector");
            IList<Guid> chroPeakIds = channelReader.ReadFieldGuid("chroPeakIdVector");

            for (int i = 0; i < setMassIds.Length; i++)
            {
                var processedSetMass = new ProcessedSetMass
                {
                    Id = setMassIds[i],
                    CorrectedSetMass = correctedSetMasses[i]
                };
                
                if (retentionTimes != null && i < retentionTimes.Count)
                {                                                       
                    processedSetMass.RetentionTime = retentionTimes[i];
                }

                processedSetMass.RetentionTimeStart = retentionTimeStarts[i];
                processedSetMass.RetentionTimeEnd = retentionTimeEnds[i];
                processedSetMass.SummedProductIonIntensities = intensities[i];

                if (chroChannelIds != null && i < chroChannelIds.Count)
                {                    
                    processedSetMass.ChroChannelId = chroChannelIds[i];
                }

                if (chroPeakIds != null && i < chroPeakIds.Count)
                {                                                            
                    processedSetMass.ChroPeakId = chroPeakIds[i];
                }

                if (fragmentationModes != null && i < fragmentationModes.Length)
                {
                    // true maps to ETD and false to CID. Without the vector the constructor's CID
                    // default stays.
                    processedSetMass.FragmentationMode = fragmentationModes[i] ? FragmentationModes.ElectronTransferDissociation : FragmentationModes.CollisionInducedDissociation;
                }

                // Each set mass has its own row in channelDetailStream, read at index i. The four
                // per-channel vectors share channelIndex and must be at least as long as the id
                // vector.
                var ids = channelReader.ReadFieldGuid("channelDetailStream", "channelIdVector", i);
                var setMasses = channelReader.ReadFieldDouble("channelDetailStream", "massVector", i);
                var scanStarts = channelReader.ReadFieldInt32("channelDetailStream", "startScanVector", i);
                var scanEnds = channelReader.ReadFieldInt32("channelDetailStream", "endScanVector", i);

                for (int channelIndex = 0; channelIndex < ids.Length; channelIndex++)
                {
                    var channelDetail = new ChannelDetail()
                    {
                        ChannelId = ids[channelIndex],
                        SetMass = setMasses[channelIndex],
                        ScanStart = scanStarts[channelIndex],
                        ScanEnd = scanEnds[channelIndex]
                    };
                    processedSetMass.ChannelDetails.Add(channelDetail);
                }

                // Precursor and product peak ids are per-set-mass rows too. PrecursorPeakIds later
                // drives GetMatchingAMRT's lookup into the low energy PLG peaks.
                processedSetMass.PrecursorPeakIds = channelReader.ReadFieldUInt32("precursorIdStream", "precursorIdVector", i).ToList();
                processedSetMass.ProductPeakIds = channelReader.ReadFieldUInt32("productIdStream", "productIdVector", i).ToList();

                processedSetMasses.Add(processedSetMass);
            }
            return processedSetMasses;
        }

        /// <summary>
        /// Reads Mass peak data from the specified channel reader.  Buffered.
        /// </summary>
        /// <param name="channel">IChannel</param>
        /// <param name="getMassIndices">if set to <c>true</c> [get mass indices].</param>
        /// <param name="getRTLimits">if set to <c>true</c> [get RT limits].</param>
        /// <param name="getDriftTimes">if set to <c>true</c> [get drift times].</param>
        /// <param name="doRTCorrection">if set to <c>true</c> [do Retention time correction].</param>
        /// <returns>
        /// Data reconstructed as MassPeaks
        /// </returns>
        static List<MassPeak> GetMassPeaks(IChannel channel, bool getMassIndices, bool getRTLimits, bool getDriftTimes,
            ref bool doRTCorrection)
        {
            var rdr = (RecordReader) channel.ChannelReader;

            // Mass and intensity decide whether any peaks are built. Every other vector that is
            // present is indexed by the same position i, so it must be at least as long as the
            // mass vector.
            var mass = rdr.ReadFieldDouble("massVector");
            var massSD = rdr.ReadFieldDouble("massSDVector");
            var RT = rdr.ReadFieldFloat("rtVector");
            var RTSD = rdr.ReadFieldFloat("rtSDVector");
            var intensity = rdr.ReadFieldFloat("intensityVector");
            var intensitySD = rdr.ReadFieldFloat("intensitySDVector");            
            var accurate = rdr.ReadFieldBool("accurateVector");
            var saturated = rdr.ReadFieldBool("saturatedVector");
            var flagsVector = rdr.ReadFieldUInt32("flagsVector");
            var peakIds = rdr.ReadFieldUInt32("peakIdVector").ToList();
            var fragmentationModes = rdr.ReadFieldBool("fragmentationModeVector");
            // Handle lack of ids: a missing vector reads as empty
            if (peakIds.Count == 0)
            {
                // With no stored ids and more than one mass, ids become positions: three masses
                // give 0, 1, 2. A single mass gets no generated id, so peakIds stays empty and
                // that peak's MassPeakID keeps its default.
                if (mass != null && mass.Length > 1)
                {                    
                    peakIds = new List<uint>(mass.Length);
                    for (var i = 0; i < mass.Length; i++)
                    {
                        peakIds.Add((uint) i);
                    }
                }
            }
            else if (peakIds.Count > 1 && peakIds[0] == peakIds[1])
            {
                // Zero ID for all the peaks is bogus
                for (var i = 0; i < peakIds.Count; i++)
                {
                    // Renumbering is triggered by comparing only the first two ids. For example,
                    // [7, 7, 9] becomes [0, 1, 2].
                    peakIds[i] = (uint) i;
                }
            }
            
            // Optional:            
            IList<double> rtFWHMVector = null, rtStartVector = null, rtEndVector = null;
            IList<double> rtBaseLineStartVector = null, rtBaseLineEndVector = null;
            IList<double> rtInflectionUpVector = null, rtInflectionDownVector = null;
            
            // The retention time limit, drift time and mass index groups are read only when their
            // flag is set. GetCandidates asks only for drift times.
            if (getRTLimits)
            {
                rtFWHMVector = rdr.ReadFieldDouble("rtFWHMVector");
                rtStartVector = rdr.ReadFieldDouble("retentionTimeStartVector");
                rtEndVector = rdr.ReadFieldDouble("retentionTimeEndVector");
                rtBaseLineStartVector = rdr.ReadFieldDouble("retentionTimeBaselineStartVector");
                rtBaseLineEndVector = rdr.ReadFieldDouble("retentionTimeBaselineEndVector");
                rtInflectionUpVector = rdr.ReadFieldDouble("retentionTimeInflectionUpVector");
                rtInflectionDownVector = rdr.ReadFieldDouble("retentionTimeInflectionDownVector");
            }

            // Optional:
            IList<double> driftTimeVector = null, driftTimeSdVector = null;
            IList<double> driftTimeInMsecondsVector = null, ccsVector = null, rccsVector = null;
            if (getDriftTimes)
            {
                driftTimeVector = rdr.ReadFieldDouble("driftTimeVector");
                driftTimeSdVector = rdr.ReadFieldDouble("driftTimeSDVector");
                driftTimeInMsecondsVector = rdr.ReadFieldDouble("driftTimeInMilliSecondsVector");
                ccsVector = rdr.ReadFieldDouble("collisionCrossSectionVector");
                rccsVector = rdr.ReadFieldDouble("reducedCollisionCrossSectionVector");
            }

            // Optional:
            IList<double> massIndices = null, massIndicesSD = null;
            if (getMassIndices)
            {
                massIndices = rdr.ReadFieldDouble("massIndexVector");
                massIndicesSD = rdr.ReadFieldDouble("massIndexSDVector");
            }
            // The flag only gates this call, and DoRTCorrection has an empty body, so it has no
            // effect on the peaks built here.
            if (doRTCorrection)
            {
                DoRTCorrection(channel);
            }

            // Do the reconstruct
            if (mass == null || intensity == null)
            {
                // Mandatory values first
                return null;
            }

            // Put peaks into array (and deal with missing/corrupted ones)
            var mps = new List<MassPeak>(mass.Length);
            // Peaks with NaN mass, or with non-finite or non-positive intensity, are dropped. The
            // loop still indexes every vector and peakIds by source position, so surviving peaks
            // keep the ids of their source rows. Because every kept intensity is positive,
            // maxIntensity in GetMatchingAMRT is above zero whenever a peak is in range.
            for (var i = 0; i < mass.Length; i++)
            {
                if (double.IsNaN(mass[i]))
                {
                    continue;
                }
                if (double.IsNaN(intensity[i]) || double.IsInfinity(intensity[i]) || intensity[i] <= 0)
                {
                    continue;
                }
                var p = new MassPeak()
                            {
                                Mass = mass[i],
                                accurateM_z = mass[i],                                
                                Intensity = intensity[i]
                            };
                if (massSD != null)
                {
                    p.MassSD = massSD[i];
                }
                if (RT != null)
                {
                    p.RetentionTime = RT[i];
                }
                if (RTSD != null)
                {
                    p.RetentionTimeSD = RTSD[i];
                }
                if (intensitySD != null)
                {
                    p.IntensitySD = intensitySD[i];
                }
                if (accurate != null)
                {
                    p.IsAccurate = accurate[i];
                }
                if (saturated != null)
                {
                    p.IsSaturated = saturated[i];
                }
                if (flagsVector != null)
                {
                    p.filterFlags = flagsVector[i];
                }
                if (peakIds.Count > 0)
                {
                    p.MassPeakID = peakIds[i];
                }
                if (massIndices != null)
                {
                    p.MassIndex = massIndices[i];
                }
                if (massIndicesSD != null)
                {
                    p.MassIndexSD = massIndicesSD[i];
                }
                if (rtFWHMVector != null)
                {
                    p.RetentionTimeFWHM = rtFWHMVector[i];
                }
                if (rtStartVector != null)
                {
                    p.RetentionTimeStart = rtStartVector[i];
                }
                if (rtEndVector != null)
                {
                    p.RetentionTimeEnd = rtEndVector[i];
                }
                if (rtBaseLineStartVector != null)
                {
                    p.RetentionTimeClusterStart = rtBaseLineStartVector[i];
                }
                if (rtBaseLineEndVector != null)
                {
                    p.RetentionTimeClusterEnd = rtBaseLineEndVector[i];
                }
                if (rtInflectionUpVector != null)
                {
                    p.RetentionTimeInflectionUp = rtInflectionUpVector[i];
                }
                if (rtInflectionDownVector != null)
                {
                    p.RetentionTimeInflectionDown = rtInflectionDownVector[i];
                }
                // Each drift time vector treats empty the same as absent.
                if (driftTimeVector != null && driftTimeVector.Count > 0)
                {
                    p.DriftTime = driftTimeVector[i];
                }
                if (driftTimeSdVector != null && driftTimeSdVector.Count > 0)
                {
                    p.DriftTimeSD = driftTimeSdVector[i];
                }
                if (driftTimeInMsecondsVector != null && driftTimeInMsecondsVector.Count > 0)
                {
                    p.DriftTimeInMilliSeconds = driftTimeInMsecondsVector[i];
                }
                if (ccsVector != null && ccsVector.Count > 0)
                {
                    p.CollisionCrossSection = ccsVector[i];
                }
                if (rccsVector != null && rccsVector.Count > 0)
                {
                    p.ReducedCollisionCrossSection = rccsVector[i];
                }
                if (fragmentationModes != null)
                {
                    // An empty fragmentation vector yields CID for every peak. Otherwise true at
                    // position i means ETD.
                    p.FragmentationMode = ((fragmentationModes.Length > 0) && fragmentationModes[i])
                        ? FragmentationModes.ElectronTransferDissociation
                        : FragmentationModes.CollisionInducedDissociation;
                }
                mps.Add(p);
            }
            return mps;
        }

        /// <summary>
        /// Picks the low energy AMRT for one set mass. It takes the PLG peaks listed in
        /// PrecursorPeakIds that lie strictly within 0.25 Da of the corrected set mass and scores
        /// each one. The score is the squared shortfall from the strongest nearby intensity plus
        /// the squared mass offset as a fraction of the window. The AMRT owning the lowest-scoring
        /// peak is returned, or null if there is none.
        /// </summary>
        static AMRT GetMatchingAMRT(ProcessedSetMass setMass, IReadOnlyDictionary<uint, MassPeak> plgPeakDic, IReadOnlyDictionary<uint, AMRT> peakIdAmrtDic)
        {
            AMRT amrt = null;

            // Collect matching PLG peaks
            IList<MassPeak> matchingPlgPeaks = new List<MassPeak>();
            // Ids with no PLG peak, such as peaks dropped by GetMassPeaks for NaN mass or
            // non-positive intensity, are skipped.
            foreach (var plgPeakId in setMass.PrecursorPeakIds)
            {
                // Ignore missing peaks
                if (plgPeakDic.ContainsKey(plgPeakId))
                {
                    matchingPlgPeaks.Add(plgPeakDic[plgPeakId]);
                }                    
            }

            // Apply weightings to find nearest peak & AMRT
            const double MassHalfWindow = 0.25; // Daltons
            var maxIntensity = 0.0;
            var nearbyPlgPeaks = new List<MassPeak>();                                
                                
            foreach (var plgPeak in matchingPlgPeaks)
            {                
                var deltaMass = Math.Abs(plgPeak.Mass - setMass.CorrectedSetMass);
                // The comparison is strict, so a peak exactly 0.25 Da away is excluded.
                if (!(deltaMass < MassHalfWindow)) 
                    continue;
                nearbyPlgPeaks.Add(plgPeak);
                if (plgPeak.Intensity > maxIntensity)
                {
                    maxIntensity = plgPeak.Intensity;
                }
            }
            MassPeak chosenPlgPeak = null;
            var minScore = double.MaxValue;
            foreach (var plgPeak in nearbyPlgPeaks)
            {                
                // Example with set mass 500.00: peak A at 500.05 has the top intensity 1000 and
                // scores 0² + 0.2² = 0.04. Peak B at 500.01 with intensity 800 scores 0.2² + 0.04²
                // = 0.0416, so A wins. On equal scores the earlier peak stays, because the test is
                // strict.
                var deltaMassFrac = Math.Abs(plgPeak.Mass - setMass.CorrectedSetMass) / MassHalfWindow;
                var intensityFrac = (maxIntensity - plgPeak.Intensity) / maxIntensity;
                var score = intensityFrac * intensityFrac + deltaMassFrac * deltaMassFrac;
                if (!(score < minScore)) 
                    continue;
                chosenPlgPeak = plgPeak;
                minScore = score;
            }
            // If the winning peak belongs to no AMRT, null is returned even when another nearby
            // peak has one.
            if (chosenPlgPeak != null)
            {
                if (peakIdAmrtDic.ContainsKey(chosenPlgPeak.MassPeakID))
                {
                    amrt = peakIdAmrtDic[chosenPlgPeak.MassPeakID];
                }
            }
            return amrt;
        }

        /// <summary>
        /// Retention time correction hook; no correction is applied.
        /// </summary>
        /// <param name="channel">The channel.</param>
        static void DoRTCorrection(IChannel channel)
        {            
        }

        /// <summary>
        /// Represents a MassPeakCandidate
        /// </summary>        
        class MassCandidate
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="MassCandidate"/> class.
            /// </summary>
            public MassCandidate()
            {
                // Features starts empty. GetCandidates adds one feature per candidate, and
                // GetPrecursorProducts reads it as Features[0].
                Features = new List<MassPeakFeature>();
            }

            /// <summary>
            /// Sets or gets retentionTime
            /// </summary>
            public double RetentionTime {get; set;}

            public double RetentionTimeStart {get; set;}

            public double RetentionTimeEnd { get; set; }

            /// <summary>
            /// Sets or gets MHPlus
            /// </summary>            
            public double MHPlus {get; set;}

            /// <summary>
            /// Sets or gets FragmentationMode
            /// </summary>
            public FragmentationModes FragmentationMode {get; set;}

            /// <summary>
            /// Sets or gets MOverZ
            /// </summary>
            public double MOverZ { get; set; }

            /// <summary>
            /// Sets or gets Response
            /// </summary>
            public double Response { get; set; }

            /// <summary>
            /// Sets or gets DetectorCounts
            /// </summary>
            public double DetectorCounts { get; set; }

            /// <summary>
            /// Sets or gets Charge
            /// </summary>
            public double Charge { get; set; }

            /// <summary>
            /// Sets or gets DriftTime
            /// </summary>
            public double DriftTime { get; set; }

            public double DriftTimeInMilliSeconds { get; set; }

            /// <summary>
            /// Sets or gets Features
            /// </summary>
            public List<MassPeakFeature> Features { get; set; }            
        }

        /// <summary>
        /// Represents a MassPeakFeature
        /// </summary>
        class MassPeakFeature
        {
            /// <summary>
            /// Sets or gets ChannelId
            /// </summary>
            public Guid ChannelId { get; set; }

            /// <summary>
            /// Sets or gets TypeOfFeature
            /// </summary>
            public FeatureType TypeOfFeature { get; set; }

            /// <summary>
            /// Sets or gets PeakIndex
            /// </summary>
            public uint PeakIndex { get; set; }
        }

        /// <summary>
        /// GetCandidates never sets TypeOfFeature, so its features keep the default XYValue.
        /// </summary>
        enum FeatureType
        {
            XYValue,
            ChromatographicPeak,
            MassPeak,
        }

        /// <summary>
        /// One set mass as rebuilt by GetSetMasses. The constructor supplies empty id and detail
        /// lists and CID mode, so a record lacking the optional data still has non-null lists.
        /// </summary>
        class ProcessedSetMass
        {
            /// <summary>
            /// These names equal the sub-stream names that GetSetMasses and the binning reader pass
            /// as literal strings.
            /// </summary>
            public const string PrecursorIdStreamName = "precursorIdStream";
            public const string ProductIdStreamName = "productIdStream";            
            public const string ChannelDetailStreamName = "channelDetailStream";

            public ProcessedSetMass()
            {
                ChannelDetails = new List<ChannelDetail>();
                PrecursorPeakIds = new List<uint>();
                ProductPeakIds = new List<uint>();
                FragmentationMode = FragmentationModes.CollisionInducedDissociation;
            }

            public uint Id { get; set; }

            public double CorrectedSetMass { get; set; }

            /// <summary>
            /// Stays 0 when rtVector is absent, which makes GetCandidates fall back to the midpoint
            /// of the start and end times.
            /// </summary>
            public double RetentionTime { get; set; }

            public double RetentionTimeStart { get; set; }

            public double RetentionTimeEnd { get; set; }
            
            public double SummedProductIonIntensities { get; set; }

            public Guid ChroPeakId { get; set; }

            public Guid ChroChannelId { get; set; }

            public FragmentationModes FragmentationMode { get; set; }
            
            public List<ChannelDetail> ChannelDetails { get; set; }

            public List<uint> PrecursorPeakIds { get; set; }

            public List<uint> ProductPeakIds { get; set; }
        }

        /// <summary>
        /// One channel's entry for a set mass: its id, set mass, and start and end scans, read from
        /// that set mass's channelDetailStream row.
        /// </summary>
        class ChannelDetail
        {
            public Guid ChannelId { get; set; }

            public double SetMass { get; set; }

            public int ScanStart { get; set; }

            public int ScanEnd { get; set; }
        }


    }
}
