/*
 * Enumerations classify an acquisition by polarity, energy level and experiment type, each with an
 * UNSPECIFIED member.
 */
namespace Talrelor.Uep {
    public enum AcquisitionMode {
        POS,
        NEG,
        UNSPECIFIED
    }

    public enum AcquisitionEnergy {
        HIGH,
        LOW,
        UNSPECIFIED
    }

    public enum AcquisitionType {
        MSE_HIGH,
        MSE_LOW,
        MSMS,
        MS,
        UNSPECIFIED
    }
}
