/*
 * Portal block kinds; 7 is skipped, so Object is 8 and Form is 9.
 */
namespace Mimerex.WebApp.Models.SD.Portal;

public enum PortalBlockType
{
    News = 1,
    Service,
    Knowledge,
    Tickets,
    Assets,
    Breadcrumbs,
    Object = 8,
    Form
}
