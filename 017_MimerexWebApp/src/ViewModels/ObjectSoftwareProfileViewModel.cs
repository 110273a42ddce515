/*
 * Builds the software-profile form for one or more computers or computer sets. The ids are
 * resolved through the objects service. A single object supplies its own settings and exceptions.
 * For several objects, a value is shown only where every object agrees: a profile id shared by
 * all, and the exceptions they all have in common. With no ids, or none resolved, every property
 * keeps its default.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.AM.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.AM;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Service.AM.Interfaces;

namespace Mimerex.WebApp.ViewModels
{
    /// <summary>
    /// Describes one product exception in the form: the presence id, the product id and the display
    /// name.
    /// </summary>
    public struct SoftwareProfileException
    {
        public int PresenceId { get; set; }
        public int ProductId { get; set; }
        public string ProductName { get; set; }
    }

    public class ObjectSoftwareProfileViewModel
    {
        public string ObjectIds { get; set; }
        public string FirstObjectName { get; set; }
        public string ExceptionsJson { get; set; }
        public bool IsPopup { get; set; }
        public bool AllAllowed { get; set; }
        public int? SoftwareProfileId { get; set; }
        public List<SoftwareProfileException> Exceptions { get; set; }

        public ObjectSoftwareProfileViewModel()
        {
        }

        public static async Task<ObjectSoftwareProfileViewModel> CreateAsync(
            IObjectsService objectsService, string objectIds, CancellationToken cancellationToken = default)
        {
            var viewModel = new ObjectSoftwareProfileViewModel();
            
            // A null or empty id string skips all lookups, which leaves ObjectIds, the names and
            // Exceptions unset.
            if (!string.IsNullOrEmpty(objectIds))
            {
                var objectIdsList = objectsService.GetComputersOrComputerSets(objectIds.ToIntList()).ToList();
                
                // ObjectIds holds the resolved ids rather than the input, so a set passed in may
                // come out as different ids.
                viewModel.ObjectIds = string.Join(',', objectIdsList);
                
                if (objectIdsList.Count == 1)
                {
                    // Single object
                    var node = API.AM.Object.GetById(PersonPrincipal.CurrentPersonId, objectIdsList.First());
                    // The single-object branch reads the object as the current person.
                    viewModel.FirstObjectName = node.txtName;
                    viewModel.AllAllowed = node.bSwAllAllowed;
                    viewModel.SoftwareProfileId = node.liSwProfileId;
                    var exceptions = SoftwareProfile.GetObjectsExceptions(objectIdsList).ToList();
                    viewModel.Exceptions = exceptions.Select(e => new SoftwareProfileException
                    {
                        PresenceId = e.PresenceId,
                        ProductId = e.ProductId,
                        ProductName = e.ProductName
                    }).ToList();
                }
                else if (objectIdsList.Count > 1)
                {
                    // Multiple objects - need to get them
                    var objects = await objectsService.GetObjectsAsync(objectIdsList, cancellationToken);
                    var nodes = objects;
                    // AllAllowed is true only if every selected object allows all software.
                    viewModel.AllAllowed = nodes.All(o => o.bSwAllAllowed);
                    int? firstProfileId = nodes.First().liSwProfileId;
                    // When the objects use different profiles, the id is null so that no single
                    // profile is shown.
                    viewModel.SoftwareProfileId = nodes.All(o => o.liSwProfileId == firstProfileId) 
                        ? firstProfileId 
                        : (int?)null;
                    
                    var allExceptions = SoftwareProfile.GetObjectsExceptions(objectIdsList).ToList();
                    // Keeps the product and presence pairs that appear once per object, so they
                    // are common to all.
                    var exceptions = allExceptions.GroupBy(e => new { e.ProductId, e.PresenceId })
                        .Where(g => g.Count() == objectIdsList.Count)
                        .Select(g => g.First()).ToList();
                    // Exceptions is filled only if every row falls into a common pair; otherwise
                    // it stays null. Example: with 2 objects, where A is on both and B on one,
                    // allExceptions has 3 rows and one pair is common; 1*2 is not 3, so no
                    // exceptions are shown.
                    if (exceptions.Count * objectIdsList.Count == allExceptions.Count)
                    {
                        viewModel.Exceptions = exceptions.Select(e => new SoftwareProfileException
                        {
                            PresenceId = e.PresenceId,
                            ProductId = e.ProductId,
                            ProductName = e.ProductName
                        }).ToList();
                    }
                }
            }

            return viewModel;
        }
    }
}
