using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Linq;
using Talrelor.MSDataAccess;
using Talrelor.Uep;
using DiskFileInfo = Nonlinear.Rothbury.Core.DiskFileInfo;
using ValidFileNameGenerator = Nonlinear.Atlanta.Utilities.ValidFileNameGenerator;
using Nonlinear.Rothbury.Core;
using UnifiRawDataReader;

namespace UnifiReader
{
    /// <summary>
    /// Reads samples of an unfi file and outputs them in a form ready for the experiment importer.
    /// </summary>
    public class SampleReader : IReadSamples
    {
        readonly ConcurrentDictionary<string, Talrelor.Uep.IReader> readers;

        public SampleReader(ConcurrentDictionary<string, Talrelor.Uep.IReader> readers)
        {
            Contract.Requires(readers != null);
            this.readers = readers;
        }

        public IEnumerable<ISampleAndResultSet> CreateSamples(string uepFile)
        {
            // The UEP reader is cached per file path and shared with the caller's dictionary, so
            // later calls for the same file reuse it instead of opening it again.
            return from resultSet in readers.GetOrAdd(uepFile, Factory.CreateUepReader).ReadResultSets()
                   from result in resultSet.Results
                   select CreateSample(new DiskFileInfo(uepFile), result, resultSet);
        }

        static ISampleAndResultSet CreateSample(IFileInfo uepFile, IResult result, IResultSet resultSet)
        {
            Guid uniqueId = result.Id;
            // The injection name is the result name made file-name safe, while Name keeps the
            // replicate-numbered form.
            string name = ValidFileNameGenerator.GenerateValidFileName(result.Name);
            var sample = new UnifiRawDataReader.UepSample
            {
                Name = result.NameWithReplicateNumber(),
                InjectionName = name,
                ReplicateNumber = result.ReplicateNumber(),
                FileName = uepFile.FullName,
                FileNameTag = ShortenedGuidForTag(uniqueId),
                Parameters = new SampleParameters(result.NameWithReplicateNumber(), uniqueId).Serialize(),
                IsMseData = result.IsMSe(),
                IsDdaData = result.IsDDA(),
                HasPeptide3DResults = result.HasPeptide3dResults(),
                HasDriftTime = result.Channels.Any(c => c.DataType == Talrelor.Uep.DataType.MS_4D),
                HasLockMassCorrectionData = result.IsLockMassCorrected(),
                SampleFields = result.SampleFields
            };
            return new SampleAndResultSet(sample, resultSet);
        }
        /// <summary>
        /// Do not change this algorithm because it dramatically affects the peak IDs and validity plots of imported experiments.  Rename the result if necessary.
        /// 
        /// The tag is used for ordering UEP channels. It folds the 16 bytes of the guid into 32 bits by XOR-ing the bytes at each of the four positions.
        /// </summary>
        /// <param name="guid">The id Talrelor assigns to a result</param>
        /// <returns>An eight character string that is the hexadecimal representation of the 32-bit result of XORs between the 16 bytes of the guid</returns>
        static string ShortenedGuidForTag(Guid guid)
        {
            // Guid.ToByteArray uses the mixed-endian layout, with the first three fields
            // little-endian, so the folded value differs from XOR-ing the hex digits of the guid's
            // text form.
            var b = guid.ToByteArray();
            // Byte i lands in bits 8*(i mod 4) of the result, for example bytes 0, 4, 8 and 12 XOR
            // into the lowest byte; the int may turn out negative, yet X8 still prints all eight
            // hex digits.
            var s = (b[0] ^ b[4] ^ b[8] ^ b[12])
                    | (b[1] ^ b[5] ^ b[9] ^ b[13]) << 8
                    | (b[2] ^ b[6] ^ b[10] ^ b[14]) << 16
                    | (b[3] ^ b[7] ^ b[11] ^ b[15]) << 24;
            return s.ToString("X8", CultureInfo.InvariantCulture);
        }
    }
}
