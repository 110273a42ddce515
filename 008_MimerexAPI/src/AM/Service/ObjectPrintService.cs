/*
 * Builds printable transfer protocols, reports and asset labels for selected asset nodes, and can
 * turn the result into a PDF that is optionally stored as a new document. AssemblePrintReport
 * loads the template's files and picks a path by their extensions. Templates containing a .rep
 * file get their [$...$] placeholders filled from other files or from an XSL transform over XML
 * pulled from the repository. Other templates get a plain HTML template whose @Model, @Node and
 * @ResponsibleForNode tokens are filled from model fields and database rows. HtmlToPdfConverter
 * renders the HTML through HiQPdf and, when asked, records the document, its PDF and its linked
 * objects in one transaction.
 */
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using Mimerex.Context.DB;
using static Mimerex.Global.ModuleInfo;
using Mimerex.API.AM.Model.Print;
using Mimerex.API.AM.Repository;
using Mimerex.API.AM.Service;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Utils;
using tblKind = Mimerex.API.Common.Model.Database.tblKind;
using LocalizationResources = Mimerex.API.Resources.Localization;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
namespace Mimerex.API.AM.Service;

internal partial class ObjectPrintService(
    IDbContext dbContext,
    IDocumentRepository documentRepository,
    IPropertyRepository propertyRepository,
    IObjectPrintRepository objectPrintRepository,
    IObjectRightService objectRightService,
    IPersonRightsService personRightsService,
    IActivationKeyService activationKeyService,
    IPersonService personService,
    IAMDocumentRepository aMDocumentRepository,
    IObjectPropertyRepository objectPropertyRepository,
    IObjectPropertyService objectPropertyService,
    IObjectService objectService,
    IAssetLabelService assetLabelService) : ServiceBase, IObjectPrintService
{
    /// <summary>
    /// Constructor parameters are copied into readonly fields; the service holds no other per-call
    /// state, so the shared state is limited to these collaborators and the static regexes below.
    /// </summary>
    private readonly IDbContext dbContext = dbContext;
    private readonly IDocumentRepository documentRepository = documentRepository;
    private readonly IPropertyRepository propertyRepository = propertyRepository;
    private readonly IObjectPrintRepository objectPrintRepository = objectPrintRepository;
    private readonly IObjectRightService objectRightService = objectRightService;
    private readonly IPersonRightsService personRightsService = personRightsService;
    private readonly IActivationKeyService activationKeyService = activationKeyService;
    private readonly IPersonService personService = personService;
    private readonly IAMDocumentRepository aMDocumentRepository = aMDocumentRepository;
    private readonly IObjectPropertyRepository objectPropertyRepository = objectPropertyRepository;
    private readonly IObjectPropertyService objectPropertyService = objectPropertyService;
    private readonly IObjectService objectService = objectService;
    private readonly IAssetLabelService assetLabelService = assetLabelService;

    private static readonly Regex ModelRegex = new Regex("@(?<object>Model)(\\.(?<property>\\w+(\\.\\w+)*)){0,1}(\\[(?<attribute>[^\\]]+)\\]){0,1}");
    private static readonly Regex NodeRegex = new Regex("@(?<object>Node)(\\.(?<property>\\w+)|\\[(?<attribute>[^\\]]+)\\])");
    private static readonly Regex ResponsibleForNodeRegex = new Regex("@(?<object>ResponsibleForNode)(\\.(?<property>\\w+)|\\[(?<attribute>[^\\]]+)\\])");
    /// <summary>
    /// Accepts only comma-separated digits with no spaces or signs: "12,34" passes, while "12, 34",
    /// "12," and "" fail.
    /// </summary>
    private static readonly Regex IdListRegex = new Regex("^\\d+(,\\d+)*$");

    /// <summary>
    /// Recognises all three token prefixes at once, with the same optional dotted path and
    /// attribute as ModelRegex; used when filling a located row, so a row can mix node, responsible
    /// and model tokens.
    /// </summary>
    [GeneratedRegex("@(?<object>Model|Node|ResponsibleForNode)(\\.(?<property>\\w+(\\.\\w+)*)){0,1}(\\[(?<attribute>[^\\]]+)\\]){0,1}")]
  public static partial Regex FullRegex();

    /// <summary>
    /// Returns the filled HTML and the preview info from whichever template path ran. Personal
    /// monitors are removed from printModel.NodeIds before any filling, and the call throws if
    /// every selected node is one.
    /// </summary>
    public (string, PrintPreviewXmlInfo) AssemblePrintReport(ObjectsPrintModel printModel, bool addSignButton)
  {
    Log.Trace("{PrintReportTemplateId} {AddSignButton}", printModel?.PrintReportTemplateId, addSignButton);
    IEnumerable<tDocument> templateDocs = this.documentRepository.GetByPrintReportTemplateId(printModel.PrintReportTemplateId);
    printModel.NodeIds = this.FilterPersonalMonitors(printModel.NodeIds);
    string html;
    PrintPreviewXmlInfo printPreviewXmlInfo;
    // One file ending in .rep, compared case-insensitively, switches the whole template set to the
    // placeholder/XSL path; otherwise the HTML token path is used.
    if (templateDocs.Any(x => x.sDocument.ToLower().EndsWith(".rep")))
    {
      (html, printPreviewXmlInfo) = this.FillRepTemplate(printModel, templateDocs);
    }
    else
    {
      (html, printPreviewXmlInfo) = this.FillHtmTemplate(printModel, templateDocs);
    }
    string signButton = "<button type='button' class='print-signature__signature print-signature__signature__button' style=''>" + LocalizationResources.Sign + "</button>";
    string signLine = ".........................................";
    // Signature tokens are replaced after template filling, so they also cover tokens that arrived
    // through XSL output or included files; each is a clickable button when addSignButton is set,
    // otherwise a dotted line to sign by hand.
    html = html.Replace("@Model.Originator.Signature", addSignButton ? signButton : signLine);
    html = html.Replace("@Model.Receiver.Signature", addSignButton ? signButton : signLine);
      return (html, printPreviewXmlInfo);
  }

  /// <summary>
  /// Always returns the rendered PDF; the database writes below happen only when
  /// GenerateNewDocument is set. ObjectIds is filtered first, so a request made up only of personal
  /// monitors throws before rendering.
  /// </summary>
  public byte[] HtmlToPdfConverter(GeneratePdfModel model)
  {
    Log.Trace("");
    model.ObjectIds = this.FilterPersonalMonitors(model.ObjectIds);
    byte[] pdfData = this.GeneratePdf(model.Html, model.PageSettings);
    if (model.GenerateNewDocument)
    {
      using (IConnectionScope scope = this.dbContext.GetScope())
      {
        scope.BeginTransaction(new IsolationLevel?(), false);
        // For inner transfers with the sign-label module active and confirm type 4 or 1, each
        // object whose class template has the asset-assignment status property gets that property
        // set to the second entry of the value list loaded below.
        if (this.activationKeyService.IsModuleActivated(ModuleId.ModuleAmSignLabelAsset) && (model.PrintTemplateType == ObjectsPrintModel.PrintTemplateType.TransferInner || model.PrintTemplateType == ObjectsPrintModel.PrintTemplateType.TransferInnerSummary) && (model.TransferConfirmType == 4 || model.TransferConfirmType == 1 && model.GenerateNewDocument))
        {
          List<tblKindValue> valueList = this.objectPropertyService.GetValueList(0, 191).ToList();
          foreach (int nodeId in model.ObjectIds.ToIntList(','))
          {
            tblNode node = this.objectService.GetById(model.CreatorId, nodeId);
            int classId = node.lintClassId;
            if (this.objectPropertyService.TemplateContains(classId, tblKind.KindCode.StatusAssetAssignment))
              this.objectPropertyService.UpdateValue(nodeId, tblKind.KindCode.StatusAssetAssignment, valueList[1].txtValue, false, true);
          }
        }
        tblDocument document = new tblDocument();
        // A localized generic name is used only when no document number was supplied; with a
        // number the name stays null and the number identifies the document.
        document.Name = string.IsNullOrEmpty(model.DocumentNumber) ? LocalizationResources.TransferProtocol : null;
        document.IdNumber = model.DocumentNumber;
        document.lintDocumentKindId = 2;
        document.txtMemo = model.Text;
        document.IssuedDate = model.IssuedDate.ToUniversalTime();
        document.CreatedDate = DateTime.UtcNow;
        document.lintSrcNodeId = model.SourceObjectId != 0 ? model.SourceObjectId : null;
        document.lintDestNodeId = model.DestinationObjectId != 0 ? model.DestinationObjectId : null;
        document.liCreatedPersonId = model.CreatorId;
        document.TransferConfirmTypeId = model.TransferConfirmType;
        document.DocumentFolderId = model.DocumentFolderId;
        document.SummaryProtocol = model.PrintTemplateType == ObjectsPrintModel.PrintTemplateType.TransferInnerSummary;
        // The HTML source is kept in the record only for confirm type 2; other types store just
        // the PDF.
        document.HtmlText = model.TransferConfirmType == 2 ? model.Html : null;
        if (model.PrintTemplateType == ObjectsPrintModel.PrintTemplateType.TransferInnerSummary || model.PrintTemplateType == ObjectsPrintModel.PrintTemplateType.TransferInner || model.PrintTemplateType == ObjectsPrintModel.PrintTemplateType.ReturnInner)
        {
          int srcNodeId = document.lintSrcNodeId.GetValueOrDefault();
          int destNodeId = document.lintDestNodeId.GetValueOrDefault();
          (bool containsEntrustedSources, bool srcIsResponsible, bool isUser, bool destIsResponsible) = this.objectPrintRepository.GetAssetsRelationships(srcNodeId, destNodeId, model.ObjectIds);
          // Both flag sets are bit sums: the giver gets 1 when the relationship query reports a
          // user and 2 when the destination is responsible, so both give 3; a sum of 0 is stored
          // as null rather than 0.
          document.GiverFlags = 0;
          document.ReceiverFlags = 0;
          if (isUser)
            document.GiverFlags += 1;
          if (destIsResponsible)
            document.GiverFlags += 2;
          document.GiverFlags = document.GiverFlags > 0 ? document.GiverFlags : null;
          if (containsEntrustedSources)
            document.ReceiverFlags += 1;
          if (srcIsResponsible)
            document.ReceiverFlags += 2;
          document.ReceiverFlags = document.ReceiverFlags > 0 ? document.ReceiverFlags : null;
        }
        // An invalidated document is saved already marked as removed by the creator; only a valid
        // one can receive the immediate signature in the next branch.
        if (model.Invalidated)
        {
          document.dteRemoved = DateTime.UtcNow;
          document.liRemovedPersonId = model.CreatorId;
        }
        else if (model.TransferConfirmType == 4 && (model.PrintTemplateType == ObjectsPrintModel.PrintTemplateType.TransferInner || model.PrintTemplateType == ObjectsPrintModel.PrintTemplateType.TransferInnerSummary || model.PrintTemplateType == ObjectsPrintModel.PrintTemplateType.ReturnInner) && this.activationKeyService.IsModuleActivated(ModuleId.ModuleAmSignAcceptance))
        {
          document.SignDate = DateTime.UtcNow;
          document.SignedBy = model.RecipientUserName;
          // The signer is the person behind the destination object; a null destination is looked
          // up as object 0.
          document.SignPersonId = this.personService.GetIdByObjectId(document.lintDestNodeId.GetValueOrDefault());
        }
        // The generated id is written back into the model and is needed both for the PDF row and
        // for the object links inserted next.
        model.GeneratedDocumentId = this.aMDocumentRepository.Insert(document);
        tDocument pdfDocument = new tDocument();
        // The PDF file name comes from the document number, so an empty number yields the name
        // ".pdf".
        pdfDocument.sDocument = model.DocumentNumber + ".pdf";
        pdfDocument.oDocument = pdfData;
        pdfDocument.sDocumentContentType = "application/pdf";
        pdfDocument.AMDocumentId = model.GeneratedDocumentId;
        this.documentRepository.Insert(pdfDocument);
        List<int> linkedIds = new List<int>();
        if (model.ObjectIds != null)
          linkedIds = model.ObjectIds.Split(',').Select(int.Parse).ToList();
        if (linkedIds.Any() && (model.PrintTemplateType == ObjectsPrintModel.PrintTemplateType.TransferInnerSummary || model.PrintTemplateType == ObjectsPrintModel.PrintTemplateType.TransferInner || model.PrintTemplateType == ObjectsPrintModel.PrintTemplateType.ReturnInner))
        {
          // Entrusted and responsible ids are taken only for the first listed object; Union keeps
          // the list free of duplicates while adding them.
          int nodeId = linkedIds.First();
          IEnumerable<int> entrustedIds = this.objectPrintRepository.GetEntrustedIds(nodeId);
          linkedIds = linkedIds.Union(entrustedIds).ToList();
          IEnumerable<int> responsibleIds = this.objectPrintRepository.GetReponsibleIds(nodeId);
          linkedIds = linkedIds.Union(responsibleIds).ToList();
        }
        // Source and destination nodes are linked too unless already present; a missing one reads
        // as 0 and is skipped by the > 0 test.
        int sourceId = document.lintSrcNodeId.GetValueOrDefault();
        if (sourceId > 0 && !linkedIds.Contains(sourceId))
          linkedIds.Add(sourceId);
        int destinationId = document.lintDestNodeId.GetValueOrDefault();
        if (destinationId > 0 && !linkedIds.Contains(destinationId))
          linkedIds.Add(destinationId);
        this.aMDocumentRepository.LinkObjects(model.GeneratedDocumentId, linkedIds);
        scope.CommitTransaction();
      }
    }
    return pdfData;
  }

  /// <summary>
  /// With no page settings the global protocol settings supply orientation, margins and page
  /// numbering, but the page size is forced to A4; explicit settings use their own width and
  /// height.
  /// </summary>
  public byte[] GeneratePdf(string html, PrintPageSettings pageSettings)
  {
    Log.Trace("{HtmlLength}", html?.Length);
    HiQPdf.Next.HtmlToPdf htmlToPdf = new HiQPdf.Next.HtmlToPdf();
    if (pageSettings == null)
    {
      pageSettings = new PrintPageSettings();
      pageSettings.LoadGlobal(this.propertyRepository.AssetManagement_TransferProtocol_PageSettings.Value);
      htmlToPdf.Document.PageSize = HiQPdf.Next.PdfPageSize.A4;
    }
    else
      htmlToPdf.Document.PageSize = new HiQPdf.Next.PdfPageSize((float) this.MilimetersToPoints(pageSettings.WidthMm), (float) this.MilimetersToPoints(pageSettings.HeightMm));
    htmlToPdf.Document.PageOrientation = pageSettings.PageOrientation == PrintPageSettings.OrientationType.Portrait ? HiQPdf.Next.PdfPageOrientation.Portrait : HiQPdf.Next.PdfPageOrientation.Landscape;
    // Margins are passed in the converter's order left, right, top, bottom, each converted from
    // whole millimetres to points.
    htmlToPdf.Document.Margins = new HiQPdf.Next.PdfMargins((float) this.MilimetersToPoints(pageSettings.MarginLeft), (float) this.MilimetersToPoints(pageSettings.MarginRight), (float) this.MilimetersToPoints(pageSettings.MarginTop), (float) this.MilimetersToPoints(pageSettings.MarginBottom));
    htmlToPdf.Document.PrintBackgrounds = true;
    htmlToPdf.Document.AutoResizePdfPageWidth = false;
    htmlToPdf.Document.AutoResizePdfPageHeight = false;
    // When page numbers are on, the built-in header/footer is turned off and a 30-point HTML
    // footer shows "{page_number}/{total_pages}", which the converter fills per page; the header
    // is cleared to zero height.
    if (pageSettings.ShowPageNumbers)
    {
      string pdfHtmlFooter = "\r\n            <div style='width: 100%; text-align: center; font-size: 16px; font-family: Arial; line-height: 1.5; color: gray;'>\r\n                {page_number}/{total_pages}\r\n            </div>";
      htmlToPdf.Document.DisplayHeaderFooter = false;
      htmlToPdf.Document.PdfHtmlHeader.Html = null;
      htmlToPdf.Document.PdfHtmlHeader.Height = 0;
      htmlToPdf.Document.PdfHtmlFooter.Html = pdfHtmlFooter;
      htmlToPdf.Document.PdfHtmlFooter.Height = 30;
    }
    return htmlToPdf.ConvertHtmlToMemory(html, (string) null);
  }

  public string GetNewDocumentNumber(int sequenceId)
  {
    Log.Trace("{SequenceId}", sequenceId);
    // A sequence id of 0 means no numbering, so null is returned instead of drawing a value from a
    // sequence.
    return sequenceId != 0 ? this.objectPropertyRepository.GetNextSeqValue(sequenceId) : null;
  }

  /// <summary>
  /// The layout comes from a file named web.html in the template set, or the global print template
  /// when there is none. Every [$name$] token in it is replaced from the other template files.
  /// </summary>
  private (string, PrintPreviewXmlInfo) FillRepTemplate(ObjectsPrintModel printModel, IEnumerable<tDocument> templateDocs)
  {
    tDocument webDoc = templateDocs.FirstOrDefault(x => x.sDocument.ToLower() == "web.html");
    string input = webDoc != null ? Encoding.Default.GetString(webDoc.oDocument) : this.propertyRepository.AssetManagement_PrintTemplateHtml.Value;
    PrintPreviewXmlInfo previewXmlInfo = new PrintPreviewXmlInfo();
    // Matches are collected from the original text, and each Replace swaps every occurrence of
    // that key, so repeated tokens are all filled in one step.
    foreach (object obj in Regex.Matches(input, "(\\[\\$.+?\\$\\])"))
    {
      string key = ((Match) obj).Groups[0].Value;
      if (key.ToLower() == "[$printtemplatename$]")
      {
        input = input.Replace(key, printModel.PrintReportTemplateName);
      }
      else
      {
        // Strips the "[$" and "$]" wrappers: "[$logo.png$]" becomes "logo.png", which is matched
        // by exact file name because it contains a dot; "[$xsl$]" is matched against any file name
        // ending in "xsl".
        string templateVariableName = key.Substring(2, key.Length - 4);
        tDocument templateDoc;
        if (key.Contains('.'))
          templateDoc = templateDocs.FirstOrDefault(x => x.sDocument.ToLower() == templateVariableName.ToLower());
        else
          templateDoc = templateDocs.FirstOrDefault(x => x.sDocument.ToLower().EndsWith(templateVariableName.ToLower()));
        if (templateDoc != null)
        {
          if (templateDoc.sDocument.ToLower().EndsWith("xsl"))
          {
            string xslHtml;
            (xslHtml, previewXmlInfo) = this.FillXslTemplate(printModel, templateDoc);
            input = input.Replace(key, xslHtml);
          }
          else if (templateDoc.sDocumentContentType.ToLower().StartsWith("image"))
            input = input.Replace(key, "data:" + templateDoc.sDocumentContentType + ";base64," + Convert.ToBase64String(templateDoc.oDocument));
          else
            input = input.Replace(key, Encoding.Default.GetString(templateDoc.oDocument));
        }
      }
    }
    return (input, previewXmlInfo);
  }

  /// <summary>
  /// Preview info comes straight from the model here, unlike the XSL path, which reads it from the
  /// generated XML.
  /// </summary>
  private (string, PrintPreviewXmlInfo) FillHtmTemplate(ObjectsPrintModel printModel, IEnumerable<tDocument> templateDocs)
  {
    PrintPreviewXmlInfo previewXmlInfo = new PrintPreviewXmlInfo()
    {
      DocumentNumber = printModel.DocumentNumber,
      Text = printModel.Text,
      IssuedDate = printModel.IssueDate
    };
    tDocument htmlDoc = templateDocs.FirstOrDefault(d => d.sDocument.ToLower().EndsWith(".htm") || d.sDocument.ToLower().EndsWith(".html"));
    // A template set without an .htm or .html file yields an empty page rather than an error.
    if (htmlDoc == null)
      return (string.Empty, previewXmlInfo);
    // The logo is embedded only when a file named logo.png with an image content type exists;
    // GetHtml exposes it as the CompanyLogo data key.
    tDocument logoDoc = templateDocs.FirstOrDefault(d => d.sDocument.ToLower() == "logo.png" && d.sDocumentContentType.ToLower().StartsWith("image"));
    string logoHtml = string.Empty;
    if (logoDoc != null)
      logoHtml = $"<image src=\"data:{logoDoc.sDocumentContentType};base64,{Convert.ToBase64String(logoDoc.oDocument)}\" alt=\"Company Logo\" />";
    HtmlTemplate htmlTemplate = new HtmlTemplate(htmlDoc.oDocument);
      string html = this.GetHtml(htmlTemplate, printModel, logoHtml);
      return (html, previewXmlInfo);
  }

  /// <summary>
  /// Runs the template's XSL over XML generated for the print model and returns the output as an
  /// HTML fragment, together with the number and text read from that XML.
  /// </summary>
  private (string, PrintPreviewXmlInfo) FillXslTemplate(
    ObjectsPrintModel printModel,
    tDocument xslTemplate)
  {
    string outerXml = this.GetXmlData(printModel).OuterXml;
    // The template bytes are read as UTF-16; a leading byte-order mark decoded as a character is
    // removed so the text starts with the XML itself.
    string xsl = Encoding.Unicode.GetString(xslTemplate.oDocument);
    string preamble = Encoding.Unicode.GetString(Encoding.Unicode.GetPreamble());
    if (xsl.StartsWith(preamble))
      xsl = xsl.Remove(0, preamble.Length);
    XDocument xdocument = XDocument.Parse(outerXml);
    PrintPreviewXmlInfo printPreviewXmlInfo = new PrintPreviewXmlInfo();
    // The first element named "number" or "text" at any depth, compared case-insensitively,
    // supplies the preview fields; a missing element leaves the field unset.
    XElement numberElement = xdocument.Descendants().Where(x => x.Name.LocalName.ToLower() == "number").FirstOrDefault();
    if (numberElement != null)
      printPreviewXmlInfo.DocumentNumber = numberElement.Value;
    XElement textElement = xdocument.Descendants().Where(x => x.Name.LocalName.ToLower() == "text").FirstOrDefault();
    if (textElement != null)
      printPreviewXmlInfo.Text = textElement.Value;
    printPreviewXmlInfo.IssuedDate = printModel.IssueDate;
    StringBuilder stringBuilder = new StringBuilder();
    using (StringReader input = new StringReader(xsl))
    {
      using (XmlReader reader = XmlReader.Create((TextReader) input))
      {
        XslCompiledTransform compiledTransform = new XslCompiledTransform();
        // Scripts and the document() function are disabled and no resolver is given, so the
        // stylesheet cannot run embedded code or load external resources.
        XsltSettings settings = new XsltSettings()
        {
          EnableScript = false,
          EnableDocumentFunction = false
        };
        compiledTransform.Load(reader, settings, (XmlResolver) null);
        using (XmlReader node = xdocument.CreateReader())
        {
          // Fragment conformance allows output with several top-level elements or bare text, which
          // is normal for HTML pasted into a larger page.
          XmlWriterSettings xmlWriterSettings = new XmlWriterSettings()
          {
            ConformanceLevel = ConformanceLevel.Fragment
          };
          using (XmlWriter results = XmlWriter.Create(stringBuilder, xmlWriterSettings))
            compiledTransform.Transform(node, results);
        }
      }
    }
      return (stringBuilder.ToString(), printPreviewXmlInfo);
  }

  private XmlDocument GetXmlData(ObjectsPrintModel printModel)
  {
    XmlDocument doc = new XmlDocument();
    // The declaration is inserted while the document has no root yet, so it becomes the first
    // child and the root built by the template method follows it.
    XmlDeclaration declaration = doc.CreateXmlDeclaration("1.0", "UTF-16", (string) null);
    XmlElement documentElement = doc.DocumentElement;
    doc.InsertBefore((XmlNode) declaration, (XmlNode) documentElement);
    switch (printModel.PrintReportTemplateType)
    {
      case ObjectsPrintModel.PrintTemplateType.General:
        this.CreateXmlForGeneralTemplate(doc, printModel);
        break;
      case ObjectsPrintModel.PrintTemplateType.TransferInnerSummary:
      case ObjectsPrintModel.PrintTemplateType.TransferInner:
      case ObjectsPrintModel.PrintTemplateType.ReturnInner:
      case ObjectsPrintModel.PrintTemplateType.TransferOuter:
        this.CreateXmlForTransferTemplate(doc, printModel);
        break;
      default:
        // Template types outside these two groups, such as asset labels, are rejected because they
        // have no XML shape here.
        throw new Exception($"Unknown print report template type {printModel.PrintReportTemplateType}");
    }
    return doc;
  }

  /// <summary>
  /// Builds root/report with number, transfer date, issue date (both short-date text in the current
  /// culture), user, optional text, the device tree for the selected nodes, and originator and
  /// receiver sections.
  /// </summary>
  private void CreateXmlForTransferTemplate(XmlDocument doc, ObjectsPrintModel printModel)
  {
    XmlElement rootElement = doc.CreateElement("root");
    doc.AppendChild((XmlNode) rootElement);
    XmlElement reportElement = doc.CreateElement("report");
    rootElement.AppendChild((XmlNode) reportElement);
    XmlElement numberElement = doc.CreateElement("number");
    numberElement.InnerText = printModel.DocumentNumber;
    reportElement.AppendChild((XmlNode) numberElement);
    XmlElement transferDateElement = doc.CreateElement("transferdate");
    transferDateElement.InnerText = printModel.TransferDate.ToString("d");
    reportElement.AppendChild((XmlNode) transferDateElement);
    XmlElement dateElement = doc.CreateElement("date");
    dateElement.InnerText = printModel.IssueDate.ToString("d");
    reportElement.AppendChild((XmlNode) dateElement);
    XmlElement userElement = doc.CreateElement("user");
    userElement.InnerText = printModel.PersonName;
    reportElement.AppendChild((XmlNode) userElement);
    // The text element is added only for non-blank text, so a stylesheet testing for its presence
    // sees whitespace-only text as absent.
    if (printModel.Text != null && printModel.Text.Trim().Length > 0)
    {
      XmlElement textElement = doc.CreateElement("text");
      textElement.InnerText = printModel.Text;
      reportElement.AppendChild((XmlNode) textElement);
    }
    int allFlags = 0;
    // Selected flags are OR-ed into one bit mask for the tree query; an empty list gives 0.
    foreach (ObjectsPrintModel.Flag flag in printModel.FlagList)
    {
      int flagValue = Convert.ToInt32(flag);
      allFlags |= flagValue;
    }
    string nodeIds = string.Join(",", new string[] { printModel.NodeIds });
    XmlNode selectSingleNode = this.GetXmlNodeTreeData(nodeIds, allFlags, ObjectsPrintModel.PrintTemplateRootNodeType.Device, printModel.PersonId).SelectSingleNode("device");
    XmlNode importedNode = doc.ImportNode(selectSingleNode, true);
    reportElement.AppendChild(importedNode);
    // Masking with -17 clears the bit worth 16 from the mask, so originator and receiver data are
    // fetched without it while the device tree above used it.
    int flags = allFlags & -17;
    XmlElement parentEl1 = doc.CreateElement("originator");
    reportElement.AppendChild((XmlNode) parentEl1);
    // External transfers describe both parties by organization address lines; internal ones by
    // person data.
    if (printModel.PrintReportTemplateType == ObjectsPrintModel.PrintTemplateType.TransferOuter)
      this.CreateXmlAddress(doc, parentEl1, printModel.HandingOverOrganization.Location);
    else
      this.CreateXmlPerson(doc, parentEl1, printModel.HandingOverUser, flags, printModel.PersonId);
    XmlElement parentEl2 = doc.CreateElement("receiver");
    reportElement.AppendChild((XmlNode) parentEl2);
    if (printModel.PrintReportTemplateType == ObjectsPrintModel.PrintTemplateType.TransferOuter)
      this.CreateXmlAddress(doc, parentEl2, printModel.RecipientOrganization.Location);
    else
      this.CreateXmlPerson(doc, parentEl2, printModel.RecipientUser, flags, printModel.PersonId);
  }

  private void CreateXmlForGeneralTemplate(XmlDocument doc, ObjectsPrintModel printModel)
  {
    string xpath = "report";
    int allFlags = 0;
    foreach (ObjectsPrintModel.Flag flag in printModel.FlagList)
    {
      int flagValue = Convert.ToInt32(flag);
      allFlags |= flagValue;
    }
    string nodeIds = string.Join(",", new string[] { printModel.NodeIds });
    XmlNode selectSingleNode = this.GetXmlNodeTreeData(nodeIds, allFlags, ObjectsPrintModel.PrintTemplateRootNodeType.Report, printModel.PersonId).SelectSingleNode(xpath);
    XmlNode node = doc.ImportNode(selectSingleNode, true);
    doc.AppendChild(node);
  }

  /// <summary>
  /// The node type only picks the root clause passed to the repository; None leaves it empty. The
  /// viewer's node-rights setting and asset roles are resolved here and passed along with the ids.
  /// </summary>
  private XmlDocument GetXmlNodeTreeData(string nodeIds, int flags, ObjectsPrintModel.PrintTemplateRootNodeType nodeType, int personId)
  {
    string rootClause = string.Empty;
    switch (nodeType)
    {
      case ObjectsPrintModel.PrintTemplateRootNodeType.Device:
        rootClause = ", root('device')";
        break;
      case ObjectsPrintModel.PrintTemplateRootNodeType.Report:
        rootClause = ", root('report')";
        break;
    }
    bool userNodeRights = this.objectRightService.UsingNodeRights();
    bool globalRole = this.personRightsService.HaveGlobalRole(personId, Mimerex.API.Common.PersonRights.GlobalRoles.AssetAdministrators, true);
    bool managementRole = this.personRightsService.HaveAnyAssetManagementRole(personId, true);
    return this.objectPrintRepository.GetXmlNodeTreeData(nodeIds, flags, rootClause, userNodeRights, globalRole, managementRole, personId);
  }

  private void CreateXmlPerson(
    XmlDocument doc,
    XmlElement parentEl,
    PrintTemplateTransferObject obj,
    int flags,
    int personId)
  {
    // Users known to the database have a positive ObjectId and get their node tree; otherwise the
    // name, personal number and location are turned into a comparable "node" element.
    XmlDocument data = (XmlDocument) null;
    if (obj.ObjectId > 0)
      data = this.GetXmlNodeTreeData(obj.ObjectId.ToString(), flags, ObjectsPrintModel.PrintTemplateRootNodeType.None, personId);
    else
      data = this.GetXmlNonDbUserData(obj.Name, obj.PersonalNumber, obj.Location);
    XmlNode selectSingleNode = data.SelectSingleNode("node");
    XmlNode node = doc.ImportNode(selectSingleNode, true);
    parentEl.AppendChild(node);
    // A place element with the raw location is always added after the node, even when the location
    // is null.
    XmlElement element = doc.CreateElement("place");
    element.InnerText = obj.Location;
    parentEl.AppendChild((XmlNode) element);
  }

  private void CreateXmlAddress(XmlDocument doc, XmlElement parentEl, string location)
  {
    if (location == null)
      return;
    // Each ';'-separated part becomes its own address element: "Main St 1;City" gives two
    // elements; a null location adds nothing.
    foreach (string str in location.Split(';'))
    {
      XmlElement element = doc.CreateElement("address");
      element.InnerText = str;
      parentEl.AppendChild((XmlNode) element);
    }
  }

  public XmlDocument GetXmlNonDbUserData(string name, string personalNumber, string location)
  {
    Log.Trace("{Name} {PersonalNumber} {Location}", name, personalNumber, location);
    return this.objectPrintRepository.GetXmlNonDbUserData(name, personalNumber, location);
  }

  public string GetHtml(HtmlTemplate htmlTemplate, ObjectsPrintModel printModel, string logoHtml)
  {
    Log.Trace("{PrintReportTemplateId}", printModel?.PrintReportTemplateId);
    // The id list must pass IdListRegex before any lookup; an empty or malformed list throws
    // ArgumentException.
    if (string.IsNullOrEmpty(printModel.NodeIds) || !ObjectPrintService.IdListRegex.IsMatch(printModel.NodeIds))
      throw new ArgumentException("Invalid NodeId list", "NodeIds");
    Dictionary<string, string> data = printModel.GetData();
    data["CompanyLogo"] = logoHtml;
    int recipientObjectId = printModel.RecipientUser?.ObjectId ?? 0;
    if (recipientObjectId != 0)
    {
      // Every column of the receiver's user row becomes a key such as "Receiver[Name]", matching
      // the bracketed attribute form of ModelRegex; the originator below uses "Originator[...]".
      foreach (KeyValuePair<string, object> keyValuePair in this.GetUserData(recipientObjectId))
        data["Receiver[" + keyValuePair.Key + "]"] = $"{keyValuePair.Value}";
    }
    int originatorObjectId = printModel.HandingOverUser?.ObjectId ?? 0;
    if (originatorObjectId != 0)
    {
      foreach (KeyValuePair<string, object> keyValuePair in this.GetUserData(originatorObjectId))
        data["Originator[" + keyValuePair.Key + "]"] = $"{keyValuePair.Value}";
    }
    List<int> nodeIdList = printModel.NodeIds.ToIntList(',');
    // Summary transfers use the entrusted ids of the first node only; responsible ids are always
    // looked up for the recipient, which is 0 when there is none.
    int firstNodeId = nodeIdList[0];
    IEnumerable<int> objectIds = new List<int>();
    IEnumerable<int> responsibleIds = new List<int>();
    switch (printModel.PrintReportTemplateType)
    {
      case ObjectsPrintModel.PrintTemplateType.TransferInnerSummary:
        objectIds = this.objectPrintRepository.GetEntrustedIds(firstNodeId);
        responsibleIds = this.objectPrintRepository.GetReponsibleIds(recipientObjectId);
        break;
      case ObjectsPrintModel.PrintTemplateType.TransferInner:
      case ObjectsPrintModel.PrintTemplateType.ReturnInner:
        // WithoutChildrenNodes limits the listing to the selected nodes; otherwise their sub nodes
        // are fetched.
        objectIds = printModel.WithoutChildrenNodes ? (IEnumerable<int>) nodeIdList : this.objectPrintRepository.GetSubNodeIds(nodeIdList);
        responsibleIds = this.objectPrintRepository.GetReponsibleIds(recipientObjectId);
        break;
      default:
        objectIds = this.objectPrintRepository.GetSubNodeIds(nodeIdList);
        break;
    }
    // Asset labels skip row filling entirely: one label is generated per object and the labels are
    // joined into a single HTML string.
    if (printModel.PrintReportTemplateType == ObjectsPrintModel.PrintTemplateType.AssetLabel)
    {
      Dictionary<int, string> labels = this.assetLabelService.GenerateLabels(printModel, htmlTemplate.GetHtml(), objectIds, data);
      return this.assetLabelService.JoinLabels(labels, true);
    }
    this.FillNodeData(htmlTemplate, data, objectIds, ObjectPrintService.NodeRegex);
    this.FillNodeData(htmlTemplate, data, responsibleIds, ObjectPrintService.ResponsibleForNodeRegex);
    // Model tokens are filled last, after the object rows, so rows already filled per object are
    // not consumed by the single-value model pass.
    htmlTemplate.RootSegment.FillData(ObjectPrintService.ModelRegex, data);
    StringBuilder stringBuilder = new StringBuilder();
    htmlTemplate.RootSegment.AppendTo(stringBuilder);
    return stringBuilder.ToString();
  }

  /// <summary>
  /// Finds template rows holding tokens of the given kind and fills them once per database row of
  /// the given objects, using the combined regex so model values can appear inside those rows too.
  /// </summary>
  private void FillNodeData(
    HtmlTemplate htmlTemplate,
    Dictionary<string, string> modelData,
    IEnumerable<int> objectsIds,
    Regex regex)
  {
    List<HtmlTemplate.Segment> objectRows = new List<HtmlTemplate.Segment>();
    htmlTemplate.RootSegment.FindObjectRows(objectRows, regex);
    // Returns before querying the database when the template has no such rows or there are no ids
    // to list.
    if (objectRows.Count == 0 || objectsIds == null || !objectsIds.Any())
      return;
    foreach (IDictionary<string, object> idRow in this.objectPrintRepository.GetObjectRows(objectsIds, "p"))
    {
      foreach (HtmlTemplate.Segment segment in objectRows)
        segment.FillData(ObjectPrintService.FullRegex(), modelData, idRow);
    }
  }

  private IDictionary<string, object> GetUserData(int userId)
  {
    return this.objectPrintRepository.GetUserRow(userId, "p");
  }

  /// <summary>
  /// 72 points per inch over 25.4 mm per inch, truncated: 210 mm gives 210 * 72 / 25.4 = 595.27,
  /// stored as 595.
  /// </summary>
  private int MilimetersToPoints(int mm) => (int) ((double) mm * 72.0 / 25.4);

  /// <summary>
  /// Splits the joined label HTML into one entry per node and stores each with its own PDF; nothing
  /// is saved when no label is found.
  /// </summary>
  public void SaveAssetLabelsHtmlToDb(GeneratePdfModel model, int personId)
  {
    Dictionary<int, string> dictionary = this.assetLabelService.SeparateLabels(model.Html);
    if (dictionary.Count <= 0)
      return;
    this.objectPrintRepository.SaveLabels(dictionary.Select(label => new AssetLabelModel()
    {
      NodeId = label.Key,
      PrintTemplateId = model.PrintTemplateId,
      Html = label.Value,
      AssetLabelName = $"AssetLabel-{label.Key}.pdf",
      PdfFile = this.HtmlToPdfConverter(new GeneratePdfModel()
      {
        ObjectIds = label.Key.ToString(),
        Html = label.Value,
        GenerateNewDocument = false,
        PageSettings = model.PageSettings
      })
    }), model.OverwriteLabels, personId);
  }

  /// <summary>
  /// Removes personal-monitor ids from a comma-separated list and returns the rest in their
  /// first-seen order; Except also drops duplicates, so "1,1,2,3" with monitor 2 gives "1,3".
  /// Throws when nothing is left.
  /// </summary>
  private string FilterPersonalMonitors(string objectIds)
  {
    List<int> idList = objectIds.ToIntList(',');
    IEnumerable<int> personalMonitors = this.objectService.GetPersonalMonitors(objectIds);
    IEnumerable<int> source = idList.Except(personalMonitors);
    if (!source.Any())
      throw new InvalidOperationException(LocalizationResources.PrintErrorPersonalMonitors);
    return string.Join(",", source);
  }

  /// <summary>
  /// Checks whether each selected node has code data, using the barcode source property only for
  /// barcode labels.
  /// </summary>
  public Task<ObjectsPrintModel.CheckRequiredResult> CheckRequired(ObjectsPrintModel model)
  {
    List<int> idList = model.NodeIds.ToIntList(',');
    Dictionary<int, string> dictionary = this.objectPrintRepository.GetAssetCodeData(idList, model.AssetLabelCodeTypeId == (byte) ObjectsPrintModel.AssetCodeType.Barcode ? model.BarcodeSourcePropertyKindId : null).ToDictionary(x => x.NodeId, x => x.Data);
    // An empty result counts as AllMissing because All is true on an empty set; any null value
    // among non-null ones gives SomeMissing.
    return Task.FromResult(dictionary.All(x => x.Value == null) ? ObjectsPrintModel.CheckRequiredResult.AllMissing : (dictionary.Any(x => x.Value == null) ? ObjectsPrintModel.CheckRequiredResult.SomeMissing : ObjectsPrintModel.CheckRequiredResult.AllPresent));
  }
}
