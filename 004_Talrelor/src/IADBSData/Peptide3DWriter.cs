/*
 * Writes peptide analysis results to a stream in the Spectrum binary format. A schema of twelve
 * table types is declared first, then a BinaryFileWriter built on that schema receives the tables
 * one after another. Default-constructed acquisition, instrument and peak-detection rows come
 * first, followed by a processing-program row, a fixed deisotope result, the nonzero charge
 * offsets and the binning rows, linked by one process GUID and by zero-valued IDs. When the AMRT
 * array is not empty, the good AMRTs, their charge clusters and the precursor-to-product links
 * follow, with amrts[0] taken as the precursor function.
 */
namespace IADBSData
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using Talrelor.Utilities;
	using Talrelor.Uep.MSDataAccess;
	using Talrelor.Uep.MSDataAccess.Schema;
	using AMRT = Talrelor.Uep.MSDataAccess.AMRT;
	using ChargeCluster = Talrelor.Uep.MSDataAccess.ChargeCluster;
	using Schema = Talrelor.Uep.MSDataAccess.Schema;

	/// <summary>
	/// Class to write results in binary format for the Peptide3D backend.
	/// </summary>
	internal class Peptide3DWriter
	{
		/// <summary>
		/// Write Results in the Spectrum-Binary format.
		/// </summary>
		/// <param name="outputStream">The stream to which results are written.</param>
		/// <param name="resultName">Name of the input LC data file.</param>
		/// <param name="amrts">The AMRT results to be written.</param>
		/// <param name="precursorProducts">The precursor/product relations to be written.</param>
		/// <param name="chargeOffsets">charge state dependent mass offsets for deisotoping.</param>
		/// <param name="ionsToBinaryFile">Should all Ion (level 2) data be written to the binary file.</param>
		public static void WriteSpectrumBinary(Stream outputStream, string resultName, 
			List<AMRT>[] amrts, List<PrecursorProducts> precursorProducts, double[] chargeOffsets, 
			bool ionsToBinaryFile)
		{
			// Each of the twelve types registered here is written below by AddTable or
			// AddFixedTable, and the writer is created over this finished schema, so registration
			// happens before any table is added.
			DbSchema schema = new DbSchema("Spectrum", 1, 0);
			schema.AddTableSchema(typeof(AcquisitionParameters));
			schema.AddTableSchema(typeof(InstrumentInfo));
			schema.AddTableSchema(typeof(FunctionParameter));
			schema.AddTableSchema(typeof(PeakDetectParameter));
			schema.AddTableSchema(typeof(Schema.ProcessingProgram));
			schema.AddTableSchema(typeof(Schema.ChargeCluster));
			schema.AddTableSchema(typeof(Schema.AMRT));
			schema.AddTableSchema(typeof(Schema.ProductSpectrum));
			schema.AddTableSchema(typeof(DeIsotopeResult));
			schema.AddTableSchema(typeof(BinParameter));
			schema.AddTableSchema(typeof(BinResult));
			schema.AddTableSchema(typeof(CSOffset));

			using (BinaryFileWriter writer = new BinaryFileWriter(outputStream, schema))
			{
				writer.AddTable(
					new AcquisitionParameters
						{
							inputFile = resultName,
							hasIMS = false
						});
				writer.AddTable(new InstrumentInfo());
				writer.AddTable(new FunctionParameter());
				writer.AddTable(new PeakDetectParameter());
				List<Schema.ProcessingProgram> processingPrograms = new List<Schema.ProcessingProgram>();
				// A new GUID is made on each call, and the ProcessingProgram, DeIsotopeResult and
				// BinResult rows all carry it as ProcessorID.
				Guid processID = Guid.NewGuid();
				// Captured in local time and stored as UTC in processDateTime.
				DateTime now = DateTime.Now;
				processingPrograms.Add(new Schema.ProcessingProgram
					{
						program = "Peptide3D",
						version = "2.96.0.0",
						cmdline = "UNIFI",
						overrideCmdline = "",
						compileTimeStamp = DateTime.FromBinary(1234567890),
						processDateTime = now.ToUniversalTime(),
						ProcessorID = processID
					});
				// The query is lazy, so the row count is passed separately from the list, here 1.
				var procProgVariable = from program in processingPrograms select program.ToBinary();
				writer.AddTable<Schema.ProcessingProgram>(procProgVariable, (uint)processingPrograms.Count);

				// add empty deIsotope results to skip the centroiding
				DeIsotopeResult deIsoResult = new DeIsotopeResult
					{
						DeIsotopeResultID = 0,
						ProcessorID = processID,
						deIsotopeParameterID = 0,
						peakDetectResultID = 0,
						MinLEMHPlus = 100.0,
						MinHEMHPlus = 100.0,
						MinLEIntenThresh = 1000.0,
						MinHEIntenThresh = 1000.0
					};
				// Its DeIsotopeResultID of 0 is the ID that every CSOffset row below refers to.
				writer.AddFixedTable(deIsoResult.ToEnumerable(), 1);

				// Add the charge state dependent mass offsets, if any
				int index = 0;
				// Keeps only nonzero offsets and uses the array index as the charge state. For
				// chargeOffsets {0, 5.0, 0, -2.0} this yields two rows: charge 1 with ID 0 and
				// charge 3 with ID 1. The IDs come from the captured counter index, which advances
				// as the query runs; ToList runs the query once, so the IDs are consecutive from 0
				// and the count below matches. A null array throws at the Length check.
				var csoffVariable = (chargeOffsets.Length == 0)
						? new List<CSOffset>()
						: (from a in
								(from i in Enumerable.Range(0, chargeOffsets.Length)
									select new { i, offset = chargeOffsets[i] })
							where a.offset != 0
							select new CSOffset
								{
									CSOffsetID = index++, 
									DeIsotopeResultID = 0, 
									ChargeState = a.i, 
									OffsetPPM = a.offset
								}).ToList();

				writer.AddFixedTable(csoffVariable, (uint)csoffVariable.Count);

				// centroiding parameters
				BinParameter binParameter = new BinParameter
					{
						binParameterID = 0,
						rtBinWindowFractionFWHM = 0.14f,
						binIntensityThreshold = 750f
					};

				// Its binParameterID of 0 is the BinParameterID used by the BinResult that
				// follows, and both rows use the same RT window fraction.
				writer.AddFixedTable(binParameter.ToEnumerable(), 1);
				BinResult binResult = new BinResult
					{
						BinResultID = 0,
						ProcessorID = processID,
						BinParameterID = 0,
						RtBinWindowFractionFWHM = 0.14f,
						DriftLowHighOffset = -1.6f
					};
				writer.AddFixedTable(binResult.ToEnumerable(), 1);
				// Count() is the number of function lists, so an array that holds only empty lists
				// still enters this block and calls the writer with zero counts.
				if (amrts.Count() > 0)
				{
					// The counts are tallied first because the writer takes a row count alongside
					// each lazy query. This filter must stay the same as the where clauses in the
					// queries below, or the declared counts and the written rows will disagree.
					uint chargeClusterCount = 0;
					uint amrtCount = 0;
					foreach (List<AMRT> funcList in amrts)
						foreach (AMRT amrt in funcList)
						{
							// skip AMRT results without Amrt ID
							if (amrt.amrtID < 0 || !amrt.isGood)
								continue;
							amrtCount++;
							chargeClusterCount += (uint)amrt.chargeClusters.Count;
						}

					// add charge clusters (single charge isotopic clusters)
					var chargeClustersVariable =
						from a in
							(from a in
								(from a in
									(from a in
										(from func in Enumerable.Range(0, amrts.Count())
											from amrt in amrts[func]
											where amrt.amrtID >= 0 && amrt.isGood
											select new { func, amrt })
									from chargeCluster in a.amrt.chargeClusters
									select new {a, chargeCluster})
								select new
									{
										a, 
										isoIDs = a.chargeCluster.isotopes.Select(iso => (int)iso.isotopeID).ToArray()
									})
							select new
								{
									a, 
									isoNums = a.a.chargeCluster.isotopes.Select(iso => iso.isotopeNumber).ToArray()
								})
						select new
							{
								a,
								correctedCounts = a.a.a.chargeCluster.isotopes.Select(iso => iso.intenCorrected).ToArray()
							}
						into ch
						select new Schema.ChargeCluster
							{
								// Each select above wraps the previous item in a field named a. As
								// a result, ch.a.a.a.chargeCluster is the cluster, ch.a.a.a.a
								// holds func and amrt, and ch.a.a.isoIDs, ch.a.isoNums and
								// ch.correctedCounts are the per-isotope arrays. All three arrays
								// follow the cluster's isotope order, so index k describes the
								// same isotope in each. Counts and intensity pass through
								// Math.Round, which rounds halves to even (2.5 gives 2), before
								// the float cast.
								clusterID = (int)ch.a.a.a.chargeCluster.chargeClusterID,
								amrtID = ch.a.a.a.a.amrt.amrtID,
								isPrecursor = (ch.a.a.a.a.func == 0),
								charge = (byte)ch.a.a.a.chargeCluster.charge,
								counts = (float)Math.Round(ch.a.a.a.chargeCluster.counts),
								response = (float)Math.Round(ch.a.a.a.chargeCluster.intensity),
								errCounts = (float)ch.a.a.a.chargeCluster.errorCounts,
								errResponse = (float)ch.a.a.a.chargeCluster.errorIntensity,
								mhPlus = ch.a.a.a.chargeCluster.MHPlus,
								errMHPlus = ch.a.a.a.chargeCluster.errorMHPlus,
								rt = (float)ch.a.a.a.chargeCluster.retTime,
								errRt = (float)ch.a.a.a.chargeCluster.errorRetTime,
								Drift = ch.a.a.a.chargeCluster.Mobility,
								errDrift = ch.a.a.a.chargeCluster.errorMobility,
								fwhm = (float)ch.a.a.a.chargeCluster.fwhm,
								DriftFwhm = ch.a.a.a.chargeCluster.MobilityFWHM,
								sigmaAMU = ch.a.a.a.chargeCluster.sigmaAMU,
								liftOffRT = (float)ch.a.a.a.chargeCluster.liftOffRT,
								inflectionUpRT = (float)ch.a.a.a.chargeCluster.infUpRT,
								inflectionDownRT = (float)ch.a.a.a.chargeCluster.infDownRT,
								touchdownRT = (float)ch.a.a.a.chargeCluster.touchDownRT,
								isotopeIDs = ch.a.a.isoIDs,
								isotopeNumbers = ch.a.isoNums,
								correctedCounts = ch.correctedCounts
							};
					// Charge cluster rows carry arrays, so each row is encoded with ToBinary and
					// passed to AddTable with the count tallied above.
					writer.AddTable<Schema.ChargeCluster>(chargeClustersVariable.Select(ch => ch.ToBinary()), chargeClusterCount);

					// add AMRT results
					var amrtsVariable = from a in
							(from func in Enumerable.Range(0, amrts.Count())
							from amrt in amrts[func]
							where amrt.amrtID >= 0 && amrt.isGood
							select new { func, amrt })
						select new Schema.AMRT
						{
							// Uses the same func/amrt selection as the charge clusters, so every
							// amrtID written in a cluster row has a matching AMRT row. isPrecursor
							// is again true only for amrts[0].
							amrtID = a.amrt.amrtID,
							isPrecursor = (a.func == 0),
							aveCharge = a.amrt.averageCharge,
							counts = (float)Math.Round(a.amrt.counts),
							response = (float)Math.Round(a.amrt.intensity),
							errCounts = a.amrt.errorCounts,
							errResponse = a.amrt.errorIntensity,
							mhPlus = a.amrt.MHPlus,
							errMHPlus = a.amrt.errorMHPlus,
							rt = a.amrt.retTime,
							errRt = a.amrt.errorRetTime,
							fidDrift = a.amrt.mobilityMostIntenseIon,
							fidCharge = a.amrt.chargeMostIntenseIon,
							errDrift = a.amrt.errorMobilityMostIntenseIon,
							fwhm = a.amrt.fwhm,
							DriftFwhm = a.amrt.mobilityFWHM,
							sigmaAMU = a.amrt.sigmaAMU,
							liftOffRT = a.amrt.liftOffRT,
							inflectionUpRT = a.amrt.infUpRT,
							inflectionDownRT = a.amrt.infDownRT,
							touchdownRT = a.amrt.touchDownRT,
							Display = true
						};
					// AMRT rows go to AddFixedTable as objects, with amrtCount taken from the
					// tally.
					writer.AddFixedTable(amrtsVariable, amrtCount);

					// add ProdSpec (Precursor - Product relations)
					var prodSpecVariable = from a in
											(from pp in precursorProducts
											 where pp.Products != null && pp.Products.Length > 0
											 select new { pp, prodIds = pp.Products.Where(p => p.amrtID >=0 && p.isGood).Select(p => p.amrtID).ToArray() })
										where a.prodIds.Length > 0
										select new Schema.ProductSpectrum
										{
											// Only products that pass the same ID and isGood
											// filter are listed. An entry whose products are null,
											// empty or all filtered out produces no row, and the
											// precursor is used as given.
											precursorAmrtID = a.pp.Precursor.amrtID,
											productIDs = a.prodIds
										};

					// Materialised so the row count is known before writing, because no tally was
					// taken for this table.
					List<byte[]> encodedProducts = prodSpecVariable.Select(v => v.ToBinary()).ToList();
					writer.AddTable<Schema.ProductSpectrum>(encodedProducts, (uint)encodedProducts.Count);
				}
			}
		}
	}
}
