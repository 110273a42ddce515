/*
 * Wraps one help-desk section for views, keeping its id and the loaded tHdSection row in step. The
 * id can come from the request at construction, trying sectionId and then liHdTicketHdSectionId.
 * It can also come later from FetchFromRequest, which builds keys from Name, or from an already
 * loaded row passed to the second constructor. Assigning SectionId always reloads the row, using
 * the localized loader when CustomLocalization is set. The name getters return "" when no row is
 * held. The tile, folder, target, template and icon getters read the row directly and throw when
 * it is missing. SectionNavigation queries the section's ancestor chain on every read.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Custom;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Dapper;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;

namespace Mimerex.WebApp.Models
{
    public class HdSection
    {
        /// <summary>
        /// Cached row for _sectionId. The SectionId setter reloads it whenever the id changes, so
        /// the two do not drift apart.
        /// </summary>
        private int _sectionId;
        private tHdSection _section;
        private string Name { get; set; }
        private HttpContext _httpContext;
        private bool CustomLocalization;

        /// <summary>
        /// CustomLocalization is set before SectionId because the setter reads it to pick the
        /// loader. A non-numeric sectionId parameter makes int.Parse throw FormatException.
        /// </summary>
        public HdSection(string name, HttpContext httpContext, bool customLocalization = false)
        {
            this.Name = name;
            this.CustomLocalization = customLocalization;
            if (httpContext != null)
            {
                if (httpContext.GetParam("sectionId") != null)
                {
                    this.SectionId = int.Parse(httpContext.GetParam("sectionId"));
                }
                else if (httpContext.GetParam("liHdTicketHdSectionId") != null)
                {
                    this.SectionId = int.Parse(httpContext.GetParam("liHdTicketHdSectionId"));
                }
            }
            // FetchFromRequest reads this field, so it needs a constructor call that got a
            // non-null context.
            this._httpContext = httpContext;
        }

        /// <summary>
        /// The key forms are tried in order and the first one present wins; with Name "main" the
        /// first key is "main.SectionId". When none is present, SectionId and the row are left as
        /// they were.
        /// </summary>
        public void FetchFromRequest()
        {
            if (_httpContext.GetParam(this.Name + ".SectionId") != null)
            {
                this.SectionId = int.Parse(_httpContext.GetParam(this.Name + ".SectionId"));
            }
            else if (_httpContext.GetParam("[" + this.Name + "].SectionId") != null)
            {
                this.SectionId = int.Parse(_httpContext.GetParam("[" + this.Name + "].SectionId"));
            }
            else if (_httpContext.GetParam("Section[" + this.Name + "].SectionId") != null)
            {
                this.SectionId = int.Parse(_httpContext.GetParam(DynamicModel.SectionRequestKeyPrefix + "[" + this.Name + "].SectionId"));
            }
        }

        public int SectionId
        {
            get { return this._sectionId; }
            // Every assignment hits the database, even when the value is unchanged.
            set
            {
                this._sectionId = value;
                if (CustomLocalization)
                    _section = tHdSection.GetLocalizedSection(value);
                else
                    _section = tHdSection.Get(value);
            }
        }

        /// <summary>
        /// The id is assigned to the field, bypassing the setter, so the supplied row is kept
        /// without a reload. CustomLocalization stays false here, so a later SectionId assignment
        /// loads through tHdSection.Get.
        /// </summary>
        public HdSection(string name, tHdSection section, HttpContext httpContext)
        {
            Name = name;
            _section = section;
            _httpContext = httpContext;
            this._sectionId = section.iHdSectionId;
        }

        public tHdSection Section
        {
            get
            {
                // Reached when no id parameter was found at construction or the loader returned
                // null. It then loads with the current SectionId, which is 0 if it was never set.
                if (_section == null)
                {
                    if (CustomLocalization)
                    _section = tHdSection.GetLocalizedSection(this.SectionId);
                    else
                    _section = tHdSection.Get(this.SectionId);
                }
                return _section;
            }
        }
        /// <summary>
        /// This and the other name getters read _section rather than Section, so they never trigger
        /// the lazy load and give "" instead.
        /// </summary>
        public string SectionName
        {
            get
            {
                if (_section == null)
                    return "";

                return _section.sHdSectionNonLocalized;
            }
        }
        public string SectionLocalizatedName
        {
            get
            {
                if (_section == null)
                    return "";

                return _section.LocalizedSection;
            }
        }
        public string SectionNameShort
        {
            get
            {
                if (_section == null)
                    return "";

                return _section.LocalizedSectionShort;
            }
        }
        /// <summary>
        /// A 40-character short name becomes its first 36 characters plus "...", 39 in all. A name
        /// of 36 or fewer characters comes back unchanged.
        /// </summary>
        public string SectionNameShortShortened
        {
            get
            {
                if(SectionNameShort.Length > 36)
                {
                    return SectionNameShort.Substring(0, 36) + "...";
                }
                return SectionNameShort;
            }
        }

        public string SectionDescription
        {
            get
            {
                if (_section == null)
                    return "";

                return _section.LocalizedSectionDesc;
            }
        }

        /// <summary>
        /// Unlike the name getters, this and the getters below throw NullReferenceException when no
        /// row is loaded.
        /// </summary>
        public tHdSection.TileTypes TileType
        {
            get { return this._section.TileTypeEnum; }
        }
        public string TileColorHexaString
        {
            get { return this._section.TileColorHexaString; }
        }
        public bool IsFolder
        {
            get { return this._section.bHdSectionFolder; }
        }

        public enum ViewTileType
        {
            MyAsset_Sections_small = 0,
            Objects_Sections_small = 3,
        }

        public int? TargetHdSectionId
        {
            get { return this._section.TargetHdSectionId; }
        }

        public int? DefaultTicketTemplateId
        {
            get { return this._section.DefaultTicketTemplateId; }
        }

        /// <summary>
        /// The recursive CTE starts each section at distance 0 with its direct parent and climbs
        /// one parent per step, skipping removed sections. For C under B under A, the rows for
        /// start C are (B,0), (A,1) and (null,2). Dropping null parents and sorting by distance
        /// descending yields A then B: root first, with the section itself left out. Names use the
        /// current user's locale. Dapper buffers by default, so the rows are read before the scope
        /// is disposed.
        /// </summary>
        public IEnumerable<HdSectionNameId> SectionNavigation
        {
            get
            {
                using (ScopeInfo scope = ConnectionScope.Get())
                {
                   return scope.Connection.Query<HdSectionNameId>(          
                       @"with ParentSection(SectionId, ParentSectionId, Distance) AS
                        (
	                            select S.iHdSectionId, S.liHdSectionParentHdSectionId, 0
	                            from tHdSection S
	                            union all
	                            select PS.SectionId, S.liHdSectionParentHdSectionId, PS.Distance + 1
	                            from ParentSection PS
		                            join tHdSection S ON S.iHdSectionId=PS.ParentSectionId
                            where dHdSectionRemoved IS NULL
                        )
                        select ParentSectionId AS iHdSectionId, Loc.LocalizedSectionShort AS sHdSectionShort
                        from ParentSection PS
	                            JOIN vHdSectionLoc Loc ON PS.ParentSectionId = Loc.iHdSectionId
                        where SectionId = @StartId and ParentSectionId is not null AND Loc.iHdSectionLocaleId = @LangId AND Loc.dHdSectionRemoved IS NULL
                        order by Distance desc", new { LangId = PersonPrincipal.CurrentPerson.LocaleId(), StartId = this._section.iHdSectionId }, scope.Transaction);
                }
            }
        }

        public int LibraryIconId
        {
            get { return _section.LibraryIconId; }
        }
    }

    /// <summary>
    /// One step of the navigation path, with the short localized name and the section id.
    /// </summary>
    public class HdSectionNameId
    {
        public string sHdSectionShort { get; set; }

        public int? iHdSectionId { get; set; }
    }
}
