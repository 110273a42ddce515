/*
 * Model with no members; this setup section carries no data.
 */
namespace Mimerex.WebApp.ViewModels.Admin.InitialSetup.Sections;

public class RemoveSampleData
{
}
