/*
 * A sealed, non-instantiable holder of the mobile and desktop compact-mode string constants.
 */
namespace Mimerex.API.Common.Model;

public sealed class GridDisplayModes
{
  public const string Mobile = "_mobile_show_in_compact_mode";
  public const string Desktop = "_desktop_show_in_compact_mode";

  private GridDisplayModes()
  {
  }
}
