/*
 * Gathers the general asset-management settings into one form model and writes them back. Get
 * fills a new instance from a tblSystemSetting column and from DbProperty values, Validate checks
 * the form against the chosen saving mode, and Save writes everything inside one transaction.
 * AllComputerClasses runs a fresh query each time it is read and uses DefaultComputerClassId to
 * mark the selected entry, so that property should be set before the list is read.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Dapper;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using Db = Mimerex.API.Common.Model.Database;
using Localization = Mimerex.WebApp.Resources.Localization;

namespace Mimerex.WebApp.Models.SettingsAM
{
    public class GeneralSettingsModel
    {
        /// <summary>
        /// Only these two strings are tested: Get produces one of them, and Save and Validate
        /// compare against them.
        /// </summary>
        public const string DocumentSavingTypeDatabase = "database";
        public const string DocumentSavingTypeSharedFolder = "sharedFolder";

        public bool UseTreeRights { get; set; }

        public bool CreateDocumentFiles { get; set; }

        public bool CreateNewDocumentEnabled { get; set; }

        public bool WarnToNotClasifiedInstalations { get; set; }

        public string DocumentSavingType { get; set; }

        public string DocumentSharedFolderPath { get; set; }

        public int? DefaultComputerClassId { get; set; }

        public bool ShowDomainInComputerName { get; set; }

        public IEnumerable<SelectListItem> AllComputerClasses
        {
            get
            {
                // The query runs on every read of this property, and it opens its own connection
                // scope each time.
                var lstResult = new List<SelectListItem>();
                using (ScopeInfo cs = ConnectionScope.Get())
                {
                    // Returns each distinct pair of tblDict text and class id for classes flagged
                    // bComputer = 1, but only where a node of that class has a parent node of the
                    // spec object template class.
                    var lstSpecObjTemplates = (from n in cs.Connection.Query(
                                                    @"SELECT DISTINCT txtText as txtValue, N.lintClassId
                        FROM tblNode AS N
                        JOIN tblDict D ON N.lintClassId=D.lintClassId
                        WHERE N.lintClassId IN(SELECT intClassId FROM tblClass AS C WHERE bComputer = 1)
	                        AND intNodeId IN(SELECT lintNodeId FROM tblNodeParent JOIN tblNode ON lintParentNodeId = intNodeId WHERE lintClassId = @templateClassId)",
                                                    new { templateClassId = Db.Class.ClassCode.clcSpecObjTemplate })
                                               select n).ToList();

                    foreach (var specObjTemplate in lstSpecObjTemplates)
                    {
                        lstResult.Add(new SelectListItem
                        {
                            Selected = (specObjTemplate.lintClassId == DefaultComputerClassId),
                            Text = specObjTemplate.txtValue,
                            Value = specObjTemplate.lintClassId.ToString()
                        });
                    }
                }
                return lstResult;
            }
        }

        #region Load&Save to DB

        public static GeneralSettingsModel Get()
        {
            GeneralSettingsModel generalSettingsModel = new GeneralSettingsModel();

            using (ScopeInfo cs = ConnectionScope.Get())
            {
                // QueryFirstOrDefault gives false when tblSystemSetting has no row.
                generalSettingsModel.UseTreeRights = cs.Connection.QueryFirstOrDefault<bool>(
                                    "select bolNode_Rights from tblSystemSetting");
                generalSettingsModel.CreateDocumentFiles = DbProperty.Create_Doc;
                generalSettingsModel.CreateNewDocumentEnabled = DbProperty.Transfer_Generate_New_Doc;
                generalSettingsModel.WarnToNotClasifiedInstalations = DbProperty.NonClasProdStateWarn;
                // The stored flag becomes one of the two saving type strings: true gives
                // "database", false gives "sharedFolder".
                generalSettingsModel.DocumentSavingType = (DbProperty.Documents_SaveToDb)
                                            ? DocumentSavingTypeDatabase : DocumentSavingTypeSharedFolder;
                generalSettingsModel.DocumentSharedFolderPath = DbProperty.Documents_Path;
                generalSettingsModel.DefaultComputerClassId = DbProperty.AMDefaultComputerClass;
                generalSettingsModel.ShowDomainInComputerName = DbProperty.AM_ShowDomainInComputerName;
            }

            return generalSettingsModel;
        }

        public void Validate(ModelStateDictionary modelState)
        {
            // The path is required only when the type is exactly "sharedFolder"; "database" or any
            // other value skips the check.
            if (DocumentSavingType == DocumentSavingTypeSharedFolder
                && string.IsNullOrEmpty(DocumentSharedFolderPath))
            {
                modelState.AddModelError(nameof(DocumentSharedFolderPath), Localization.FillInThisField);
            }
        }

        public void Save()
        {
            using (ScopeInfo cs = ConnectionScope.Get())
            {
                cs.BeginTransaction();
                try
                {
                    // The update has no WHERE clause, so it sets bolNode_Rights on every row of
                    // tblSystemSetting.
                    cs.Connection.Execute(
                        @"update tblSystemSetting set bolNode_Rights = @UseTreeRights",
                        new { UseTreeRights }, cs.Transaction);
                    DbProperty.Create_Doc = CreateDocumentFiles;
                    DbProperty.Transfer_Generate_New_Doc = CreateNewDocumentEnabled;
                    DbProperty.NonClasProdStateWarn = WarnToNotClasifiedInstalations;
                    // Any value other than "database", including null or an unknown string, is
                    // saved as false, which Get reads back as "sharedFolder".
                    DbProperty.Documents_SaveToDb = DocumentSavingType == DocumentSavingTypeDatabase;
                    DbProperty.Documents_Path = DocumentSharedFolderPath;
                    // A null default class is written as 0, so a later Get returns 0 rather than
                    // null.
                    DbProperty.AMDefaultComputerClass = (DefaultComputerClassId ?? 0);
                    DbProperty.AM_ShowDomainInComputerName = ShowDomainInComputerName;

                    cs.CommitTransaction();
                }
                catch (Exception)
                {
                    // The transaction is rolled back and the exception is rethrown to the caller.
                    cs.RollbackTransaction();
                    throw;
                }
            }
        }
        #endregion
    }
}
