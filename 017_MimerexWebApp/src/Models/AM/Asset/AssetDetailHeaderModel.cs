/*
 * Holds what the asset detail header view needs: its partial view path, the asset id, whether it
 * opens as a new page, and a link to the MyAsset Detail action that carries only the id.
 */
using System;
using System.Collections.Generic;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.AM.Asset;

/// <summary>
/// Asset detail header.
/// </summary>
public class AssetDetailHeaderModel : DetailBaseHeaderInfoModel
{
    public int Id { get; set; }

    public bool NewPage { get; set; }

    public Node NodeInfo { get; set; }

    public bool ConfirmationNeeded { get; set; }

    public IEnumerable<tHdSection> SectionList { get; set; }

    public AssetDetailHeaderModel(int id, bool newPage)
    {
        Path = "~/Views/AM/Asset/Detail/_Header.cshtml";
        Id = id;
        Url = UrlHelper.Action(controller: "MyAsset", action: "Detail", values: new { id });
        NewPage = newPage;
    }
}
