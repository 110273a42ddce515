/*
 * Creates, updates, deletes and looks up stored SVG icons through the injected icon repository,
 * and packs chosen icons into a ZIP archive for download. Lookups check their arguments before
 * calling the repository. Download fetches icons through GetByIds, gives repeated descriptions
 * distinct names so each archive entry has its own file name, and writes one .svg entry per icon.
 * Icons with no stored SVG get the default icon file from the web root. Icon suggestions are
 * passed through with a cache value from CacheParams set on each result.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.ViewModels.Admin;
using Microsoft.AspNetCore.Hosting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO.Compression;

namespace Mimerex.WebApp.Service.AM
{
    public class IconService : IIconService
    {
        private readonly IIconRepository iconRepository;
        private readonly IWebHostEnvironment webHostEnvironment;
        public IconService(IWebHostEnvironment webHostEnvironment, IIconRepository iconRepository)
        {
            this.webHostEnvironment = webHostEnvironment;
            this.iconRepository = iconRepository;
        }

        public int CreateOrUpdate(tblIcon icon)
        {
            if (icon == null)
            {
                throw new ArgumentNullException("Parameter icon is not set.");
            }

            // Ids above 0 update the stored icon. Any other id creates a new icon,
            // which must then have a description.
            if (icon.intIconId > 0)
            {
                tblIcon iconFromDb = iconRepository.GetById(icon.intIconId);

                // On update, an empty SVG keeps the stored one and an empty description keeps the
                // stored text, so callers can change one field alone.
                if (icon.Svg.Length != 0)
                {
                    iconFromDb.Svg = icon.Svg;
                }

                if (!string.IsNullOrEmpty(icon.txtDesc))
                {
                    iconFromDb.txtDesc = icon.txtDesc;
                }

                iconRepository.Update(iconFromDb);
            }
            else
            {
                if (string.IsNullOrEmpty(icon.txtDesc))
                {
                    throw new ArgumentNullException("Parameter txtDesc is not set.");
                }

                // New icons take the id the repository returns, and that id is what the method
                // gives back.
                icon.intIconId = iconRepository.Create(icon);
            }

            return icon.intIconId;
        }

        public void Delete(IEnumerable<int> iconsIds)
        {
            // Null and empty lists both throw ArgumentNullException, so the repository never
            // receives an empty delete.
            if (iconsIds == null || !iconsIds.Any())
            {
                throw new ArgumentNullException("Parameter iconsIds is not set or has zero elements");
            }

            iconRepository.Delete(iconsIds);
        }

        public byte[] Download(IEnumerable<int> ids)
        {
            var icons = GetByIds(ids).ToList();

            // Rename icons with duplicate names
            var iconNames = icons.Select(x => x.txtDesc);
            // Yields every occurrence after the first of each description. Example: A, A, A, B
            // yields A twice; the first pass renames the second and third A to A_2 and A_3, and
            // the second pass then finds only one A and changes nothing.
            var duplicateNames = iconNames.GroupBy(s => s).SelectMany(grp => grp.Skip(1));
            var distinctNames = new HashSet<string>(iconNames).ToList();
            var renamedIconIds = new List<string>();

            foreach (var duplicateName in duplicateNames)
            {
                int duplicateOrder = 2;
                var duplicateIcons = icons.Where(x => x.txtDesc == duplicateName).Skip(1);
                foreach (var duplicateIcon in duplicateIcons)
                {
                    string newName = duplicateIcon.txtDesc + "_" + duplicateOrder;
                    // Ensure the new name doesn't already exist among the icon names
                    while (icons.Any(x => x.txtDesc == newName))
                    {
                        // Append a random 4 digits as a last resort to ensure uniqueness
                        newName = duplicateIcon.txtDesc + "_" + new Random().Next(0, 9999).ToString("D4");
                    }

                    duplicateIcon.txtDesc = newName;
                    duplicateOrder++;
                }
            }

            using var outStream = new MemoryStream();
            // leaveOpen is true so the memory stream stays usable after the archive is disposed.
            // Disposing the archive writes its closing data, so ToArray must come after this
            // block.
            using (var archive = new System.IO.Compression.ZipArchive(outStream, System.IO.Compression.ZipArchiveMode.Create, true))
            {
                foreach (var icon in icons)
                {
                    if (icon.Svg == null)
                    {
                        //get default svg
                        var path = Path.Combine(webHostEnvironment.WebRootPath, "img", "defaultObjectIcon.svg");
                        archive.CreateEntryFromFile(path, icon.txtDesc + ".svg");
                    }
                    else
                    {
                        var lessCertificate = archive.CreateEntry(icon.txtDesc + ".svg");
                        using (var entryStream = lessCertificate.Open())
                        {
                            entryStream.Write(icon.Svg, 0, icon.Svg.Length);
                        }
                    }
                }
            }
            return outStream.ToArray();
        }

        public tblIcon GetById(int iconId)
        {
            if (iconId <= 0)
            {
                throw new ArgumentOutOfRangeException("Parameter iconId must be greater than 0");
            }
            var icon = iconRepository.GetById(iconId);
            return icon;
        }

        public IEnumerable<tblIcon> GetByIds(IEnumerable<int> iconsIds)
        {
            // Null or empty id lists throw, and Download inherits this check.
            if (iconsIds == null || !iconsIds.Any())
            {
                throw new ArgumentNullException("Parameter iconsIds is not set or has zero elements");
            }

            var icons = iconRepository.GetByIds(iconsIds);
            return icons;
        }

        public tblIcon GetByName(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("Parameter name is not set or is empty");
            }
            return iconRepository.GetByName(name);
        }

        public tblIcon GetSystemByUid(int iconUid)
        {
            if (iconUid <= 0)
            {
                throw new ArgumentOutOfRangeException("Parameter iconUid must be greater than 0");
            }

            return iconRepository.GetSystemByUid(iconUid);
        }

        public async Task<IEnumerable<SuggestIconViewModel>> SuggestIconAsync(string query, CancellationToken token)
        {
            var result = await iconRepository.SuggestIconAsync(query, token);
            foreach (var icon in result)
            {
                // Each suggestion is given the current CacheParams.ObjectIcons value before the
                // results are returned.
                icon.Cache = Infrastructure.CacheParams.ObjectIcons.Value;
            }
            return result;
        }
    }
}
