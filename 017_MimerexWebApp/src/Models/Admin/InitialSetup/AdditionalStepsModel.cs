/*
 * Setup section for additional steps, available when either Sd or Am activation is on.
 * NumberOfTenants calls MSEntraTenant.GetAll afresh on each read and counts the results.
 */
using Mimerex.WebApp.Infrastructure;
using System.Linq;
using Mimerex.API.Common;
using Mimerex.WebApp.Shared.Enums;

namespace Mimerex.WebApp.Models.Admin.InitialSetup;

public class AdditionalStepsModel : InitialSetupSectionBaseModel
{
    public override InitialSetupSection SectionId => InitialSetupSection.AdditionalSteps;

    public override bool Available => ActivationHelper.IsSdActivated || ActivationHelper.IsAmActivated;

    public int NumberOfTenants => MSEntraTenant.GetAll().Count();
}
