/*
 * Extension helpers on strings: one cuts a stream id out of a package entry name, the other maps a
 * channel description to a DataType.
 */
using System;
namespace Talrelor.Uep.MSDataAccess
{
    internal static class Helper
    {
        public static string GetStreamIdOnly(this string s)
        {
            var splits = s.Split(new string[] { "_" }, StringSplitOptions.None);
            // Takes the piece after the first underscore and keeps its first 32 characters, the
            // length of the upper-case "N" Guid keys used by MSDataReader.
            return splits[1].Remove(32);
        }

        public static DataType ToChannelType(this String channelDescription)
        {
            // Comparisons are exact and case-sensitive, so any other text, null included, gives
            // UNSPECIFIED.
            if(channelDescription == "MS_SCANNING_BLOCKED" )
                return DataType.MS_3D;
            else if(channelDescription == "MS_SCANNING" )
                 return DataType.MS_3D_NONBLOCKED;
            else if(channelDescription == "IMS_SCANNING_BLOCKED" )
                 return DataType.MS_4D;
            else if(channelDescription == "MS_CHROMATOGRAM" )
                 return DataType.MS_2D;
            else
                return DataType.UNSPECIFIED;
        }
    }
}
