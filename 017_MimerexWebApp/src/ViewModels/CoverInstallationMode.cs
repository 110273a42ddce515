/*
 * Three cover installation modes; Assign is 0 and so the default.
 */
namespace Mimerex.WebApp.ViewModels;

public enum CoverInstallationMode
{
    Assign,
    Share,
    Trial
}
