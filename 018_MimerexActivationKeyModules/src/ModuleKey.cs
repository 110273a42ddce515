namespace Mimerex.ActivationKey.Modules
{
    /// <summary>
    /// Modules looked up by name rather than number. The values are this code's own and match no
    /// number of Mimerex.Global.ModuleInfo.ModuleId.
    /// </summary>
    public enum ModuleKey
    {
        CORE_Global = 6101,
        SERVICE_CENTER_Global = 6102,
        ASSET_MANAGEMENT_Global = 6103
    }
}
