/*
 * Builds, splits and merges HTML asset labels parsed with AngleSharp. GenerateLabels loads asset
 * code data and object rows from the repository and clones the template's root element once per
 * row. In each clone it swaps a marked img for a QR or CODE_128 SVG and fills template variables
 * in text nodes. JoinLabels merges per-node label documents into one document with one page-break
 * div per label, optionally tagged with data-id. SeparateLabels reverses this by turning each
 * tagged body div back into its own document keyed by node id.
 */
using AngleSharp;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using Mimerex.API.AM.Model.Print;
using Mimerex.API.AM.Repository;
using Mimerex.API.Common.Service.Implementation;
using QRCoder;
using System.Drawing;
using ZXing;
using ZXing.Common;
using ZXing.Rendering;

namespace Mimerex.API.AM.Service.Implementation;

internal class AssetLabelService : ServiceBase, IAssetLabelService
{
  private readonly IObjectPrintRepository objectPrintRepository;

  /// <summary>
  /// Attribute that carries the node id on each page div; JoinLabels writes it and SeparateLabels
  /// reads it.
  /// </summary>
  private const string DataIdAttribute = "data-id";

  public AssetLabelService(IObjectPrintRepository objectPrintRepository)
  {
    this.objectPrintRepository = objectPrintRepository;
  }

  /// <summary>
  /// Returns full label HTML keyed by node id. Nodes without non-null code data are dropped before
  /// rows are fetched, and a stored label is reused unless OverwriteLabels is set.
  /// </summary>
  public Dictionary<int, string> GenerateLabels(ObjectsPrintModel model, string htmlTemplate, IEnumerable<int> nodeIds, Dictionary<string, string> modelData)
  {
    //load asset codes into a dictionary
    var codeData = objectPrintRepository.GetAssetCodeData(nodeIds, model.AssetLabelCodeTypeId == (byte)ObjectsPrintModel.AssetCodeType.Barcode ? model.BarcodeSourcePropertyKindId : null);
    // The barcode source property kind is passed only for barcodes and is null for QR codes.
    // ToDictionary throws if the same NodeId comes back twice.
    var codeDataDict = codeData.ToDictionary(x => x.NodeId, x => x.Data);
    // Null codes are removed so the ContainsKey filter below also excludes them.
    codeDataDict = codeDataDict.Where(x => x.Value != null).ToDictionary(x => x.Key, x => x.Value);

    //filter out node ids that don't have their asset codes generated
    nodeIds = nodeIds.Where(id => codeDataDict.ContainsKey(id)).ToList();

    //get property values for each label
    var dataForAllLabels = objectPrintRepository.GetObjectRows(nodeIds, "p");

    var angleConfig = Configuration.Default;
    var angleContext = BrowsingContext.New(angleConfig);
    // Parses the template from the string and blocks synchronously on the async open.
    var document = angleContext.OpenAsync(req => req.Content(htmlTemplate)).GetAwaiter().GetResult();

    //clone the main element for generating multiple asset labels
    var documentElement = document.DocumentElement;

    var ret = new Dictionary<int, string>();

    //proccess the html for each asset label
    foreach (var rowDict in dataForAllLabels)
    {
      if (!rowDict.TryGetValue("NodeId", out var nodeIdObj) || nodeIdObj == null)
        continue;

      // Direct unboxing cast: a NodeId stored as another numeric type would throw here.
      var nodeId = (int)nodeIdObj;

      if (!model.OverwriteLabels && rowDict.TryGetValue("AssetLabelHtml", out var existingLabelHtmlObj) && existingLabelHtmlObj != null)
      {
        ret.Add(nodeId, existingLabelHtmlObj.ToString()!);
        continue;
      }

      // Deep clone per label so the parsed template stays untouched for the next row.
      var rootClone = (IElement)documentElement.Clone(true);

      var template = rootClone.QuerySelector("body");

      if (template is null)
        continue;

      //document body has to fill the whole window
      template.SetAttribute("style", "margin: 0");

      // The document is used only to create new nodes. The code type cast throws if
      // AssetLabelCodeTypeId is null.
      GenerateAssetCode((ObjectsPrintModel.AssetCodeType)model.AssetLabelCodeTypeId!, nodeId, codeDataDict, document, template);
      ReplaceVariables(document, template, rowDict, modelData);

      // OuterHtml of the html element, so each label keeps the template's head.
      ret.Add(nodeId, rootClone.OuterHtml);
    }

    return ret;
  }

  /// <summary>
  /// Iterative depth-first walk over the body. Only text nodes are rewritten; attributes are left
  /// as they are. Results go in as text nodes, so markup in values is not parsed.
  /// </summary>
  private static void ReplaceVariables(IDocument doc, IElement body, IDictionary<string, object?> objectValues, Dictionary<string, string> modelData)
  {
    var nodes = new Stack<INode>();
    nodes.Push(body);

    while (nodes.Count > 0)
    {
      var node = nodes.Pop();

      //copy child nodes list to prevent exception when modifying the DOM in a foreach loop
      foreach (var subNode in node.ChildNodes.ToList())
      {
        if (subNode.NodeType == NodeType.Text)
        {
          var origText = subNode.Text();

          var replaced = HtmlTemplate.ReplaceVariables(origText, ObjectPrintService.FullRegex(), modelData, objectValues, false, out var outText, out _);

          if (!replaced)
            continue;

          var textNode = doc.CreateTextNode(outText);
          subNode.ReplaceWith(textNode);
        }
        else
        {
          nodes.Push(subNode);
        }
      }
    }
  }

  /// <summary>
  /// Uses the first img whose alt or id is literally [$AssetCode$]. It returns silently if there is
  /// no such img or no code for the node.
  /// </summary>
  private static void GenerateAssetCode(ObjectsPrintModel.AssetCodeType codeType, int nodeId, Dictionary<int, string> codeDataDict, IDocument doc, IElement body)
  {
    var codeElement = body.QuerySelector("img[alt='[$AssetCode$]'], img[id='[$AssetCode$]']");

    if (codeElement is null)
      return;

    if (!codeDataDict.TryGetValue(nodeId, out var assetCode))
      return;

    if (assetCode == null)
      return;

    // Both attributes must be plain integers; for example, width="120px" fails to parse and
    // throws.
    if (!int.TryParse(codeElement.GetAttribute("width"), out var width) || !int.TryParse(codeElement.GetAttribute("height"), out var height))
      throw new Exception("Code area has no 'width' or 'height' attributes specified.");

    string assetCodeImage = "";

    if (codeType == ObjectsPrintModel.AssetCodeType.QrCode)
    {
      using var qrCodeData = QRCodeGenerator.GenerateQrCode(assetCode, QRCodeGenerator.ECCLevel.Q);
      using var qrCode = new SvgQRCode(qrCodeData);
      assetCodeImage = qrCode.GetGraphic(new Size(width, height), false);
    }
    else
    {
      // Width 1 is the narrowest module; the SVG is later stretched to the img size without
      // keeping its aspect ratio.
      BarcodeWriterSvg svgWrite = new()
      {
        Format = BarcodeFormat.CODE_128,
        Options = new EncodingOptions
        {
          Width = 1,
          Height = height,
          Margin = 0,
          PureBarcode = true,
        }
      };
      var writeResult = svgWrite.Write(assetCode);
      assetCodeImage = writeResult.Content;
    }

    var assetCodePlace = doc.CreateElement("div");
    assetCodePlace.InnerHtml = assetCodeImage;
    // Only the first element of the generated markup is kept.
    var codeSvg = assetCodePlace.FirstElementChild;

    if (codeSvg is null)
      return;

    codeSvg.SetAttribute("width", $"{width}");
    codeSvg.SetAttribute("height", $"{height}");

    if (codeType == ObjectsPrintModel.AssetCodeType.Barcode)
      codeSvg.SetAttribute("preserveAspectRatio", "none");

    // The SVG takes the img's place in the body.
    codeElement.Replace(codeSvg);
  }

  /// <summary>
  /// Each direct body div with a numeric data-id becomes its own document, with the preview's head
  /// copied by deep-cloning the html root. Divs with non-numeric ids are skipped, and a duplicate
  /// id throws on Add.
  /// </summary>
  public Dictionary<int, string> SeparateLabels(string htmlPreview)
  {
    var angleConfig = Configuration.Default;
    var angleContext = BrowsingContext.New(angleConfig);
    var document = angleContext.OpenAsync(req => req.Content(htmlPreview)).GetAwaiter().GetResult();

    var labels = document.QuerySelectorAll("body>div[data-id]");

    if (labels is null || labels.Length == 0)
      return [];

    var root = document.QuerySelector("html");

    if (root is null)
      return [];

    var ret = new Dictionary<int, string>();

    foreach (var labelElement in labels.ToList())
    {
      if (!int.TryParse(labelElement.GetAttribute(DataIdAttribute), out var nodeId))
        continue;

      var rootClone = (IElement)root.Clone(true);

      //find body of the clone
      if (rootClone.QuerySelector("body") is not IElement body)
        continue;

      body.InnerHtml = "";

      // AppendChild moves nodes out of the preview document, so the list snapshot is needed while
      // the live collection shrinks.
      foreach (var node in labelElement.ChildNodes.ToList())
      {
        body.AppendChild(node);
      }

      ret.Add(nodeId, rootClone.OuterHtml);
    }

    return ret;
  }

  /// <summary>
  /// The first label's document supplies the head and html element. Its body is cleared, then each
  /// label's body children are wrapped in a div in dictionary enumeration order. Throws on an empty
  /// dictionary.
  /// </summary>
  public string JoinLabels(Dictionary<int, string> labelDict, bool isNewlyGeneratedLabels)
  {
    if (labelDict.Count == 0)
      throw new ArgumentException("The labels dict contains no items");

    //first document is _always_ the template document
    var angleConfig = Configuration.Default;
    var angleContext = BrowsingContext.New(angleConfig);
    var documentTemplate = angleContext.OpenAsync(req => req.Content(labelDict.First().Value)).GetAwaiter().GetResult();

    if (documentTemplate.Clone(true) is not IDocument labelsDocument)
      throw new Exception("Error creating main html document");

    if (labelsDocument.Body is null)
      throw new Exception("Error getting main body tag");

    labelsDocument.Body.InnerHtml = "";

    foreach (var row in labelDict)
    {
      var b = angleContext.OpenAsync(req => req.Content(row.Value)).GetAwaiter().GetResult();

      if (b is null)
        continue;

      if (b.Body is not IHtmlElement body)
        continue;

      var pageDivision = labelsDocument.CreateElement("div");
      // Forces each label onto its own printed page.
      pageDivision.SetAttribute("style", "page-break-after: always");

      if (isNewlyGeneratedLabels)
        pageDivision.SetAttribute(DataIdAttribute, $"{row.Key}");

      foreach (var node in body.ChildNodes.ToList())
        pageDivision.AppendChild(node);

      labelsDocument.Body.AppendChild(pageDivision);
    }

    return labelsDocument.DocumentElement.OuterHtml;
  }
}
