/*
 * Groups a tenant identifier, application identifier and secret as settable strings.
 */
namespace Mimerex.API.Common.Model;

public class AadSetting
{
  public string TenantId { get; set; }
  public string ApplicationId { get; set; }
  public string Secret { get; set; }
}
