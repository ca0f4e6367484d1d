/*
 * Declares one data channel's metadata: its names, data file names, identifiers, data and
 * acquisition types, polarity and mass type. Guid properties link the channel to related binning,
 * MSe energy, set-mass and parent channels.
 */
using System;
using Talrelor.MSDataAccess;

namespace Talrelor.Uep {

    public enum MassType {
        None,
        MOverZ,
        MHPlus,
        MSMSSetMass,
    }
    /// <summary>
    /// Provides data and tools to read MsResults.
    /// </summary>
    public interface IChannel {

        string ChannelName { get; }

        double SetMass { get; }
        string FileNameHeader { get; }
        string FileNameData { get; }
        Guid Id { get; }
        Guid SectionId { get; }
        DataType DataType { get; }
        bool ReferenceData { get; }
        AcquisitionType AcquisitionType { get; }
        AcquisitionMode MSMode { get; }
        Guid BinningChannelId { get; }
        Guid MSeHighEnergyIso3DChannelId { get; }
        Guid MSeLowEnergyIso3DChannelId { get; }
        Guid MSMSetMassesChannelId { get; }
        Guid ParentChannelId { get; }
        MassType MassType { get; }

        /// <summary>
        /// Typed as object, so callers must cast it to the reader type they expect.
        /// </summary>
        object ChannelReader { get; }
    }
}
