/*
 * Tells whether a channel's data type is either of the two 3D MS kinds.
 */
namespace Talrelor.Uep.MSDataAccess
{
    static class ChannelExt
    {
        private static bool Is3D(this IChannel c)
        {
            return c.DataType == DataType.MS_3D || c.DataType == DataType.MS_3D_NONBLOCKED;
        }
    }
}
