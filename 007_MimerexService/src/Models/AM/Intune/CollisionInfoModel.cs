namespace Mimerex.Service.Models.AM.Intune
{
    /// <summary>
    /// Informace o koliznich
    /// </summary>
    public class CollisionInfoModel
    {
        /// <summary>
        /// Je-li zařízení kolize importovaná v mimerex
        /// </summary>
        public bool PresentBeforeImport { get; set; }

        /// <summary>
        /// Objekty, které koliduji s důledním při pokusu o ignore import
        /// </summary>
        public List<ManagedDeviceModel> CollidingObjects { get; set; } = new();
    }
}
