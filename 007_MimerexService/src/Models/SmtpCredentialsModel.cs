/*
 * SMTP sign-in data: login and password, or client ID, tenant and secret, picked by an integer
 * AuthType.
 */
namespace Mimerex.Service.Models;

public class SmtpCredentialsModel
{
  public string Login { get; set; }
  public string Password { get; set; }
  public string ClientId { get; set; }
  public string TenantId { get; set; }
  public string ClientSecret { get; set; }
  public int AuthType { get; set; }
}
