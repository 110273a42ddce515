/*
 * Carries the login, password and client id used to send email; the tenant id and client secret
 * may be null.
 */
namespace Mimerex.Service.Models.Common.Email;

public class SendEmailCredentialsModel
{
    public string LoginEmail { get; set; } = null!;
    public string Password { get; set; } = null!;
    public string ClientId { get; set; } = null!;
    public string? TenantId { get; set; }
    public string? ClientSecret { get; set; }
}
