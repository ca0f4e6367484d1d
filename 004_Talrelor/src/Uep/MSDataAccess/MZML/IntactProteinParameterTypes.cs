using System.Runtime.Serialization;

namespace Talrelor.Uep.MSDataAccess.MZML
{
    /// <summary>
    /// MaxEnt 1 deconvolution settings of an intact protein parameter set; nothing fills them yet.
    /// </summary>
    [DataContract]
    public class MaxEntOneParameters
    {
    }

    /// <summary>
    /// Input settings of intact protein deconvolution; nothing fills them yet.
    /// </summary>
    [DataContract]
    public class ProtDeconvInputParameters
    {
    }

    /// <summary>
    /// Output settings of intact protein deconvolution; nothing fills them yet.
    /// </summary>
    [DataContract]
    public class ProtDeconvOutputParameters
    {
    }
}
