/*
 * Optional credential fields: a login email with password, and client, tenant and secret values.
 * Any of them may be null.
 */
namespace Mimerex.Service.Models;

public class SendEmailCredentialsModel
{
    public string? LoginEmail { get; set; }
    public string? Password { get; set; }
    public string? ClientId { get; set; }
    public string? TenantId { get; set; }
    public string? ClientSecret { get; set; }
}
