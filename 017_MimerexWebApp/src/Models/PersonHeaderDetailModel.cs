/*
 * Builds the header and tab strip of the person detail page. LoadHeader sets Id and the person
 * first, because LoadTabs uses both. After the tabs are built, SetActiveTab keeps the requested
 * tab only if it is in the visible list, otherwise it uses "general", and it marks the chosen tab
 * as active. Which tabs are visible depends on the person shown and on the current user's identity
 * and roles.
 */
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Resources;
using System.Collections.Generic;
using Mimerex.WebApp.Infrastructure;
using System.Linq;

namespace Mimerex.WebApp.Models
{
    public class PersonHeaderDetailModel : DetailBaseHeaderModel
    {

        public PersonDetailsModel PersonDetail { get; set; }
        public void LoadHeader(PersonDetailsModel personModel, string tab , bool hasUnconfirmedAssets, bool hasUnconfirmedDocuments, bool isInModal)
        {
            Id = personModel.PersonDetail.iPersonId;
            PersonDetail = personModel;

            Header = new PersonDetailHeaderModel(PersonDetail, hasUnconfirmedAssets ,hasUnconfirmedDocuments, isInModal);

            Tabs = LoadTabs();
            SetActiveTab(tab);
        }

        private void SetActiveTab(string tab)
        {
            // A tab the user cannot see, for example "asset" on a guest's page, falls back to
            // "general", so LoadTabDetail never receives a hidden tab name.
            if (!string.IsNullOrEmpty(tab) && Tabs.Any(t => t.Name == tab))
                ActiveTab = tab;
            else ActiveTab = "general";

            // The lambda sets each tab's Active flag to whether its name equals ActiveTab; its
            // true return value is not used.
            Tabs.Map(t => { t.Active = t.Name == ActiveTab; return true; });
        }
        /// <summary>
        /// General is always present. The others are added in the order organization, subordinates,
        /// asset, documents, each only when its condition holds.
        /// </summary>
        public override List<DetailBaseTabModel> LoadTabs(bool loadCustomTabs = false)
        {
            var tabsGeneral = new DetailBaseTabModel("general", Localization.General, GetURl(Id,"general"), DetailTabMode.Communication, new TabIcon("info_20_regular"));

            var tabsOrganization = new DetailBaseTabModel("organization", Localization.Organization, GetURl(Id, "organization"), DetailTabMode.Communication, new TabIcon("building_20_regular"));

            var tabsSubordinates = new DetailBaseTabModel("subordinates", Localization.Subordinates, GetURl(Id, "subordinates"), DetailTabMode.Communication, new TabIcon("organization_20_regular"));

            var tabsAsset = new DetailBaseTabModel("asset", Localization.Asset, GetURl(Id, "asset"), DetailTabMode.Communication, new TabIcon("phone_laptop_20_regular"));

            var tabsDocuments = new DetailBaseTabModel("documents", Localization.Documents, GetURl(Id, "documents"), DetailTabMode.Communication, new TabIcon("document_folder_20_regular"));

            var tabs = new List<DetailBaseTabModel>() { tabsGeneral };

            // The organization tab appears only when the person has an account.
            if (PersonDetail.PersonDetail.liAccountId != null )
            {
                tabs.Add(tabsOrganization);
            }
            
            if (PersonDetail.PersonDetail.HaveSubordinate())
            {
                tabs.Add(tabsSubordinates);
            }

           

            // The asset tab needs AM to be activated and a person who is not a guest. The viewer
            // must also be that person, hold any AM role, or have the person as a subordinate.
            if (ActivationHelper.IsAmActivated && !PersonDetail.PersonDetail.bPersonGuest)
            {
                if (Id == PersonPrincipal.CurrentPersonId || PersonPrincipal.CurrentPerson.HaveAnyAMRole() || (Id != PersonPrincipal.CurrentPersonId && PersonPrincipal.CurrentPerson.HaveSubordinate(Id)))
                {
                    tabs.Add(tabsAsset);
                }
            }
               
            
            // The documents tab appears only on the viewer's own page and only with a node id
            // above 0, since the documents tab model reads the current user's data.
            if (Id == PersonPrincipal.CurrentPersonId && PersonPrincipal.Current.UserNodeId > 0)
            {
                tabs.Add(tabsDocuments);
            }

            return tabs;

        }

        public string GetURl(int id, string tab)
        {
            // Route values id and tab select the person and the tab.
            return UrlHelper.Action("Detail", "Person", new { id, tab = tab });
        }

    }
}
