/*
 * Sets whether kind values are optional, all required or partly required, with fixed numbers 0 to
 * 2.
 */
using System.ComponentModel.DataAnnotations;

namespace Mimerex.WebApp.Models.Admin.PropertyDefinitions
{
    public enum KindValueCheckType
    {
        Optional = 0,
        AllRequired = 1,
        SomeRequired = 2,
    }
}
