/*
 * Turns an analyzed invoice into typed line items with filled-in template properties, and
 * separately builds document header data. ProcessFileAsync takes the "Items" entries, asks the
 * assistant service to pick a template item type for each, and drops items left without a type or
 * typed Unknown. It then asks the assistant, in batches of ten, to map each item's invoice fields
 * onto its cloned template properties. Both assistant calls force a function call whose JSON
 * arguments are parsed and written back onto the same InvoiceTemplate objects, so the items are
 * changed in place. LoadDocumentInfo reads the invoice id, date and vendor into an
 * AMDocumentsModel and logs any failure rather than throwing it.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Utils;
using Mimerex.API.AI.Service.Interfaces;
using Azure.AI.DocumentIntelligence;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Mimerex.API.Resources;
using Newtonsoft.Json.Serialization;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;

namespace Mimerex.API.AM.Service
{
  internal class InvoiceProcessorService : ServiceBase, IInvoiceProcessorService
  {
    private readonly IInvoiceProcessorRepository invoiceProcessorRepository;
    private readonly IAssistantService assistantService;
    private readonly IPropertyRepository propertyRepository;
    private readonly ICompanyRepository companyRepository;
    private readonly IAMDocumentService aMDocumentService;

    /// <summary>
    /// Used to deserialize the assistant's function arguments; with NullValueHandling.Ignore, a
    /// JSON null such as "value": null leaves the target property at its default instead of
    /// assigning it.
    /// </summary>
    private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
    {
      NullValueHandling = NullValueHandling.Ignore,
      ContractResolver = new CamelCasePropertyNamesContractResolver()
    };

    /// <summary>
    /// Appended to every allowed-type list so the model has a fallback, and filtered out again in
    /// ProcessFileAsync, so items typed this way are never returned.
    /// </summary>
    private const string UnknownType = "Unknown";

    public InvoiceProcessorService(
      IInvoiceProcessorRepository invoiceProcessorRepository,
      IAssistantService assistantService,
      IPropertyRepository propertyRepository,
      ICompanyRepository companyRepository,
      IAMDocumentService aMDocumentService)
    {
      Log.Trace("InvoiceProcessorService created.");
      this.invoiceProcessorRepository = invoiceProcessorRepository;
      this.assistantService = assistantService;
      this.propertyRepository = propertyRepository;
      this.companyRepository = companyRepository;
      this.aMDocumentService = aMDocumentService;
    }

    public async Task<IEnumerable<InvoiceTemplate>> ProcessFileAsync(AnalyzedDocument document, CancellationToken cancellationToken = default)
    {
      var invoiceItems = new List<InvoiceTemplate>();

      // A missing document or field map gives an empty result instead of an exception.
      if (document?.Fields == null)
        return invoiceItems;

      try
      {
        var items = ExtractInvoiceItemsFromDocument(document);
        if (!items.Any())
          return invoiceItems;

        var classifiedItems = await ClassifyInvoiceItemsAsync(items, cancellationToken);

        // Items the classification never matched keep a null ItemType, because
        // ApplyClassificationResults sets it only on a name and template match; the filter drops
        // those as well as Unknown.
        var itemsToProcess = classifiedItems
            .Where(i => !string.IsNullOrEmpty(i.ItemType) && !string.Equals(i.ItemType?.ToString(), UnknownType, StringComparison.OrdinalIgnoreCase))
            .ToList();

        if (itemsToProcess.Any())
        {
          // Only items that have a type reach this step, and only those have Properties cloned
          // from a template, which PrepareItemProperties needs.
          await ExtractItemPropertiesInBatchesAsync(itemsToProcess, cancellationToken);
        }

        return itemsToProcess;
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Error processing invoice document");
        // Inner failures are already wrapped with the same localized message, so the original
        // exception may sit two levels deep in InnerException.
        throw new Exception(Localization.FileAnalysisFailed, ex);
      }
    }

    public async Task<IEnumerable<InvoiceTemplate>> ClassifyInvoiceItemsAsync(IEnumerable<InvoiceTemplate> items, CancellationToken cancellationToken = default)
    {
      // The setting's text is parsed by ParseBraceCommaList and limits which templates the
      // repository returns.
      string inInvoiceUseForObjectWithProperty = propertyRepository.NewObject_Invoice_UseForObjectWithProperty.Value;

      var templates = await invoiceProcessorRepository.GetInvoiceTemplatesAsync(
        inInvoiceUseForObjectWithProperty.ParseBraceCommaList(),
        cancellationToken);

      // Fresh objects holding only Name and InvoiceProperties are classified, so the caller's
      // items are not changed and any earlier type or properties are not carried over.
      var invoiceItems = items.Select(i => new InvoiceTemplate
      {
        Name = i.Name,
        InvoiceProperties = i.InvoiceProperties
      }).ToList();

      return await ClassifyItemsAsync(invoiceItems, templates, cancellationToken);
    }

    private IEnumerable<InvoiceTemplate> ExtractInvoiceItemsFromDocument(AnalyzedDocument document)
    {
      var invoiceItems = new List<InvoiceTemplate>();

      // Only a list-typed "Items" field is read, and inside it only dictionary entries; anything
      // else yields no items.
      if (!document.Fields.TryGetValue("Items", out var itemsField) ||
          itemsField.FieldType != DocumentFieldType.List)
        return invoiceItems;

      foreach (var item in itemsField.ValueList.Where(i => i.FieldType == DocumentFieldType.Dictionary))
      {
        var dictionary = item.ValueDictionary;

        // An entry needs a non-blank string Description to become an item; the whole field
        // dictionary is kept so that the mapping step can send every field's content to the model.
        if (dictionary.TryGetValue("Description", out var descField) &&
            descField.FieldType == DocumentFieldType.String &&
            !string.IsNullOrWhiteSpace(descField.ValueString))
        {
          invoiceItems.Add(new InvoiceTemplate
          {
            Name = descField.ValueString,
            InvoiceProperties = dictionary
          });
        }
      }

      return invoiceItems;
    }

    private async Task<List<InvoiceTemplate>> ClassifyItemsAsync(
      List<InvoiceTemplate> invoiceItems,
      IEnumerable<InvoiceTemplate> templates,
      CancellationToken cancellationToken)
    {
      // Each name is wrapped in #$ and $# delimiters, so names containing commas stay separable:
      // "USB cable" and "Laptop" become "#$USB cable$#, #$Laptop$#". An empty item list gives an
      // empty string and the early return below.
      var templateName = string.Join(", ", invoiceItems.Select(x => "#$" + x.Name + "$#"));

      if (string.IsNullOrEmpty(templateName))
        return invoiceItems;

      // Build allowed types list from InvoiceTemplate item types, then append "Unknown"
      var sourceTypes = templates.Select(t => t.ItemType)
          .Where(s => !string.IsNullOrWhiteSpace(s))
          .Distinct(StringComparer.OrdinalIgnoreCase)
          .ToArray();

      // With no template types there is nothing to choose from, so the items come back untyped and
      // are later filtered out.
      if (sourceTypes.Length == 0)
        return invoiceItems;

      // Distinct runs again after the concat, so a template type already named "unknown" in any
      // letter case is not listed twice.
      var allowedTypesWithUnknown = sourceTypes
          .Concat(new[] { UnknownType })
          .Distinct(StringComparer.OrdinalIgnoreCase)
          .ToArray();

      var itemTypesJoined = string.Join(", ", allowedTypesWithUnknown);

      string systemPrompt =
          "Classify each invoice item into exactly one of the allowed types. " +
          "Use only allowed types; if none fits, return Unknown. Never return null/empty. " +
          "Keep order. Strip #$ and $# from names.";

      // The exact item count in the message matches minItems and maxItems in the schema, asking
      // for one result per item.
      var userMessage =
          $"ALLOWED TYPES: [{itemTypesJoined}]\n" +
          $"ITEMS: [{templateName}]\n" +
          $"Return classifyMultipleItems(items:[{{name,itemType}}]) with exactly {invoiceItems.Count} entries.";

      // The enum in the schema limits itemType to the allowed types. Results still go through
      // FindMatchingTemplate, so a value outside the list is simply skipped.
      var functions = new[]
      {
            new
            {
                name = "classifyMultipleItems",
                description = "Classify items into one of the allowed types. Use Unknown if no type fits. Do not return null.",
                parameters = new
                {
                    type = "object",
                    additionalProperties = false,
                    properties = new
                    {
                        items = new
                        {
                            type = "array",
                            minItems = invoiceItems.Count,
                            maxItems = invoiceItems.Count,
                            items = new
                            {
                                type = "object",
                                additionalProperties = false,
                                properties = new
                                {
                                    name = new { type = "string" },
                                    itemType = new
                                    {
                                        type = "string",
                                        // allowed include Unknown
                                        @enum = allowedTypesWithUnknown
                                    }
                                },
                                required = new[] { "name", "itemType" }
                            }
                        }
                    },
                    required = new[] { "items" }
                }
            }
        };

      // Forcing the named function makes the response carry function_call arguments, which is the
      // only shape ExtractFunctionArguments reads.
      var functionCall = new
      {
        name = "classifyMultipleItems",
        force = true
      };

      try
      {
        string response = await assistantService.GetGenericResponseJsonAsync(
            userPrompt: templateName,
            systemPrompt: systemPrompt,
            userMessage: userMessage,
            functions: functions,
            functionCall: functionCall);

        // Null arguments, such as when the response has no choices, leave every item untyped
        // without an error.
        string arguments = ExtractFunctionArguments(response);

        if (!string.IsNullOrEmpty(arguments))
        {
          var result = JsonConvert.DeserializeObject<CollectionResponse<InvoiceTemplate>>(arguments, JsonSettings);

          if (result?.Items != null)
          {
            ApplyClassificationResults(invoiceItems, templates, result.Items);
          }
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Error classifying invoice items");
        throw new Exception(Localization.FileAnalysisFailed, ex);
      }

      return invoiceItems;
    }

    /// <summary>
    /// Links each result to an invoice item by name and to a template by type. When names repeat,
    /// every result matches the first item with that name: two "Mouse" items classified as two
    /// "Mouse" results both update the first one, and the second stays untyped and is dropped
    /// later.
    /// </summary>
    private void ApplyClassificationResults(
      List<InvoiceTemplate> invoiceItems,
      IEnumerable<InvoiceTemplate> templates,
      List<InvoiceTemplate> classifiedItems)
    {
      foreach (var classified in classifiedItems)
      {
        var matchedItem = FindMatchingInvoiceItem(invoiceItems, classified.Name);
        if (matchedItem == null) continue;

        var template = FindMatchingTemplate(templates, classified.ItemType);
        // A type with no template is skipped, so the item stays untyped even when the model
        // answered.
        if (template == null) continue;

        matchedItem.ItemType = template.ItemType;
        matchedItem.TemplateId = template.TemplateId;
        // Each item gets its own copies of the template properties, so the values written during
        // mapping do not leak into the shared template objects or into other items of the same
        // type.
        matchedItem.Properties = new List<InvoiceProperty>(template.Properties.Select(CloneProperty));
      }
    }

    private async Task ExtractItemPropertiesInBatchesAsync(List<InvoiceTemplate> items, CancellationToken cancellationToken)
    {
      // The items are sent in sequential calls of at most ten: 23 items give batches of 10, 10 and
      // 3.
      const int batchSize = 10;

      for (int i = 0; i < items.Count; i += batchSize)
      {
        var batch = items.Skip(i).Take(batchSize).ToList();

        foreach (var item in batch)
        {
          // Each item lands in exactly one batch, so Quantity is added only once per item.
          PrepareItemProperties(item);
        }

        string systemPrompt =
            "Map invoiceFields to templateProperties. " +
            "Priority: 1) Use invoiceFields and item name; 2) If missing, fill only widely-known public facts; else null. " +
            "Rules: Dates only from invoice; Quantity from invoice else 1; " +
            "Split composite text and reuse the same source for multiple properties; " +
            "Match propertyName case-insensitively incl. synonyms (CPU~Processor, RAM~Memory, Storage~Disk, DisplaySize~Screen, PN~PartNumber). " +
            "Typical patterns: RAM 8/16/32 GB; Storage 128/256/512 GB/TB; CPU i5/i7/Ryzen + gen; Display 13-17 in; Resolution FHD/QHD/4K; Model/Series/PN. " +
            "Values: Float=number (no units), Date=YYYY-MM-DD (invoice only), Text=concise. " +
            "Output exactly N items (order preserved); each item must mirror templateProperties (same ids/names/order); no extra fields.";

        // The id is the item's index inside this batch (0 to 9), not in the whole list; the
        // results are mapped back through batch[id]. Null field contents are sent as empty
        // strings.
        var simplifiedBatch = batch.Select((item, index) => new
        {
          id = index,
          templateName = item.Name,
          templateProperties = item.Properties.Select(p => new
          {
            id = p.Id,
            propertyName = p.PropertyName,
            dataType = p.DataType
          }),
          invoiceFields = item.InvoiceProperties.ToDictionary(kvp => kvp.Key, kvp => kvp.Value?.Content ?? string.Empty)
        }).ToList();

        string userMessage =
            $"Return mapPropertiesBatch(items:[{{id,properties:[{{id,propertyName,dataType,value}}]}}]) with exactly {batch.Count} items. " +
            $"Use null when unknown. If one text matches multiple properties, fill all.";

        var functions = new[]
        {
            new
            {
                name = "mapPropertiesBatch",
                description = "Map invoice fields to template properties for multiple items. Use null if unknown.",
                parameters = new
                {
                    type = "object",
                    additionalProperties = false,
                    properties = new
                    {
                        items = new
                        {
                            type = "array",
                            minItems = batch.Count,
                            maxItems = batch.Count,
                            items = new
                            {
                                type = "object",
                                additionalProperties = false,
                                properties = new
                                {
                                    id = new { type = "integer" },
                                    properties = new
                                    {
                                        type = "array",
                                        items = new
                                        {
                                            type = "object",
                                            additionalProperties = false,
                                            properties = new
                                            {
                                                id = new { type = "integer" },
                                                propertyName = new { type = "string" },
                                                dataType = new { type = "string" },
                                                value = new { type = new[] { "string", "null" } }
                                            },
                                            required = new[] { "id", "propertyName", "dataType", "value" }
                                        }
                                    }
                                },
                                required = new[] { "id", "properties" }
                            }
                        }
                    },
                    required = new[] { "items" }
                }
            }
        };

        var functionCall = new
        {
          name = "mapPropertiesBatch",
          force = true
        };

        try
        {
          // The serialized batch is sent as the user prompt, while userMessage carries the output
          // contract.
          string jsonInputMultiItem = JsonConvert.SerializeObject(simplifiedBatch);

          string response = await assistantService.GetGenericResponseJsonAsync(
              userPrompt: jsonInputMultiItem,
              systemPrompt: systemPrompt,
              userMessage: userMessage,
              functions: functions,
              functionCall: functionCall);

          string arguments = ExtractFunctionArguments(response);

          if (!string.IsNullOrEmpty(arguments))
          {
            var result = JsonConvert.DeserializeObject<CollectionResponse<InvoiceTemplate>>(arguments, JsonSettings);

            if (result?.Items != null)
            {
              foreach (var mappingResult in result.Items)
              {
                // The result's Id holds the batch index; ids outside the batch are ignored rather
                // than throwing.
                if (mappingResult.Id >= 0 && mappingResult.Id < batch.Count)
                {
                  ApplyPropertyMappings(batch[mappingResult.Id], mappingResult.Properties);
                }
              }
            }
          }
        }
        catch (Exception ex)
        {
          Log.Error(ex, "Error extracting properties for batch of items");
          // A failing batch stops the remaining batches, while items from earlier batches keep
          // their mapped values.
          throw new Exception(Localization.FileAnalysisFailed, ex);
        }
      }
    }

    /// <summary>
    /// Removes any property named exactly "Invoice" and appends a Float Quantity property with Id
    /// -1, which the prompt's rule of using 1 when the invoice gives no quantity relies on.
    /// </summary>
    private void PrepareItemProperties(InvoiceTemplate item)
    {
      item.Properties = item.Properties.Where(x => x.PropertyName != "Invoice").ToList();

      item.Properties.AddRange(new List<InvoiceProperty>()
      {
        new InvoiceProperty
        {
          Id = -1,
          DataType = KindDataType.KindDataTypeIdEnum.Float,
          PropertyName = Localization.Quantity,
        }
      });
    }

    /// <summary>
    /// Matches results to properties by name, ignoring case, not by id, so a renamed or unknown
    /// propertyName is dropped. A sequence property always gets the localized placeholder, whatever
    /// the model returned.
    /// </summary>
    private void ApplyPropertyMappings(InvoiceTemplate item, List<InvoiceProperty> mappings)
    {
      foreach (var mapping in mappings)
      {
        var targetProperty = item.Properties.FirstOrDefault(p => p.PropertyName.Equals(mapping.PropertyName, StringComparison.OrdinalIgnoreCase));
        if (targetProperty == null) continue;

        if (targetProperty.IsSequence)
        {
          targetProperty.TextValue = "<" + Localization.NumericSequence + ">";
        }
        else if (string.IsNullOrEmpty(targetProperty.TextValue) || !string.IsNullOrEmpty(mapping.TextValue))
        {
          // Value is preferred over TextValue, and the literal string "null" in any letter case
          // counts as no value.
          string rawValue = mapping.Value ?? mapping.TextValue;
          if (!string.IsNullOrWhiteSpace(rawValue) && rawValue.Equals("null", StringComparison.OrdinalIgnoreCase))
            rawValue = null;

          // All three typed values are cleared first, so only the slot chosen below holds data
          // afterwards.
          targetProperty.TextValue = null;
          targetProperty.NumberValue = null;
          targetProperty.DateValue = null;

          // Float parsing uses the invariant culture with thousands separators, so "1,299.50"
          // becomes 1299.5. Dates use DateTime.TryParse with the current culture. A value that
          // fails to parse, such as "8 GB" for a Float, is kept as text.
          if (targetProperty.DataType == KindDataType.KindDataTypeIdEnum.Float && double.TryParse(rawValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var numVal))
            targetProperty.NumberValue = numVal;
          else if (targetProperty.DataType == KindDataType.KindDataTypeIdEnum.Date && DateTime.TryParse(rawValue, out var dtVal))
            targetProperty.DateValue = dtVal;
          else
            targetProperty.TextValue = rawValue;
        }
      }
    }

    /// <summary>
    /// Reads choices[0].message.function_call.arguments and returns that JSON text unparsed. When
    /// choices is missing, not an array or empty, the result is null; invalid JSON is thrown
    /// wrapped.
    /// </summary>
    private string ExtractFunctionArguments(string response)
    {
      if (string.IsNullOrEmpty(response))
        return null;

      try
      {
        var choicesToken = (Newtonsoft.Json.Linq.JObject.Parse(response))["choices"];
        if (choicesToken?.Type == JTokenType.Array && choicesToken.Count() > 0)
        {
          return choicesToken[0]?["message"]?["function_call"]?["arguments"]?.ToString();
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Failed to extract function arguments");
        throw new Exception(Localization.FileAnalysisFailed, ex);
      }

      return null;
    }

    private InvoiceTemplate FindMatchingInvoiceItem(List<InvoiceTemplate> items, string itemName)
    {
      // All whitespace is stripped from both sides before the case-insensitive comparison, so "USB
      // - C Cable" matches "USB-C cable".
      string pattern = @"\s+";
      return items.FirstOrDefault(x =>
      {
        var cleanedName = Regex.Replace(x.Name ?? "", pattern, "");
        var cleanedItemName = Regex.Replace(itemName ?? "", pattern, "");
        return cleanedName.Equals(cleanedItemName, StringComparison.OrdinalIgnoreCase);
      });
    }

    private InvoiceTemplate FindMatchingTemplate(IEnumerable<InvoiceTemplate> templates, string typeName)
    {
      // When several templates share a type name, ignoring case, the first in the sequence wins.
      return templates.FirstOrDefault(t => string.Equals(t.ItemType, typeName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Copies each field one by one so that later writes to the value fields touch only the copy.
    /// </summary>
    private InvoiceProperty CloneProperty(InvoiceProperty p) => new InvoiceProperty
    {
      Id = p.Id,
      PropertyName = p.PropertyName,
      DataType = p.DataType,
      TextValue = p.TextValue,
      DateValue = p.DateValue,
      NumberValue = p.NumberValue,
      IsSequence = p.IsSequence,
      ColumnName = p.ColumnName,
      Value = p.Value
    };

    public AMDocumentsModel LoadDocumentInfo(AnalyzedDocument document)
    {
      var result = new AMDocumentsModel();

      try
      {
        // Only the exact lowercase string "invoice" selects type 1. A null document or field map
        // throws here, and the catch below returns the model as filled so far.
        result.Type = document.DocumentType == "invoice" ? 1 : 7;
        // Takes the first of the current person's folders whose Objects flag is set, or 0 when
        // there is none.
        result.DocumentFolder = aMDocumentService.GetDocumentFoldersForCurrentPerson()?.FirstOrDefault(x => x.Objects)?.id ?? 0;

        if (document.Fields.TryGetValue("InvoiceId", out var invoiceIdField) &&
            invoiceIdField.FieldType == DocumentFieldType.String &&
            !string.IsNullOrWhiteSpace(invoiceIdField.ValueString))
        {
          result.ExternalIdNumber = invoiceIdField.ValueString;
          result.Name = invoiceIdField.ValueString;
        }

        if (document.Fields.TryGetValue("InvoiceDate", out var invoiceDateField) &&
            invoiceDateField.FieldType == DocumentFieldType.Date)
        {
          if (invoiceDateField.ValueDate.HasValue)
            result.Issued = invoiceDateField.ValueDate.Value.DateTime;
        }

        if (document.Fields.TryGetValue("VendorName", out var vendorNameField) &&
            vendorNameField.FieldType == DocumentFieldType.String &&
            !string.IsNullOrWhiteSpace(vendorNameField.ValueString))
        {
          var vendorName = vendorNameField.ValueString;

          var matchingCompanies = companyRepository.SuggestCompany(vendorName);
          // The vendor is set only when the suggestion search returns between 1 and 10 companies,
          // and then the first one is used; 12 matches leave Vendor unset.
          if (matchingCompanies.Any() && matchingCompanies.Count() <= 10)
          {
            result.Vendor = matchingCompanies.FirstOrDefault().intCompanyId;
          }
        }

        // Used only when no invoice id gave a name. It builds "I" + vendor + " - " + issue date in
        // yyyy-MM-dd form, and with no issue date the name ends in " - ".
        if (string.IsNullOrWhiteSpace(result.Name) &&
          document.Fields.TryGetValue("VendorName", out var vendorNameField2) &&
            vendorNameField2.FieldType == DocumentFieldType.String &&
            !string.IsNullOrWhiteSpace(vendorNameField2.ValueString))
        {
          result.Name = "I" + vendorNameField2.ValueString + " - " + result.Issued?.ToString("yyyy-MM-dd");
        }
      }
      catch (Exception ex)
      {
        // Errors are logged and swallowed, so callers get a partly filled model instead of an
        // exception.
        Log.Error(ex, "Error loading document info from analyzed document");
      }

      return result;
    }
  }
}
