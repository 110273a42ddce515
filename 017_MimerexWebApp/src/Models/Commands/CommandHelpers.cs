/*
 * Models a page's command bars as five sections of command groups. A section treats only groups
 * not flagged ContextMenuOnly as visible. CommandsWrapper counts the visible sections and gathers
 * every group flagged ShowInContextMenu into one context-menu list. The static helpers resolve
 * ICommandsWrapperService from the DI container on each call and pass their arguments on, while
 * the constructor only creates empty sections and an empty parameter dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;

namespace Mimerex.WebApp.Models.Commands
{
    public class CommandSection
    {
        public ICollection<CommandGroup> Groups { get; set; }
        /// <summary>
        /// Filters again on each access and returns a new list; a group with ContextMenuOnly set
        /// never counts here, so a section holding only such groups is not visible.
        /// </summary>
        public ICollection<CommandGroup> GetVisibleGroups
        {
            get
            {
                return Groups?.Where(x => !x.ContextMenuOnly)?.ToList();
            }
        }
        public bool isVisible
        {
            get
            {
                return GetVisibleGroups.Count > 0;
            }
        }

        public CommandSection()
        {
            this.Groups = new List<CommandGroup>();
        }
    }

    public class CommandsWrapper
    {
        public CommandSection GeneralSection { get; set; }
        public CommandSection SecondSection { get; set; }
        public CommandSection ThirdSection { get; set; }
        public CommandSection OthersSection { get; set; }
        public CommandSection ContextMenuSection { get; set; }

        /// <summary>
        /// Only four sections count, because ContextMenuSection is left out, so the result ranges
        /// from 0 to 4; for example, visible General and Others sections give 2.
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
        /// Built anew on each access in the fixed order General, Second, Third, Others,
        /// ContextMenu; unlike VisibleSectionsCount it includes ContextMenuSection and ignores
        /// ContextMenuOnly.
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

        /// <summary>
        /// Builds the command bars for a page through the registered
        /// <see cref="ICommandsWrapperService"/>.
        /// </summary>
        public static CommandsWrapper SetCommands(CommandsForPage commandType, object param1 = null, object param2 = null, object param3 = null)
        {
            return DIContainerAccessor.Get<ICommandsWrapperService>().SetCommands(commandType, param1, param2, param3);
        }

        public static CommandGroup SetCommand(CommandGroupPredefined commandType, object param1 = null, object param2 = null)
        {
            return DIContainerAccessor.Get<ICommandsWrapperService>().SetCommand(commandType, param1, param2);
        }

        public static CommandGroup EmptyButtonGroup()
        {
            return DIContainerAccessor.Get<ICommandsWrapperService>().EmptyButtonGroup();
        }

        /// <summary>
        /// Every section starts as an empty CommandSection, so the counting and gathering
        /// properties can dereference each section directly.
        /// </summary>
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
