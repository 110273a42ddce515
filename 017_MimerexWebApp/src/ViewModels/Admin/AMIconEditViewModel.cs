/*
 * Edit model for an object icon stored as SVG bytes. The constructor takes uploaded files as data
 * URLs and keeps the base64 payload of the first SVG, falling back to the default icon.
 * `ToDbModel` decodes that payload and maps a null id to 0. `SuggestIconViewModel` carries an
 * icon's id and name together with the icon cache value read when it is built.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Admin.AMIcons;

namespace Mimerex.WebApp.ViewModels.Admin;

public class AMIconEditViewModel
{
    public int? Id { get; set; }

    public string Name { get; set; }

    public string SVG { get; set; }

    public AMIconEditViewModel()
    {
    }

    public AMIconEditViewModel(string name, IEnumerable<string> files, int? id, string webRootPath)
    {
        this.Id = id;
        this.Name = name;
        if (files != null)
        {
            // Keeps only the text after the data-URL prefix of the first file containing it.
            this.SVG = files.FirstOrDefault(x => x.Contains("data:image/svg+xml;base64"))?.Replace("data:image/svg+xml;base64,", String.Empty);
        }

        // Also covers no files, no SVG file, or an empty payload.
        if (string.IsNullOrEmpty(this.SVG))
        {
            this.SVG = AMIconModel.GetDefaultSVGIcon(webRootPath);
        }
    }

    /// <summary>
    /// `SVG` must be valid base64, or `Convert.FromBase64String` throws. A null `Id` is stored as
    /// 0.
    /// </summary>
    internal tblIcon ToDbModel()
    {
        return new tblIcon()
        {
            intIconId = this.Id ?? 0,
            Svg = Convert.FromBase64String(this.SVG),
            txtDesc = this.Name,
        };
    }
}

public class SuggestIconViewModel
{
    public int IconId { get; private set; }

    public string Name { get; private set; }

    public int Cache { get; set; }

    public SuggestIconViewModel()
    {

    }

    public SuggestIconViewModel(int id, string name)
    {
        this.IconId = id;
        this.Name = name;
        // The cache value is read at construction and not refreshed afterwards.
        this.Cache = CacheParams.ObjectIcons.Value;
    }
}
