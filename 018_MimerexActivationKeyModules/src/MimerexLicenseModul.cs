namespace Mimerex.ActivationKey
{
    /// <summary>
    /// Module numbers by product name. The values are this code's own and match no number of
    /// Mimerex.Global.ModuleInfo.ModuleId.
    /// </summary>
    public static class MimerexLicenseModul
    {
        public const int MIMEREX_AM = 6201;
    }
}
