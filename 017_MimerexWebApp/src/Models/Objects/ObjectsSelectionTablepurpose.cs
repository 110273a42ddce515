/*
 * Kinds of object selection table, starting with Default at 1.
 */
namespace Mimerex.WebApp.Models.Objects;

public enum ObjectsSelectionTablePurpose
{
    Default = 1,
    Computers,
    Users
}
