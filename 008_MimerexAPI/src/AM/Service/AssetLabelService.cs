/*
 * Builds printable HTML asset labels from one template and converts between per-node label
 * documents and a single combined document. For each node that has code data, a deep clone of the
 * parsed template gets its marked img placeholder replaced by a QR code or Code 128 barcode SVG,
 * and its text variables substituted. If a row already holds AssetLabelHtml and OverwriteLabels is
 * off, that HTML is returned unchanged. JoinLabels puts each label's body into a page-breaking
 * div, optionally tagged with data-id; SeparateLabels splits such divs back into full documents
 * keyed by node id.
 */
using ZXing;
using ZXing.Common;

using AngleSharp;
using AngleSharp.Dom;
using AngleSharp.Io;
using AngleSharp.Html.Dom;

using QRCoder;

using Mimerex.API.AM.Model.Print;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Service;

using System.Drawing;

namespace Mimerex.API.AM.Service;

internal class AssetLabelService : ServiceBase, IAssetLabelService
{
  private readonly IObjectPrintRepository objectPrintRepository;

  private const string DataIdAttribute = "data-id";

  public AssetLabelService(IObjectPrintRepository objectPrintRepository)
  {
    this.objectPrintRepository = objectPrintRepository;
  }


  public Dictionary<int, string> GenerateLabels(ObjectsPrintModel model, string htmlTemplate, IEnumerable<int> nodeIds, Dictionary<string, string> modelData)
  {
    // The barcode source property kind is passed only for barcode labels; QR labels pass null.
    var codeDataRows = this.objectPrintRepository.GetAssetCodeData(nodeIds, model.AssetLabelCodeTypeId == (int)ObjectsPrintModel.AssetCodeType.Barcode ? model.BarcodeSourcePropertyKindId : null);
    var codeDataDict = codeDataRows.ToDictionary(x => x.NodeId, x => x.Data);
    codeDataDict = codeDataDict.Where(x => x.Value != null).ToDictionary(x => x.Key, x => x.Value)!;

    nodeIds = nodeIds.Where(id => codeDataDict.ContainsKey(id)).ToList();
    var objectValuesRows = this.objectPrintRepository.GetObjectRows(nodeIds, "p");

    // The template is parsed once; each label is built on a deep clone of its root, so edits for
    // one node never reach another.
    var doc = BrowsingContext.New(Configuration.Default).OpenAsync(req => req.Content(htmlTemplate)).GetAwaiter().GetResult();
    var docCloned = doc.DocumentElement;
    var resultDict = new Dictionary<int, string>();

    foreach (var objectValues in objectValuesRows)
    {
      if (!objectValues.TryGetValue("NodeId", out var nodeId) || nodeId == null) continue;

      var nodeIdValue = (int)nodeId;

      if (!model.OverwriteLabels && objectValues.TryGetValue("AssetLabelHtml", out var generatedLabelValue) && generatedLabelValue != null)
      {
        // Add throws if two rows carry the same NodeId.
        resultDict.Add(nodeIdValue, generatedLabelValue.ToString()!);
        continue;
      }

      var clone = (docCloned.Clone(true) as IElement)!;
      var body = clone.QuerySelector("body");
      if (body == null) continue;

      body.SetAttribute("style", "margin: 0");

      // AssetLabelCodeTypeId must be set here, or .Value throws; the original doc is passed only
      // to create new nodes.
      GenerateAssetCode((ObjectsPrintModel.AssetCodeType)model.AssetLabelCodeTypeId!.Value, nodeIdValue, codeDataDict, doc, body);

      ReplaceVariables(doc, body, objectValues, modelData);

      resultDict.Add(nodeIdValue, clone.OuterHtml);
    }
    return resultDict;
  }

  private static void ReplaceVariables(IDocument doc, IElement body, IDictionary<string, object?> objectValues, Dictionary<string, string> modelData)
  {
    // Depth-first walk with an explicit stack; each child list is copied with ToList because
    // replacing a text node changes ChildNodes during iteration.
    var stack = new Stack<AngleSharp.Dom.INode>();
    stack.Push(body);
    while (stack.Count > 0)
    {
      foreach (var node in stack.Pop().ChildNodes.ToList())
      {
        if (node.NodeType == AngleSharp.Dom.NodeType.Text)
        {
          // Only text nodes are processed, so variables inside attributes stay as written; a node
          // is swapped only when the call reports a replacement.
          if (HtmlTemplate.ReplaceVariables(node.Text(), ObjectPrintService.FullRegex(), modelData, objectValues!, false, out string outValue, out bool _))
          {
            var newNode = doc.CreateTextNode(outValue);
            node.ReplaceWith(newNode);
          }
        }
        else
        {
          stack.Push(node);
        }
      }
    }
  }


  private static void GenerateAssetCode(
    ObjectsPrintModel.AssetCodeType codeType,
    int nodeId,
    Dictionary<int, string> codeDataDict,
    IDocument doc,
    IElement body)
  {
    // The placeholder is an img whose alt or id is the literal [$AssetCode$]; only the first match
    // is replaced, and without one the label keeps no code.
    var card = body.QuerySelector("img[alt='[$AssetCode$]'], img[id='[$AssetCode$]']");
    if (card == null) return;

    if (!codeDataDict.TryGetValue(nodeId, out string? data)) return;
    if (data == null) return;

    // Both attributes must parse as plain integers, e.g. width="150" height="50"; a value like
    // "150px" makes this throw.
    if (!int.TryParse(card.GetAttribute("width"), out int codeWidth) ||
        !int.TryParse(card.GetAttribute("height"), out int codeHeight))
      throw new Exception("Code area has no 'width' or 'height' attributes specified.");

    string svg = "";

    if (codeType == ObjectsPrintModel.AssetCodeType.QrCode)
    {
      using QRCodeData qrCodeData = QRCodeGenerator.GenerateQrCode(data, QRCodeGenerator.ECCLevel.Q);
      using SvgQRCode qrCode = new SvgQRCode(qrCodeData);
      svg = qrCode.GetGraphic(new Size(codeWidth, codeHeight));
    }
    else
    {
      BarcodeWriterSvg writer = new()
      {
        Format = BarcodeFormat.CODE_128,
        Options = new EncodingOptions
        {
          Width = 1,
          Height = codeHeight,
          Margin = 0,
          PureBarcode = true
        }
      };
      svg = writer.Write(data).Content;
    }

    var div = doc.CreateElement("div");
    div.InnerHtml = svg;

    // The SVG markup is parsed through a throwaway div to get its root element; if none results,
    // the placeholder img is left as it was.
    var svgEl = div.FirstElementChild;
    if (svgEl == null)
    {
      return;
    }
    svgEl.SetAttribute("width", $"{codeWidth}");
    svgEl.SetAttribute("height", $"{codeHeight}");
    if (codeType == ObjectsPrintModel.AssetCodeType.Barcode)
    {
      svgEl.SetAttribute("preserveAspectRatio", "none");
    }

    card.Replace(svgEl);
  }

  /// <summary>
  /// Separates joined labels. Uses Angle sharp parser that ensures that the html structure
  /// of the generated labels will be correct.
  /// </summary>
  public Dictionary<int, string> SeparateLabels(string htmlPreview)
  {
    var doc = BrowsingContext.New(Configuration.Default).OpenAsync(req => req.Content(htmlPreview)).GetAwaiter().GetResult();

    // Only direct body children with a data-id count, which is the shape JoinLabels produces for
    // newly generated labels.
    var labels = doc.QuerySelectorAll("body>div[" + DataIdAttribute + "]");
    if (labels == null || labels.Length == 0) return new Dictionary<int, string>();

    // The whole html element, head included, serves as the shell cloned for every label.
    IElement? htmlTemplate = doc.QuerySelector("html");
    if (htmlTemplate == null) return new Dictionary<int, string>();

    Dictionary<int, string> result = new Dictionary<int, string>();

    foreach (var label in labels.ToList())
    {
      // Divs with a non-numeric data-id are skipped; a repeated id makes Add throw.
      if (int.TryParse(label.GetAttribute(DataIdAttribute), out int nodeId))
      {
        var labelHtml = (htmlTemplate.Clone(true) as IElement)!;
        var body = labelHtml.QuerySelector("body");

        if (body != null)
        {
          body.InnerHtml = "";
          foreach (var child in label.ChildNodes.ToList())
          {
            body.AppendChild(child);
          }
          result.Add(nodeId, labelHtml.OuterHtml);
        }
      }
    }

    return result;
  }


  public string JoinLabels(Dictionary<int, string> labelDict, bool isNewlyGeneratedLabels)
  {
    if (labelDict.Count == 0) throw new ArgumentException("The labels dict contains no items");

    var browsingContext = BrowsingContext.New(Configuration.Default);

    // The first label supplies the head and root element for the combined document; its body is
    // emptied next.
    var doc = (BrowsingContextExtensions.OpenAsync(browsingContext, req => req.Content(labelDict.First().Value)).GetAwaiter().GetResult().Clone(true) as IDocument)!;
    if (doc == null) throw new Exception("Error creating main html document");
    if (doc.Body == null) throw new Exception("Error getting main body tag");

    doc.Body.InnerHtml = "";

    foreach (var row in labelDict)
    {
      var labelDoc = BrowsingContextExtensions.OpenAsync(browsingContext, req => req.Content(row.Value)).GetAwaiter().GetResult();

      if (labelDoc == null) continue;
      var body = labelDoc.Body;
      if (body == null) continue;

      var wrapDiv = doc.CreateElement("div");
      // The page break after each wrapper puts every label on its own printed page.
      wrapDiv.SetAttribute("style", "page-break-after: always");

      if (isNewlyGeneratedLabels) wrapDiv.SetAttribute(DataIdAttribute, $"{row.Key}");

      // Children are copied with ToList because AppendChild moves each node out of the label's
      // body.
      foreach (var node in body.ChildNodes.ToList())
      {
        wrapDiv.AppendChild(node);
      }

      doc.Body.AppendChild(wrapDiv);
    }

    return doc.DocumentElement.OuterHtml;
  }
}
