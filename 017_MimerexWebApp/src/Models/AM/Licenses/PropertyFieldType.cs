/*
 * Lists the kinds of license property field, numbered implicitly from 0 in declaration order.
 */
using System;

namespace Mimerex.WebApp.Models.AM.Licenses
{
    public enum PropertyFieldType
    {
        ActivationKey,
        CostCentre,
        InventoryNum,
        ProductName,
        Version,
        Edition,
        Platform
    }
}
