/*
 * Scan profile kinds with explicit values; None is 0 and so the default.
 */
namespace Mimerex.WebApp.ViewModels.AM;

public enum ScanProfileKind
{
    None = 0,
    Hw = 1,
    Sw = 2
}
