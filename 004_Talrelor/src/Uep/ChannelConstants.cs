/*
 * Enumerations name the kind of data a channel holds and the fragmentation mode used.
 */
using System;

namespace Talrelor.Uep {
    public enum DataType {
        MS_2D,
        MS_3D,
        MS_3D_NONBLOCKED,
        MS_4D,
        TIC,
        BPI,
        MSE_BINNING,
        ISOTOPE3D_PEAKS,
        PLG_PEAKS,
        MSMS_SETMASSES,
        UNSPECIFIED
    };
}

namespace Talrelor.Uep.MSDataAccess {
    /// <summary>
    /// CollisionInducedDissociation is zero, so HasFlag with it always returns true.
    /// </summary>
    [Flags]
    public enum FragmentationModes {
        CollisionInducedDissociation = 0,
        ElectronTransferDissociation = 1,
    };
}
