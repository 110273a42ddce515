/*
 * Reporting setup section, available with Sd or Am activation. NumberOfTenants calls
 * MSEntraTenant.GetAll afresh on each read and counts the results.
 */
using Mimerex.WebApp.Infrastructure;
using System.Linq;
using Mimerex.API.Common;
using Mimerex.WebApp.Shared.Enums;

namespace Mimerex.WebApp.Models.Admin.InitialSetup;

public class ReportingModel : InitialSetupSectionBaseModel
{
    public override InitialSetupSection SectionId => InitialSetupSection.Reporting;

    public override bool Available => ActivationHelper.IsSdActivated || ActivationHelper.IsAmActivated;

    public int NumberOfTenants => MSEntraTenant.GetAll().Count();
}
