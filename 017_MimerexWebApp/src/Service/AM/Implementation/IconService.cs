/*
 * Manages icon records through the icon repository and packs selected icons into a zip of SVG
 * files. Create-or-update merges only the supplied fields into an existing row. Lookups reject
 * non-positive ids or empty names. Download renames duplicate descriptions, then writes one entry
 * per icon, using a default SVG from the web root when an icon has no image data.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.ViewModels.Admin;
using Microsoft.AspNetCore.Hosting;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.AM.Implementation
{
    public class IconService : IIconService
    {
        private readonly Repository.AM.IIconRepository iconRepository;

        private readonly IWebHostEnvironment webHostEnvironment;

        public IconService(IWebHostEnvironment webHostEnvironment, Repository.AM.IIconRepository iconRepository)
        {
            this.webHostEnvironment = webHostEnvironment;
            this.iconRepository = iconRepository;
        }

        public int CreateOrUpdate(tblIcon icon)
        {
            if (icon == null)
                throw new ArgumentNullException("Parameter icon is not set.");

            // Ids of 0 or less go down the create path; any positive id is updated
            // here.
            if (icon.intIconId > 0)
            {
                // The stored row is the base. An empty Svg or empty description in the incoming
                // icon keeps the stored value, so these fields cannot be cleared through this
                // path.
                tblIcon oldIcon = iconRepository.GetById(icon.intIconId);

                if (icon.Svg != null && icon.Svg.Length > 0)
                    oldIcon.Svg = icon.Svg;

                if (!string.IsNullOrEmpty(icon.txtDesc))
                    oldIcon.txtDesc = icon.txtDesc;

                iconRepository.Update(oldIcon);
            }
            else
            {
                if (string.IsNullOrEmpty(icon.txtDesc))
                    throw new ArgumentNullException("Parameter txtDesc is not set.");

                // A new icon needs a description. The id from Create is written back onto the
                // passed object and returned.
                icon.intIconId = iconRepository.Create(icon);
            }

            return icon.intIconId;
        }

        public void Delete(IEnumerable<int> iconsIds)
        {
            if (iconsIds == null || !iconsIds.Any())
                throw new ArgumentNullException("Parameter iconsIds is not set or has zero elements");

            iconRepository.Delete(iconsIds);
        }

        public byte[] Download(IEnumerable<int> ids)
        {
            // GetByIds throws for a null or empty id list, so Download does too.
            var icons = GetByIds(ids).ToList();

            IEnumerable<string> names = icons.Select(x => x.txtDesc);
            // GroupBy reads all names when the loop starts, so renames inside the loop do not
            // change which duplicates are listed. Each extra occurrence yields the name once more.
            IEnumerable<string> duplicates = names.GroupBy(s => s).SelectMany(grp => grp.Skip(1));

            foreach (var duplicateName in duplicates)
            {
                int counter = 2;
                // The first icon keeps its name and later ones get _2, _3 and so on; three icons
                // named Pump become Pump, Pump_2 and Pump_3. If a suffixed name is already taken,
                // random four-digit suffixes are tried until one is free.
                foreach (var icon in icons.Where(x => x.txtDesc == duplicateName).Skip(1))
                {
                    string newName = $"{icon.txtDesc}_{counter}";

                    while (icons.Any(x => x.txtDesc == newName))
                        newName = icon.txtDesc + "_" + new Random().Next(0, 9999).ToString("D4");

                    icon.txtDesc = newName;
                    counter++;
                }
            }

            using (var memoryStream = new MemoryStream())
            {
                // leaveOpen is true so the memory stream survives disposal of the archive. The
                // bytes are read only after the inner using ends, because the zip's central
                // directory is written on dispose.
                using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
                {
                    foreach (var icon in icons)
                    {
                        if (icon.Svg == null)
                        {
                            // Use default icon
                            var defaultIconPath = Path.Combine(webHostEnvironment.WebRootPath, "img", "defaultObjectIcon.svg");
                            archive.CreateEntryFromFile(defaultIconPath, icon.txtDesc + ".svg");
                        }
                        else
                        {
                            // A non-null but empty Svg still yields an empty entry rather than the
                            // default icon.
                            var zipArchiveEntry = archive.CreateEntry(icon.txtDesc + ".svg");
                            using (var streamz = zipArchiveEntry.Open())
                            {
                                streamz.Write(icon.Svg, 0, icon.Svg.Length);
                            }
                        }
                    }
                }
                return memoryStream.ToArray();
            }
        }

        public tblIcon GetById(int iconId)
        {
            if (iconId <= 0)
                throw new ArgumentOutOfRangeException("Parameter iconId must be greater than 0");

            tblIcon result = iconRepository.GetById(iconId);
            return result;
        }

        public IEnumerable<tblIcon> GetByIds(IEnumerable<int> iconsIds)
        {
            if (iconsIds == null || !iconsIds.Any())
                throw new ArgumentNullException("Parameter iconsIds is not set or has zero elements");

            IEnumerable<tblIcon> icons = iconRepository.GetByIds(iconsIds);
            return icons;
        }

        public tblIcon GetByName(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("Parameter name is not set or is empty");

            return iconRepository.GetByName(name);
        }

        public tblIcon GetSystemByUid(int iconUid)
        {
            if (iconUid <= 0)
                throw new ArgumentOutOfRangeException("Parameter iconUid must be greater than 0");

            return iconRepository.GetSystemByUid(iconUid);
        }

        public async Task<IEnumerable<SuggestIconModel>> SuggestIconAsync(string query, CancellationToken token)
        {
            IEnumerable<SuggestIconModel> result = await iconRepository.SuggestIconAsync(query, token);

            foreach (SuggestIconModel item in result)
            {
                // Each suggestion is stamped with the current object-icon cache value before the
                // result is returned.
                item.Cache = CacheParams.ObjectIcons.Value;
            }

            return result;
        }
    }
}
