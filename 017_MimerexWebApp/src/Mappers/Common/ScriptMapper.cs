/*
 * Maps scripts between the API Script type, the admin view models and an XML import model.
 * Creation, rename and edit each have their own mapping because each form supplies a different set
 * of fields. For a new script, the chosen template number supplies both the starting code and the
 * library flag from ScriptTemplates. A rename can be applied in place, so the existing code and
 * signature stay on the script.
 */
using System;
using System.Linq;
using Riok.Mapperly.Abstractions;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.Admin.Scripts;
using Mimerex.WebApp.ViewModels.Admin;
using ApiScript = Mimerex.API.Common.Model.Database.Script;

namespace Mimerex.WebApp.Mappers.Common;

[Mapper]
internal static partial class ScriptMapper
{
    [MapProperty(nameof(ApiScript.id), nameof(EditScriptViewModel.Id))]
    [MapProperty(nameof(ApiScript.AppId), nameof(EditScriptViewModel.AppId))]
    [MapProperty(nameof(ApiScript.IsLibCode), nameof(EditScriptViewModel.IsLibCode))]
    [MapProperty(nameof(ApiScript.Name), nameof(EditScriptViewModel.Name))]
    [MapProperty(nameof(ApiScript.Code), nameof(EditScriptViewModel.Code))]
    public static partial EditScriptViewModel? ToEditScriptViewModel(this ApiScript? source);

    [MapProperty(nameof(EditScriptViewModel.Id), nameof(ApiScript.id))]
    public static partial ApiScript? ToScript(this EditScriptViewModel? source);

    /// <summary>
    /// id and Codesign stay unset on the new script. TemplateType is read twice, once for the code
    /// and once for the library flag.
    /// </summary>
    [MapperIgnoreTarget(nameof(ApiScript.id))]
    [MapperIgnoreTarget(nameof(ApiScript.Codesign))]
    [MapProperty(nameof(NewScriptViewModel.Name), nameof(ApiScript.Name))]
    [MapProperty(nameof(NewScriptViewModel.AppId), nameof(ApiScript.AppId))]
    [MapProperty(nameof(NewScriptViewModel.TemplateType), nameof(ApiScript.Code), Use = nameof(GetTemplateCode))]
    [MapProperty(nameof(NewScriptViewModel.TemplateType), nameof(ApiScript.IsLibCode), Use = nameof(GetTemplateIsLibCode))]
    public static partial ApiScript? NewScriptToScript(this NewScriptViewModel? source);

    /// <summary>
    /// Builds a fresh script that holds only id, Name and AppId; Code, Codesign and IsLibCode keep
    /// their defaults.
    /// </summary>
    [MapperIgnoreTarget(nameof(ApiScript.Code))]
    [MapperIgnoreTarget(nameof(ApiScript.Codesign))]
    [MapperIgnoreTarget(nameof(ApiScript.IsLibCode))]
    [MapProperty(nameof(RenameScriptViewModel.ScriptId), nameof(ApiScript.id))]
    [MapProperty(nameof(RenameScriptViewModel.Name), nameof(ApiScript.Name))]
    [MapProperty(nameof(RenameScriptViewModel.AppId), nameof(ApiScript.AppId))]
    public static partial ApiScript? RenameScriptToScript(this RenameScriptViewModel? source);

    /// <summary>
    /// Updates an existing script in place, so unlike RenameScriptToScript it leaves Code, Codesign
    /// and IsLibCode as they were.
    /// </summary>
    [MapperIgnoreTarget(nameof(ApiScript.Code))]
    [MapperIgnoreTarget(nameof(ApiScript.Codesign))]
    [MapperIgnoreTarget(nameof(ApiScript.IsLibCode))]
    [MapProperty(nameof(RenameScriptViewModel.ScriptId), nameof(ApiScript.id))]
    [MapProperty(nameof(RenameScriptViewModel.Name), nameof(ApiScript.Name))]
    [MapProperty(nameof(RenameScriptViewModel.AppId), nameof(ApiScript.AppId))]
    public static partial void ApplyRenameScriptViewModel(this RenameScriptViewModel? source, ApiScript? target);

    [MapProperty(nameof(Script.id), nameof(ApiScript.id))]
    [MapProperty(nameof(Script.IsLibCode), nameof(ApiScript.IsLibCode))]
    [MapProperty(nameof(Script.Codesign), nameof(ApiScript.Codesign))]
    [MapProperty(nameof(Script.Name), nameof(ApiScript.Name))]
    [MapProperty(nameof(Script.Code), nameof(ApiScript.Code))]
    public static partial ApiScript? ToScript(this ScriptXmlModel? source);

    /// <summary>
    /// Finds the first template whose Type, cast to int, equals the number; with no match the code
    /// is null.
    /// </summary>
    private static string? GetTemplateCode(int templateType)
    {
        var template = ScriptTemplates.Templates.FirstOrDefault(x => (int)x.Type == templateType);
        return template?.GetCode();
    }

    /// <summary>
    /// Repeats the lookup from GetTemplateCode; an unknown template number gives false.
    /// </summary>
    private static bool GetTemplateIsLibCode(int templateType)
    {
        var template = ScriptTemplates.Templates.FirstOrDefault(x => (int)x.Type == templateType);
        return template?.IsLibCode ?? false;
    }
}
