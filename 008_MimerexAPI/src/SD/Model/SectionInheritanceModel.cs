/*
 * Holds one row of section inheritance data: a section, its optional target section, the section
 * that gives SLA rights, and a level.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Model
{
    public class SectionInheritanceModel
    {
        public SectionInheritanceModel() { }

        /// <summary>
        /// Fills all four values; the parameterless constructor leaves them at their defaults, with
        /// TargetHdSectionId null and Lvl 0.
        /// </summary>
        public SectionInheritanceModel(int sectionId, int? targetHdSectionId, int slaRightsSectionId, int lvl)
        {
            SectionId = sectionId;
            TargetHdSectionId = targetHdSectionId;
            SlaRightsSectionId = slaRightsSectionId;
            Lvl = lvl;
        }

        public int SectionId { get; set; }

        public int? TargetHdSectionId { get; set; }

        public int SlaRightsSectionId { get; set; }

        public int Lvl;
    }
}
