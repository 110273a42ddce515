/*
 * Static facade that forwards template data and flags through ActionInvoker to
 * IPrintReportTemplateService and returns the nullable type id the service yields, unchanged.
 */
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.AM
{
    public static class PrintReportTemplate
    {
        public static int? GetPrintReportTemplateTypeId(string data, bool isHtm, bool isRep)
        {
            return ActionInvoker<IPrintReportTemplateService>.InvokeAction(service => service.GetPrintReportTemplateTypeId(data, isHtm, isRep));
        }

        public static int? GetPrintReportTemplateTypeIdFromHtml(string data)
        {
            return ActionInvoker<IPrintReportTemplateService>.InvokeAction(service => service.GetPrintReportTemplateTypeIdFromHtml(data));
        }
    }
}
