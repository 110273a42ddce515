using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Models.Commands
{
    /// <summary>
    /// One toolbar section. Groups marked ContextMenuOnly never render in the toolbar.
    /// </summary>
    public class CommandSection
    {
        public ICollection<CommandGroup> Groups { get; set; }
        public ICollection<CommandGroup> GetVisibleGroups
        {
            get
            {
                // When Groups is null this returns null.
                return Groups?.Where(x => !x.ContextMenuOnly)?.ToList();
            }
        }
        public bool isVisible
        {
            get
            {
                // Throws when Groups is null, because GetVisibleGroups then returns null.
                return GetVisibleGroups.Count > 0;
            }
        }

        public CommandSection()
        {
            this.Groups = new List<CommandGroup>();
        }
    }

    /// <summary>
    /// Toolbar sections plus one section used only for the context menu.
    /// </summary>
    public class CommandsWrapper
    {
        public CommandSection GeneralSection { get; set; }
        public CommandSection SecondSection { get; set; }
        public CommandSection ThirdSection { get; set; }
        public CommandSection OthersSection { get; set; }
        public CommandSection ContextMenuSection { get; set; }

        /// <summary>
        /// ContextMenuSection is left out on purpose, because it never renders as a toolbar
        /// section.
        /// </summary>
        public int VisibleSectionsCount
        {
            get
            {
                int count = 0;

                if (GeneralSection.isVisible) count++;
                if (SecondSection.isVisible) count++;
                if (ThirdSection.isVisible) count++;
                if (OthersSection.isVisible) count++;

                return count;
            }
        }

        /// <summary>
        /// Order is General, Second, Third, Others, then ContextMenu, which sets the order of the
        /// menu entries.
        /// </summary>
        public List<CommandGroup> ContextMenuGroups
        {
            get
            {
                var result = GeneralSection.Groups
                    .Where(x => x.ShowInContextMenu)
                    .ToList();

                result.AddRange(SecondSection.Groups.Where(x => x.ShowInContextMenu).ToList());
                result.AddRange(ThirdSection.Groups.Where(x => x.ShowInContextMenu).ToList());
                result.AddRange(OthersSection.Groups.Where(x => x.ShowInContextMenu).ToList());
                result.AddRange(ContextMenuSection.Groups.Where(x => x.ShowInContextMenu).ToList());

                return result;
            }
        }

        public Dictionary<string, string> AdditionalParameters { set; get; }

        public CommandsWrapper()
        {
            GeneralSection = new CommandSection();
            SecondSection = new CommandSection();
            ThirdSection = new CommandSection();
            OthersSection = new CommandSection();
            ContextMenuSection = new CommandSection();
            AdditionalParameters = new Dictionary<string, string>();
        }
    }
}
