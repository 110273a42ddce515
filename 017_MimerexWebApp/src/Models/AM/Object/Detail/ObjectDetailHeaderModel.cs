/*
 * Maps a loaded Node and the caller's navigation, rights and template values into the header shown
 * above an object's detail page. The five-argument constructor does all the mapping. The
 * six-argument one chains to it first and then only adds the health view model, so Health stays
 * null when the shorter form is used.
 */
using System.Collections.Generic;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.ViewModels;

namespace Mimerex.WebApp.Models.AM.Object.Detail
{
    public class ObjectDetailHeaderModel : DetailBaseHeaderInfoModel
    {
        public int ObjectId { get; set; }
        public int ObjectClassId { get; set; }
        public string ObjectClass { get; set; }
        public int? IconId { get; set; }
        public bool IsUser { get; set; }
        public int DefaultTemplateId { get; set; }
        public bool RequiredPropertyAlert { get; set; }
        public bool RequiredRelationFieldAlert { get; set; }
        public bool ImportDuplicateAlert { get; set; }
        public bool UserHasRelationViewRights { get; set; }
        public List<ObjectDetailsModel.ObjectNavigation> Navigation { get; set; }
        public ObjectHealthViewModel Health { get; set; }
        public string AssetLabelHtml { get; set; }

        public ObjectDetailHeaderModel(
            int id, 
            Node node, 
            List<ObjectDetailsModel.ObjectNavigation> objectNavigations,
            bool userHasRelationViewRights,
            int defaultTemplateId, 
            ObjectHealthViewModel healthViewModel) : this(id, 
                                                          node, 
                                                          objectNavigations,
                                                          userHasRelationViewRights,
                                                          defaultTemplateId)
        {
            this.Health = healthViewModel;
        }

        public ObjectDetailHeaderModel(
            int id,
            Node node,
            List<ObjectDetailsModel.ObjectNavigation> objectNavigations,
            bool userHasRelationViewRights,
            int defaultTemplateId)
        {
            this.ObjectId = id;
            this.ObjectClassId = node.lintClassId;
            this.Path = "~/Views/AM/Object/Detail/_Header.cshtml";
            this.Name = node.txtName;
            this.ObjectClass = node.LocalizedClassName;
            this.IconId = node.lintIconId;
            // True only when the node's class id equals the User class code cast to int; every
            // other class gives false.
            this.IsUser = node.lintClassId == (int)tblClass.ClassCode.User;
            this.Navigation = objectNavigations;
            // The required-property alert is shown only for an active node. A node flagged as
            // missing required properties gets false here when its IsActive is not true.
            this.RequiredPropertyAlert = node.RequiredPropertyAlert && node.IsActive == true;
            this.RequiredRelationFieldAlert = node.RequiredRelationFieldAlert;
            this.ImportDuplicateAlert = node.ImportDuplicateAlert;
            this.AssetLabelHtml = node.AssetLabelHtml;
            this.UserHasRelationViewRights = userHasRelationViewRights;
            this.DefaultTemplateId = defaultTemplateId;
            // Builds the link to the Object controller's Index action, passing the object id as
            // the route value named id.
            this.Url = UrlHelper.Action("Index", "Object", new{ id });
        }
    }
}
