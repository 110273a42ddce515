namespace Mimerex.Service.Models.AM.Intune
{
    /// <summary>
    /// Model typu objektu pro kontrolu v Intune
    /// </summary>
    internal class ObjectTypeInfoModel
    {
        /// <summary>
        /// Indikace, že se jedná o cílové zařízení
        /// </summary>
        /// <remarks>
        /// Chceme Desktop/laptop/Tablet
        /// </remarks>
        public bool bComputer { get; set; }

        /// <summary>
        /// Infa o typu zařízení
        /// </summary>
        public int intClassId { get; set; }

        /// <summary>
        /// Flag that we have template device which we want to copy values from
        /// We have between 1 - template per ClassId(class device type)
        /// We need device template with ClassId to create device
        /// </summary>
        public bool HasTemplateIntuneDeviceProperty { get; set; }
    }
}
