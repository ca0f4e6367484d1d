/*
 * Holds fixed build details as read-only strings: a changeset identifier, the build path, the
 * build machine and the build time.
 */
namespace Nonlinear
{
  internal static class BuildDetails
  {
    public static readonly string MercurialChangeset =
@"dd90787291d62de96ce2564fcabec21b2f12b731";

    public static readonly string BuildPath =
@"C:\BuildAgent\work\924efa5c98dfc8fa\UnifiReader";

    public static readonly string BuildMachine =
@"buildhost.example";

    public static readonly string BuildTime =
@"07/10/2017 11:43:22";
  }
}
