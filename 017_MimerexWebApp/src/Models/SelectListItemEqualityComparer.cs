/*
 * Compares select-list items by their Value string alone, so items with equal values count as
 * duplicates in set and distinct operations.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Mimerex.WebApp.Models
{
    public class SelectListItemEqualityComparer : IEqualityComparer<SelectListItem>
    {
        public bool Equals(SelectListItem c1, SelectListItem c2)
        {
            return c1.Value == c2.Value;
        }

        public int GetHashCode(SelectListItem obj)
        {
            return obj.Value.GetHashCode();
        }
    }
}
