/*
 * Mutable property bag for one channel. It holds the names of its header and data files, Guid ids
 * linking it to its section and to related channels, and its data, acquisition, mode and mass
 * types. ChannelReader is typed object, so code reading it must cast.
 */
using System;

namespace Talrelor.Uep.MSDataAccess
{
    /// <summary>
    /// One channel of a result, as UepXmlParser reads it from the section XML.
    /// </summary>
    internal class Channel : IChannel
    {
        public string ChannelName { get; set; }

        public double SetMass { get; set; }

        public string FileNameHeader { get; set; }

        public string FileNameData { get; set; }

        public Guid Id { get; set; }

        public Guid SectionId { get; set; }

        public DataType DataType { get; set; }

        public bool ReferenceData { get; set; }

        public AcquisitionType AcquisitionType { get; set; }

        public AcquisitionMode MSMode { get; set; }

        /// <summary>
        /// Related-channel ids that are never set stay Guid.Empty.
        /// </summary>
        public Guid BinningChannelId { get; set; }

        public Guid MSeHighEnergyIso3DChannelId { get; set; }

        public Guid MSeLowEnergyIso3DChannelId { get; set; }

        public Guid MSMSetMassesChannelId { get; set; }

        public Guid ParentChannelId { get; set; }

        public MassType MassType { get; set; }

        public object ChannelReader { get; set; }

        public AcquaInfo AcquaInfo { get; set; }
    }
}
