/*
 * Sample-data removal section. Available is not computed here, so the section reads Unavailable
 * until Available is set to true.
 */
using Mimerex.API.Common;
using Mimerex.WebApp.Shared.Enums;

namespace Mimerex.WebApp.Models.Admin.InitialSetup;

public class RemoveSampleDataModel : InitialSetupSectionBaseModel
{
    public override InitialSetupSection SectionId => InitialSetupSection.RemoveSampleData;
}
