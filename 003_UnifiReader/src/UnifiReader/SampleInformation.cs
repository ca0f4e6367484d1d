using System;
using System.Collections.Concurrent;
using Talrelor.MSDataAccess;
using Talrelor.Uep;

namespace UnifiReader
{
    public class SampleInformation
    {
        private readonly string fileName;
        private readonly ConcurrentDictionary<string, IReader> readers;
        private readonly ConcurrentDictionary<Guid, IResult> samplesCache;
        private readonly Guid sampleId;
        private readonly string sampleNameWithReplicateNumber;

        public SampleInformation(string fileName, byte[] parameters, ConcurrentDictionary<string, IReader> readers, ConcurrentDictionary<Guid, IResult> samplesCache)
        {
            this.fileName = fileName;
            this.readers = readers;
            this.samplesCache = samplesCache;

            // A 16-byte parameter is a raw sample id. The name is then resolved by loading the
            // result, which can be slow.
            if (parameters.Length == 16)
            {
                // The sample id will exactly match the length of a guid, not sure why we're wrapping it in a Guid object and then passing it as byte[] to the FDK in the first place.
                sampleId = new Guid(parameters);
                sampleNameWithReplicateNumber = GetResult().NameWithReplicateNumber();
                return;
            }

            // Older implementations of this Reader will return one of these objects serialised out of ListSamples.
            var sampleParameters = new SampleParameters(parameters);
            sampleId = sampleParameters.SampleId;
            sampleNameWithReplicateNumber = sampleParameters.SampleNameWithReplicateNumber;
        }

        public Guid SampleId => sampleId;

        public string SampleNameWithReplicateNumber => sampleNameWithReplicateNumber;

        /// <summary>
        /// The reader factory runs on every call, even when a cached reader exists; only the first
        /// reader added for a file is kept.
        /// </summary>
        public IReader GetReader() => readers.GetOrAdd(fileName, Factory.CreateUepReader(fileName));

        /// <summary>
        /// Results are cached per sample id in the shared dictionary, so a sample is only looked up
        /// after a cache miss.
        /// </summary>
        public IResult GetResult() => samplesCache.GetOrAdd(sampleId, x => GetReader().GetResultWithId(x));
    }
}
