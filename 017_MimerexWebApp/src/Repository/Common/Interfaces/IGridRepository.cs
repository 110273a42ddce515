/*
 * Declares reading every shared view, and the ids of the shared views for one person.
 */
using Mimerex.WebApp.Models.Database;
using System.Collections.Generic;

namespace Mimerex.WebApp.Repository.Common.Interfaces;

public interface IGridRepository
{
    List<SharedViewExtended> GetAllSharedViews();
    List<int> GetAllSharedViewsForUser(int personId);
}
