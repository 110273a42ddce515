/*
 * Supplies the starting code for new scripts. Each read of the Templates property builds a fresh
 * list: four base templates always, the Sd and Am templates only when their activation flags are
 * on, then two more that are always added. A caller picks a template by its Type. GetFinalCode
 * takes the template's virtual GetCode text and swaps the "#name#" token for the script's name.
 */
using System;
using System.Collections.Generic;
using Mimerex.API.Common.Model;
using Mimerex.WebApp.Infrastructure;

namespace Mimerex.WebApp.Models.Admin.Scripts
{
    public static class ScriptTemplates
    {
        /// <summary>
        /// When two templates share a Type, the first one in this list wins for FirstOrDefault
        /// callers. The activation flags are read again on each access, so a change shows up on the
        /// next read.
        /// </summary>
        public static IEnumerable<ScriptTemplate> Templates
        {
            get
            {
                List<ScriptTemplate> templates = new List<ScriptTemplate>();

                var isSdActivated = ActivationHelper.IsSdCustomAppsActivated;
                var isAmActivated = ActivationHelper.IsAmCustomAppsActivated;

                templates.Add(new EmptyScriptTemplate());
                templates.Add(new LibCodeScriptTemplate());
                templates.Add(new EntityCommandScriptTemplate());
                templates.Add(new GeneralCommandScriptTemplate());

                //sd templates
                if (isSdActivated)
                {
                    templates.Add(new TicketAutoActionScriptTemplate());
                    templates.Add(new ActAutoActionScriptTemplate());
                    templates.Add(new TicketApprovalAutoActionScriptTemplate());
                    templates.Add(new MailMessageAutoActionScriptTemplate());
                }

                //am templates
                if (isAmActivated)
                {
                    templates.Add(new ObjectPropertyAutoActionScriptTemplate());
                    templates.Add(new ObjectMoveAutoActionScriptTemplate());
                }

                templates.Add(new PeriodicActionScriptTemplate());
                templates.Add(new TabScriptTemplate());

                return templates;
            }
        }
    }

    public class ScriptTemplate
    {
        public string Name { get; set; }

        public string SelectName { get; set; }

        public string Code { get; set; }

        public ScriptTemplateType Type { get; set; }

        public bool IsLibCode { get; set; }

        /// <summary>
        /// The base returns an empty string, and subclasses override this to give their own text.
        /// </summary>
        public virtual string GetCode()
        {
            return String.Empty;
        }

        public string GetFinalCode(string name)
        {
            var code = GetCode();
            // Every "#name#" is replaced, so a name of "Billing" turns the library template into
            // "public class Billing {...}". A null name removes the token.
            code = code.Replace("#name#", name);

            return code;
        }
    }

    public class EmptyScriptTemplate : ScriptTemplate
    {
        public EmptyScriptTemplate()
        {
            Name = "Script";
            SelectName = Resources.Localization.Empty2;
            // Code is captured once here, but GetFinalCode calls GetCode again instead of reading
            // Code.
            Code = GetCode();
            Type = ScriptTemplateType.Empty;
        }

        public override string GetCode()
        {
            string retVal = @"";

            return retVal;
        }
    }

    public class LibCodeScriptTemplate : ScriptTemplate
    {
        public LibCodeScriptTemplate()
        {
            Name = "Lib";
            SelectName = Resources.Localization.CodeLibrary;
            Code = GetCode();
            Type = ScriptTemplateType.LibCode;
            // Among the templates shown, only this one sets IsLibCode, and CreateOrUpdate copies
            // that flag onto the new script.
            IsLibCode = true;
        }

        public override string GetCode()
        {
            string retVal = @"public class #name#
{

}";
            return retVal;
        }
    }
}
