/*
 * Internal print report template types numbered 1 to 5, so a default 0 matches none of them.
 */
namespace Mimerex.WebApp.ViewModels.Admin.SettingsAM;

enum PrintReportTemplateTypeEnum
{
    General = 1,
    TransferInnerDifferential = 2,
    TransferInnerSummary = 3,
    TransferOuter = 4,
    ReturnInner = 5
}
