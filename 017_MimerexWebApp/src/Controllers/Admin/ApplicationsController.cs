/*
 * Admin endpoints that export an application as an XML download and import one from an uploaded
 * XML file. Export loads the app through the app service and serializes it. Upload deserializes
 * the file, checks the scripts' code signatures, compares the version with any existing app, and
 * then imports through the same service. Upload answers with JSON flags that tell the caller
 * whether to show an error, a signature failure or an overwrite warning.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Mimerex.API.Common;
using Mimerex.API.Common.Exceptions;
using Mimerex.API.Internal;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Mappers.Common;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.WebApp.Controllers.Admin
{
    [AccessAuthorize(Roles = "CustomApplicationsManager, Administrator")]
    public class ApplicationsController : Infrastructure.Controller
    {
        private readonly IAppService appService;
        private readonly ICommandsWrapperService commandsWrapperService;

        public ApplicationsController(IAppService appService, ICommandsWrapperService commandsWrapperService) : base("applications", AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;
            this.appService = appService;
        }

        public ActionResult Index() {
            ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/administration/applications");
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.ApplicationsIndex, new ApplicationsHelper());

            return View("~/Views/Admin/Applications/Index.cshtml", new ViewModels.Admin.Applications.ApplicationsViewModel());
        }

        /// <summary>
        /// Serializes the model from LoadApp with the same XmlSerializer type that Upload reads, so
        /// an exported file can be uploaded again.
        /// </summary>
        public FileStreamResult Export(int appId)
        {
            MimerexApplicationXmlModel app = appService.LoadApp(appId);
            var xmlSerializer = new XmlSerializer(typeof(MimerexApplicationXmlModel));
            var stream = new MemoryStream();
            xmlSerializer.Serialize(stream, app);
            // Rewinds the stream after writing, because otherwise the result would start reading
            // at the end and send an empty file.
            stream.Seek(0, SeekOrigin.Begin);
            var time = DateTime.Now;
            // The file name is the first application's name plus the local time as yyyyMMdd-HHmm.
            // With no applications the name part is empty, so the file name starts with a hyphen.
            string fileName = $"{app.Applications.FirstOrDefault()?.Name}-{time:yyyyMMdd-HHmm}.xml";
            return new FileStreamResult(stream, "application/xml") { FileDownloadName = fileName };
        }

        [HttpPost]
        public ActionResult Upload(IFormFile file, bool overrideApp = false)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(MimerexApplicationXmlModel));
            // Declared outside the try so the catch blocks can report the name. It stays empty if
            // deserialization fails before it is set.
            string appName = string.Empty;

            try
            {
                using (StreamReader reader = new StreamReader(file.OpenReadStream()))
                {
                    MimerexApplicationXmlModel mimerexModels = (MimerexApplicationXmlModel)xmlSerializer.Deserialize(reader);
                    var scripts = mimerexModels.Applications.FirstOrDefault()?.Scripts ?? Enumerable.Empty<ScriptXmlModel>();

                    // Without either SecureLogin module, every script must carry a Codesign value,
                    // and one unsigned script rejects the whole upload.
                    if (!Activation.IsModuleActivated(Global.ModuleInfo.ModuleId.SecureLogin) && !Activation.IsModuleActivated(Global.ModuleInfo.ModuleId.SecureLoginEUR))
                    {
                        if (scripts.Any(script => string.IsNullOrEmpty(script.Codesign)))
                            return Json(new { success = false, invalidSignatures = true });
                    }

                    // Once any script is signed, every script of the first application is mapped
                    // and validated. The first failure ends the upload with invalidSignatures.
                    if (scripts.Any(script => !string.IsNullOrEmpty(script.Codesign)))
                    {
                        using (var codeChecker = new Apps.Utils.CodesignChecker())
                            foreach (var scriptModel in scripts)
                            {
                                var script = ScriptMapper.ToScript(scriptModel);
                                if (!codeChecker.ValidateSignature(script))
                                    return Json(new { success = false, invalidSignatures = true });
                            }
                    }

                    var appModel = mimerexModels.Applications.FirstOrDefault();
                    appName = appModel?.Name;
                    var uniqueId = appModel?.UniqueId;
                    // A missing application or version counts as version 1.
                    var newAppVersion = appModel?.Version ?? 1;

                    var existingApp = Application.GetExistingApp(null, uniqueId, appName);
                    // Unless overrideApp is set, an existing app stops the import and the flags
                    // say why. Existing version 3 against an upload of 2 gives newerVersion, 2
                    // against 2 gives sameVersion, and 1 against 2 gives existingApp. Only a call
                    // with overrideApp true reaches Import.
                    if (existingApp != null && !overrideApp)
                    {
                        if (existingApp.Version > newAppVersion)
                            return Json(new { success = true, appName, newerVersion = true, newAndOverrideWarning = true });
                        if (existingApp.Version == newAppVersion)
                            return Json(new { success = true, appName, sameVersion = true, newAndOverrideWarning = true });

                        return Json(new { success = true, appName, existingApp = true });
                    }

                    var appId = appService.Import(mimerexModels);
                    return Json(new { success = true, appName, appId, invalidSignatures = false, message = "success" });
                }
            }
            catch (ApplicationSameVersionException)
            {
                // Import can raise these version exceptions too; they map to the same JSON as the
                // checks above.
                return Json(new { success = true, appName, sameVersion = true, newAndOverrideWarning = true });
            }
            catch (ApplicationNewerVersionException)
            {
                return Json(new { success = true, appName, newerVersion = true, newAndOverrideWarning = true });
            }
            catch (InvalidOperationException e)
            {
                var row = string.Empty;
                var col = string.Empty;
                Match match;

                // XmlSerializer reports malformed XML as InvalidOperationException with the
                // position in parentheses. For example, "There is an error in XML document (3,
                // 15)." gives row "3" and col "15", and a message without that pattern leaves both
                // empty.
                if ((match = Regex.Match(e.Message, @"^.*?\((?<line>\d+)[^\d]*(?<char>\d+)\).*$")).Success)
                {
                    row = match.Groups["line"].Value;
                    col = match.Groups["char"].Value;
                }

                return Json(new { success = false, row, col });
            }
        }
    }
}
