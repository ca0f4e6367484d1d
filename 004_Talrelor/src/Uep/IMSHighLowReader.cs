/*
 * Declares operations that write an IResult's data to a stream supplied by the caller, one of them
 * marked obsolete.
 */
using System;
using System.IO;
using Talrelor.MSDataAccess;

namespace Talrelor.Uep {
    public interface IMSHighLowReader {
        [Obsolete("Use the non specific SaveDataToPeptideData3DFormat instead")]
        void SaveMSeAsPeptide3DFormat(IResult res, Stream output);
        void SaveDataToDefaultFormat(IResult res, Stream output);
    }
}
