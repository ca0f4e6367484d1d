/*
 * Converts an acquisition result into binary form by sorting its channels into roles and then
 * choosing a converter based on which roles were filled. When set-mass, MSe-low and trap channels
 * are all present, it uses the DDA set-mass conversion. Otherwise, when MSe-low, trap and binning
 * channels are present, it uses the HDMSe conversion. The converters read raw channel data through
 * the injected reader's GetDataStream, passed in as a callback. Any other combination, and any
 * failure inside a converter, ends in a generic "Invalid DDA/MSe data" exception.
 */
using System;
using System.Linq;
using System.IO;
using System.Data;

namespace Talrelor.Uep.MSDataAccess
{
    internal class MSHighLowReader : IMSHighLowReader
    {
        /// <summary>
        /// Set once by the constructor; its GetDataStream is only called later, from inside the
        /// converter callbacks.
        /// </summary>
        IReader _msDataReader = null;
        internal MSHighLowReader(IReader reader)
        {
            _msDataReader = reader;
        }

        /// <summary>
        /// Just an alias for SaveDataToDefaultFormat.
        /// </summary>
        public void SaveMSeAsPeptide3DFormat(IResult res, Stream output)
        {
            SaveDataToDefaultFormat(res, output);
        }

        public void SaveDataToDefaultFormat(IResult r, Stream outputStream)
        {
            IChannel channelTrap = null;
            IChannel channelTOf = null;
            IChannel channelTOfHigh = null;
            IChannel channelMSElow = null;
            IChannel channelMSEBinning = null;
            IChannel channelSetMass = null;

            // Each channel goes into the first role it matches in this if-else chain. If several
            // channels match the same role, the last one wins.
            for (int i = 0; i < r.Channels.Count; i++)
            {
                if ((r.Channels[i].AcquisitionType == AcquisitionType.UNSPECIFIED || r.Channels[i].AcquisitionType == AcquisitionType.MSMS) && r.Channels[i].DataType == DataType.ISOTOPE3D_PEAKS)
                {
                    channelTrap = r.Channels[i];
                }
                else if ((r.Channels[i].AcquisitionType == AcquisitionType.MSE_LOW || r.Channels[i].AcquisitionType == AcquisitionType.MS) && r.Channels[i].DataType == DataType.ISOTOPE3D_PEAKS)
                {
                    channelMSElow = r.Channels[i];
                }                
                else if (r.Channels[i].DataType == DataType.MSE_BINNING)
                {
                    channelMSEBinning = r.Channels[i];
                }
                else if (r.Channels[i].DataType == DataType.MSMS_SETMASSES)
                {
                    channelSetMass = r.Channels[i];
                }
                else if (r.Channels[i].DataType == DataType.PLG_PEAKS && r.Channels[i].ChannelName == "3D mass peak list" && r.Channels[i].GetEnergyLevel() == AcquisitionEnergy.LOW)
                {
                    channelTOf = r.Channels[i];
                }
                else if (r.Channels[i].DataType == DataType.PLG_PEAKS && r.Channels[i].ChannelName == "3D mass peak list" && r.Channels[i].GetEnergyLevel() == AcquisitionEnergy.HIGH)
                {
                    channelTOfHigh = r.Channels[i];
                }               
                
            }

            // The DDA check runs first, so a result that has both set masses and binning is
            // converted as DDA. channelTOf, channelTOfHigh and channelMSEBinning may still be null
            // here.
            if (channelSetMass != null && channelMSElow != null && channelTrap != null) // dda mse
            {
                try
                {
                    // The lambda fetches streams from the reader on demand, so no data is read
                    // before the converter asks for it.
                    DDASetMassHandler.ConvertDDAToBinary(r.Name, channelSetMass, channelMSElow, channelTrap, channelTOf, channelTOfHigh, channelMSEBinning, outputStream, (streamId) => _msDataReader.GetDataStream(streamId));
                }
                catch (Exception)
                {
                    // The original exception is replaced; only the DDA or MSe wording from
                    // r.IsDDA() is kept in the message.
                    throw new Exception(string.Format("Invalid " + (r.IsDDA() ? "DDA " : "MSe ") + "data",""));
                }
            }
            else if (channelMSElow != null && channelTrap != null && channelMSEBinning != null) //hdmse
            {
                try
                {
                    AMRTHandler.ConvertToBinary(r.Name, channelMSElow, channelTrap, channelMSEBinning, outputStream, (streamId) => _msDataReader.GetDataStream(streamId));
                }
                catch (Exception)
                {
                    throw new Exception(string.Format("Invalid " + (r.IsDDA() ? "DDA " : "MSe ") + "data", ""));                    
                }
            }
            else
            {
                // Reached when neither required combination of channels was found.
                throw new Exception(string.Format("Invalid " + (r.IsDDA() ? "DDA " : "MSe ") + "data", ""));                
            }
        }
    }
}
