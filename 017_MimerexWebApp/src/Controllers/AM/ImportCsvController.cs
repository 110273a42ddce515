/*
 * Runs a CSV import of objects as a series of HTTP actions. An upload stores the file and returns
 * its directory id, and SetUp renders the settings dialog. LoadPreview counts the file's lines,
 * then either checks a small file at once and returns a grid preview, or caches an ImportCSVModel
 * for a background check. Import, ConfirmImport and Progress work on the ImportCSVModel cached
 * under GetCacheId(importGuid) and fail with an error when none is there. A per-person
 * "ImportCsvFileGuid" entry records the import last started, and Finish removes both entries.
 */
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Exceptions;
using Mimerex.WebApp.Models.ImportCSV;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.ViewModels.AM;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Mimerex.WebApp.Controllers.AM
{
    /// <summary>
    /// Only the asset manager and asset administrator roles with the AM module combination reach
    /// these actions.
    /// </summary>
    [AccessAuthorize(Roles = "AssetManager, AssetAdministrator",
        RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
    public class ImportCsvController : Infrastructure.Controller
    {
        private readonly ITemporaryDocumentsStore temporaryDocumentsStore;
        private readonly ICsvImportService csvImportService;

        public ImportCsvController(ICsvImportService csvImportService, ITemporaryDocumentsStore temporaryDocumentsStore) : base("", AppIds.AM)
        {
            this.csvImportService = csvImportService;
            this.temporaryDocumentsStore = temporaryDocumentsStore;
        }

        [HttpPost]
        public ActionResult Upload(IFormFile fileUploadInput)
        {
            var id = csvImportService.UploadFile(fileUploadInput);
            return Json(id);
        }

        [HttpPost]
        public ActionResult ReloadSettings(System.Guid directoryId, string separator)
        {
            // Builds the settings again for a newly chosen separator, with no parent object. The
            // key fields JSON is deserialized into an untyped object so the reply carries it as a
            // structure rather than as a quoted JSON string.
            SetUpImportModel model = SetUpImportModel.GetOrCreate(directoryId, null, separator);
            var fieldsToReturn = JsonConvert.DeserializeObject(model.AvailableKeyFieldsJson);
            return Json(new
            {
                fieldsToFind = fieldsToReturn,
                RequireObjectClass = model.RequireObjectClass
            });
        }

        public ActionResult SetUp(System.Guid directoryId, int? parentObjectId, int? ticketId)
        {
            // A person who is not an AM admin needs Create rights on the parent node. When no
            // parent id is given, node 0 is checked.
            if (!PersonPrincipal.CurrentPerson.IsAMAdmin() && !PersonPrincipal.CurrentPerson.HaveNodeRights(parentObjectId.GetValueOrDefault(), Models.Database.tPerson.NodeRights.Create))
            {
                return new StatusCodeResult(403);
            }
            if (CacheUtil.TryGetCachedDictionaryItem("ImportCsvFileGuid", PersonPrincipal.CurrentPersonId, out System.Guid directoryIdCached))
            {
                //pokud je v cache idslozky pro natazeni jine než je momentálně vygenerovano tak smazat info identifikatoru importu
                if (directoryIdCached != directoryId)
                {
                    // Drops the per-person marker and the cached ImportCSVModel of the earlier
                    // import, so its state is not left in the cache next to the new one.
                    CacheUtil.RemoveCachedDictionaryItem<int, System.Guid>("ImportCsvFileGuid", PersonPrincipal.CurrentPersonId, System.TimeSpan.FromDays(1));
                    CacheUtil.RemoveItem(ImportCSVModel.GetCacheId(directoryIdCached));
                }
            }

            // The separator is passed as null here, unlike in ReloadSettings, which passes the one
            // the user picked.
            SetUpImportModel importCSVSetUpModel = SetUpImportModel.GetOrCreate(directoryId, parentObjectId, null, ticketId);

            ViewBag.HelpUrl = Help.GetUrl("ui/objects/import-csv");

            return PartialView("~/Views/AM/ImportCsv/_ImportCsv.cshtml", importCSVSetUpModel);
        }

        [HttpPost]
        public ActionResult LoadPreview(SetUpImportModel model)
        {
            // An empty import guid is rejected along with a null model, since it cannot address a
            // store directory.
            if (model == null || model.ImportGuid == System.Guid.Empty)
            {
                return Json(new { success = false, message = "Invalid model or directory ID." });
            }

            Dictionary<System.Guid, StreamedDocument> tempDocuments = temporaryDocumentsStore.GetFiles(model.ImportGuid);
            
            if (tempDocuments.Count <= 0)
            {
                return Json(new { success = false, message = "No files found in the temporary store." });
            }
            try
            {
                // The counter starts at 1 and rises once per line with fields. A file of 499 such
                // lines ends at 500 and is previewed inline, while 500 lines end at 501 and take
                // the background path.
                int lineCounter = 1;
                // Only the first document in the directory is read.
                var firstValue = tempDocuments.FirstOrDefault();
                using (CsvReader csvReader = new CsvReader(firstValue.Value.GetStream(), Encoding.UTF8))
                {
                    try
                    {
                        csvReader.Separator = model.Separator;
                        string[] fields;
                        while ((fields = csvReader.GetCsvLine()) is not null)
                        {
                            if (fields.Length > 0)
                            {
                                lineCounter++;
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // Any reader failure becomes an ArgumentException with no message of its
                        // own. The outer catch reports that exception's Message, not the reader's.
                        throw new System.ArgumentException(null, ex);
                    }
                }

                //pokud je posilany soubor vetsi nez 500 radku tak spoustet kontrolu na pozadi s progress barem a 
                //umoznit uzivateli cestu zpet do aplikace
                if (lineCounter > 500)
                {
                    // Large file: the settings are saved to the profile, and a model is cached for
                    // a day. Import with largeAmount then runs the check on that cached model.
                    csvImportService.SaveSettingsToProfile(model);

                    // An existing cached model is kept only if it already has a RecordId.
                    // Otherwise it is replaced by a new one built from these settings.
                    if (!CacheUtil.TryGetFromCache(ImportCSVModel.GetCacheId(model.ImportGuid), out ImportCSVModel importCSVModel) || importCSVModel.RecordId == 0)
                    {
                        var importModelToCache = new ImportCSVModel(model);
                        CacheUtil.UpdateOrCreateItem(ImportCSVModel.GetCacheId(importModelToCache.importSettings.ImportGuid), importModelToCache, System.TimeSpan.FromDays(1));
                    }

                    return Json(new { Success = true, LargeAmount = true });
                }
                else
                {
                    // Small file: a fresh model is checked right away. It takes over the RecordId
                    // of a cached model for the same guid when it has none of its own.
                    ImportCSVModel csvImportModel = new ImportCSVModel(model);

                    if (csvImportModel.RecordId == 0 && CacheUtil.TryGetFromCache(ImportCSVModel.GetCacheId(model.ImportGuid), out ImportCSVModel importCSVModel) && importCSVModel.RecordId > 0)
                    {
                        csvImportModel.RecordId = importCSVModel.RecordId;
                    }
                    csvImportService.RunCheck(csvImportModel);

                    // A null preview means the check produced no rows. The writer's text is
                    // returned, or a generic message when that text is blank.
                    if (csvImportModel.importProgress.Preview is null)
                    {
                        var content = csvImportModel.importProgress.TextWriter?.GetContent();
                        return Json(new { Success = false, Message = string.IsNullOrWhiteSpace(content) ? Resources.Localization.DocumentCouldNotBeLoaded : content });
                    }

                    // Rows with IsNew count as created and all other rows as updated.
                    var modelForGrid = GridDataResult.GetModelFromObjectPreviewModel(csvImportModel.importProgress.Preview);
                    return Json(new
                    {
                        Success = true,
                        LargeAmount = false,
                        Error = csvImportModel.importProgress.Error ? csvImportModel.importProgress.TextWriter.GetContent() : null,
                        CreatedAmount = csvImportModel.importProgress.Preview.Count(x => x.IsNew),
                        UpdatedAmount = csvImportModel.importProgress.Preview.Count(x => !x.IsNew),
                        GridData = modelForGrid,
                        RecordId = csvImportModel.RecordId
                    });
                }
            }
            catch (System.Exception ex)
            {
                // Every failure, including wrapped reading errors, becomes a JSON reply with
                // success false.
                return Json(new { success = false, message = ex.Message ?? "" });
            }

        }

        public ActionResult Import(System.Guid importGuid, bool largeAmount, bool copyRelations, int? copyRelationsFromId, int? parentObjectId)
        {
            if (!CacheUtil.TryGetFromCache(ImportCSVModel.GetCacheId(importGuid), out ImportCSVModel importCSVModel))
            {
                throw new ImportCsvException(Resources.Localization.ImportFailedTryAgain);
            }

            // Without configuration management, relation copying is switched off whatever the
            // client sent.
            if (!ActivationHelper.IsConfigurationManagementActivated)
            {
                copyRelations = false;
                copyRelationsFromId = null;
            }

            importCSVModel.importSettings.CopyRelations = copyRelations;
            importCSVModel.importSettings.CopyRelationsFromId = copyRelationsFromId;
            importCSVModel.importSettings.ParentObjectId = parentObjectId;

            // Remembers this import for the person for one day, so that SetUp can detect a
            // different directory later and clear this one.
            CacheUtil.UpdateOrCreateCachedDictionaryItem("ImportCsvFileGuid", PersonPrincipal.CurrentPersonId, importGuid, System.TimeSpan.FromDays(1));
            // With largeAmount only the check runs here, and ConfirmImport later runs the import
            // on the same cached model. Small imports are imported at once.
            if (largeAmount)
            {
                csvImportService.RunCheck(importCSVModel);
            }
            else
            {
                csvImportService.RunImport(importCSVModel);
            }

            return NoContent();
        }

        [HttpPost]
        public ActionResult ConfirmImport(System.Guid importGuid)
        {
            if (!CacheUtil.TryGetFromCache(ImportCSVModel.GetCacheId(importGuid), out ImportCSVModel importCSVModel))
            {
                throw new ImportCsvException(Resources.Localization.ImportFailedTryAgain);
            }
            csvImportService.RunImport(importCSVModel);
            return NoContent();
        }

        public JsonResult Progress(System.Guid importGuid)
        {
            if (!CacheUtil.TryGetFromCache(ImportCSVModel.GetCacheId(importGuid), out ImportCSVModel importCSVModel))
            {
                return Json(new
                {
                    Message = Resources.Localization.ImportFailedTryAgain,
                    is_error = true
                });
            }

            // A RecordId of 0 means there is no record to report progress for yet, so the reply
            // carries Success false.
            if (importCSVModel.RecordId == 0)
            {
                return Json(new
                {
                    Success = false
                });
            }

            var progress = csvImportService.GetImportProgress(importCSVModel);

            return Json(new
            {
                Success = true,
                Content = Global.StringLib.ReplaceNewLinesWithBr(progress.TextWriter.GetContent() + "\r\n " +
                    Resources.Localization.DoYouWantToContinueAndImportOnlyValidRecords),
                import_finished = progress.ImportFinished,
                is_execution_finished = progress.CheckFinished,
                is_error = progress.Error,
                allow_continue = progress.Error && progress.CheckFinished && progress.Percentage > 0,
                progress = progress.Percentage,
                amountOfCreated = progress.CreatedAmount,
                amountOfUpdated = progress.UpdatedAmount,
                createdObjectId = progress.CreatedObjectId
            });
        }

        /// <summary>
        /// Removes the person's marker and the cached model, which ends this import.
        /// </summary>
        public ActionResult Finish(System.Guid importGuid)
        {
            CacheUtil.RemoveCachedDictionaryItem<int, System.Guid>("ImportCsvFileGuid", PersonPrincipal.CurrentPersonId, System.TimeSpan.FromDays(1));
            CacheUtil.RemoveItem(ImportCSVModel.GetCacheId(importGuid));
            return NoContent();
        }

        public Microsoft.AspNetCore.Mvc.FileStreamResult DownloadSampleCsv()
        {
            // Streams a generated example file as a CSV download.
            var stream = csvImportService.GenerateSampleCsv();
            return File(stream, "text/csv", "sample_import.csv");
        }
    }
}
