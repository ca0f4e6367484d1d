/*
 * Turns plugin events into named RecordedUserAction entries with XML attributes and passes each to
 * the usage recorder. Names of files, result sets and samples go through ToMd5Hash before being
 * recorded, while counts, ids and error messages are stored unchanged. The listing summary records
 * one overall action and then one action per distinct result set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Nonlinear.Encryption;
using Nonlinear.RawDataReader.Interfaces;
using Talrelor.Uep;

namespace UnifiReader
{
    // ReSharper disable CSharpWarnings::CS1584
    /// <summary>
    /// Recording user actions and data is a MANDATORY step for all new and updated RAW Data plugins.
    /// </summary>
    public static class RecordPluginUsageDataExtensions
    {
        public static void RecordFaqLaunch(this IRecordPluginUsageData usageRecorder, string faqUrl)
        {
            usageRecorder.RecordAction(new RecordedUserAction("WebLink.Open", null, new[] { new XAttribute("Parameters", faqUrl) }));
        }

        public static void RecordReadingOfSamples(this IRecordPluginUsageData usageRecorder, string fileName, string inputSource)
        {
            // Only the file name is hashed; the input source is recorded as given.
            usageRecorder.RecordAction(new RecordedUserAction("ListSamples", null, new[] { new XAttribute("InputSource", inputSource), new XAttribute("FileName", fileName.ToMd5Hash()) }));
        }

        public static void RecordFailureToReadSamples(this IRecordPluginUsageData usageRecorder, string errorMessage)
        {
            usageRecorder.RecordAction(new RecordedUserAction("ListSamplesFailed", null, new[] { new XAttribute("Error", errorMessage) }));
        }

        private static int GetReplicateNumber(this IReadOnlyDictionary<string, string> sampleFields)
        {
            string replicateNumber;
            int replicateNumberAsInt;
            // Returns -1 when the field is missing or is not an integer, so those results still
            // take part in the min/max figures below.
            return sampleFields.TryGetValue("replicateNumber", out replicateNumber) && int.TryParse(replicateNumber, out replicateNumberAsInt) ? replicateNumberAsInt : -1;
        }

        public static void RecordSuccessfulReadingOfSamples(this IRecordPluginUsageData usageRecorder, IEnumerable<ISampleAndResultSet> samplesAndResultSets,
            Func<IResult, bool> hasPeptide3DResults)
        {
            // Materialised once because the sequence is enumerated several times below.
            var samples = samplesAndResultSets.ToList();

            // Keeps the first result set seen for each Id, so samples sharing a result set count
            // it once.
            var resultSets = (from x in samples
                              select x.OriginatingResultSet).GroupBy(x => x.Id).Select(g => g.First()).ToList();

            usageRecorder.RecordAction(
                new RecordedUserAction(
                    "ListSamplesSucceeded", null, new[] { new XAttribute("RunCount", samples.Count()),
                    new XAttribute("UniqueNameCount", samples.Select(x => x.Sample.Name).Distinct().Count()),
                    new XAttribute("UniqueInjectionNameCount", samples.Select(x => x.Sample.InjectionName).Distinct().Count()),
                    new XAttribute("ResultSetCount", resultSets.Count()),
                    new XAttribute("ResultSetNames", string.Join(", ", from x in resultSets select x.Name.ToMd5Hash())) }));

            foreach (var resultSet in resultSets)
            {
                // Groups results by name and takes each group's count, minimum and maximum
                // replicate number. Example: A with replicates 1 and 2 plus B with none gives
                // ReplicateCounts "2,1", ReplicateMin "1,-1" and ReplicateMax "2,-1". Groups are
                // never empty, so Min and Max cannot throw.
                var replicateValues = (from g in resultSet.Results.GroupBy(x => x.Name)
                                       let replicateNumbers = new List<int>((from r in g select r.SampleFields.GetReplicateNumber()))
                                       select new {Count = replicateNumbers.Count(), Min = replicateNumbers.Min(), Max = replicateNumbers.Max()}).ToList();
                // UniqueNameCount counts name-plus-replicate strings, whereas
                // UniqueInjectionNameCount counts bare result names.
                usageRecorder.RecordAction(
                    new RecordedUserAction(
                        "ListSamplesFromResultSet", null, new[] { new XAttribute("ResultSetId", resultSet.Id), new XAttribute("ResultSetName", resultSet.Name.ToMd5Hash()),
                        new XAttribute("RunCount", resultSet.Results.Count()), new XAttribute("UniqueNameCount", resultSet.Results.Select(x => x.NameWithReplicateNumber()).Distinct().Count()),
                        new XAttribute("UniqueInjectionNameCount", resultSet.Results.Select(x => x.Name).Distinct().Count()), new XAttribute("ReplicateCounts", string.Join(",", from g in replicateValues select g.Count)),
                        new XAttribute("ReplicateMin", string.Join(",", from g in replicateValues select g.Min)), new XAttribute("ReplicateMax", string.Join(",", from g in replicateValues select g.Max)),
                        new XAttribute("Peptide3dAvailable", resultSet.Results.Count(hasPeptide3DResults)), new XAttribute("IonMobilityAvailable", resultSet.Results.Count(r => r.IsIMS())),
                        new XAttribute("DDACount", resultSet.Results.Count(r => r.IsDDA())), new XAttribute("MSeCount", resultSet.Results.Count(r => r.IsMSe())),
                        new XAttribute("LockMassCorrectedCount", resultSet.Results.Count(r => r.IsLockMassCorrected())) }));
            }
        }

        public static void RecordImportOfSelectedSamples(this IRecordPluginUsageData usageRecorder, IList<ISampleAndResultSet> samplesSelected)
        {
            // Copied so the counts below work on one snapshot of the caller's list.
            var importedSamples = samplesSelected.ToList();
            var guids = importedSamples.Select(x => x.OriginatingResultSet.Id).ToList();
            usageRecorder.RecordAction(
                new RecordedUserAction(
                    "ImportSelectedSamples", null, new[] { new XAttribute("RunCount", importedSamples.Count()),
                    new XAttribute("UniqueNameCount", importedSamples.Select(x => x.Sample.Name).Distinct().Count()),
                    new XAttribute("RunNames", string.Join(", ", from x in importedSamples select x.Sample.Name.ToMd5Hash())),
                    new XAttribute("SampleResultSetIds", string.Join(", ", guids)), new XAttribute("UniqueResultSetCount", guids.Distinct().Count()),
                    new XAttribute("Peptide3dAvailable", importedSamples.Count(r => r.Sample.HasPeptide3DResults)),
                    new XAttribute("IonMobilityAvailable", importedSamples.Count(r => r.Sample.HasDriftTime)), new XAttribute("DDACount", importedSamples.Count(r => r.Sample.IsDdaData)),
                    new XAttribute("MSeCount", importedSamples.Count(r => r.Sample.IsMseData)) }));
            // Groups samples by a signature of their field-key count and the hash of the
            // comma-joined keys, for example "2:" followed by the hash of "a,b". One
            // UepSampleFields action is recorded per distinct signature, carrying how many samples
            // share it.
            foreach (var group in importedSamples.Select(s => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}:{1}", s.Sample.SampleFields.Keys.Count(), string.Join(",", s.Sample.SampleFields.Keys).ToMd5Hash())).GroupBy(g => g))
                usageRecorder.RecordAction(new RecordedUserAction("UepSampleFields", null, new[] { new XAttribute("Samples", group.Count()), new XAttribute("Fields", group.Key) }));
        }

        public static void RecordCancellation(this IRecordPluginUsageData usageRecorder)
        {
            // An empty attribute array gives an action that carries only its name.
            usageRecorder.RecordAction(new RecordedUserAction("Cancel", null, new XAttribute[0]));
        }

        public static void RecordSelectAllRuns(this IRecordPluginUsageData usageRecorder, string actionSource)
        {
            usageRecorder.RecordAction(new RecordedUserAction("SelectAllRuns", null, new[] { new XAttribute("ActionSource", actionSource) }));
        }
    }

    // ReSharper restore CSharpWarnings::CS1584
}
