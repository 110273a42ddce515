using Mimerex.API.AM.Model.Print;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.AM;

/// <summary>
/// The Object Print class serves as an entry point for the functions related to the print of the object.
/// </summary>
public static class ObjectPrint
{
    /// <summary>
    /// Method used to create a print report for the specified object.
    /// </summary>
    /// <param name="printModel">The model that contains all the information needed in order to build the print for an object</param>
    /// <param name="addSignButton">Creates the print report with a sign button for the object</param>
    /// <returns>The print report for the specified object, including the html code and the .xml code</returns>
    public static (string html, PrintPreviewXmlInfo printXmlInfo) AssemblePrintReport(ObjectsPrintModel printModel, bool addSignButton)
        => ActionInvoker<IObjectPrintService>.InvokeAction(service =>
            service.AssemblePrintReport(printModel, addSignButton)
        );

    /// <summary>
    /// Method used to create a new PDF from the object print report if it is found in the database
    /// </summary>
    /// <param name="model">The model with the requested parameters for generating a new pdf</param>
    /// <returns>If the print report is found the method returns a new byte array containing the print report as a PDF</returns>
    public static byte[] HtmlToPdfConverter(GeneratePdfModel model)
        => ActionInvoker<IObjectPrintService>.InvokeAction(service =>
            service.HtmlToPdfConverter(model)
        );

    /// <summary>
    /// Generates a PDF from HTML using HiQPdf
    /// </summary>
    /// <param name="html">HTML to convert to PDF</param>
    /// <param name="pageSettings">HiQPdf page settings</param>
    /// <returns>Bytes of the file if everything went right; otherwise - an empty byte array</returns>
    public static byte[] GeneratePdf(string html, PrintPageSettings pageSettings)
        => ActionInvoker<IObjectPrintService>.InvokeAction(service =>
           service.GeneratePdf(html, pageSettings)
        );

    /// <summary>
    /// Method used to get a new document number using a db sequence
    /// </summary>
    /// <param name="sequenceId">The sequence id</param>
    /// <returns>The document number</returns>
    public static string GetNewDocumentNumber(int sequenceId)
        => ActionInvoker<IObjectPrintService>.InvokeAction(service =>
            service.GetNewDocumentNumber(sequenceId)
        );

    /// <summary>
    /// Method used to generate and save the print report to DB
    /// </summary>
    /// <param name="model">The base model of an object with the needed parameters for asset print report</param>
    /// <param name="personId">The identification number of the person who requested the asset print functionality</param>
    [Obsolete]
    public static void SaveAssetLabelsHtmlToDb(GeneratePdfModel model, int personId)
        => ActionInvoker<IObjectPrintService>.InvokeAction(service =>
            service.SaveAssetLabelsHtmlToDb(model, personId)
        );
}
