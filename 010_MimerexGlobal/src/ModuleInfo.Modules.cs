namespace Mimerex.Global
{
    public static partial class ModuleInfo
    {
        // Modules the background service's licence checks name as Module_X.ModuleId. They have no
        // number in ModuleId; each takes one of its own after the last there (5123), so no check
        // through one of them takes another module's place.
        public static class Module_LM { public const int ModuleId = 5124; }
        public static class Module_SAM_Periodic_Scan { public const int ModuleId = 5125; }
        public static class Module_SAM_Add_SD_Integration { public const int ModuleId = 5126; }
        public static class Module_SAM_SW_Library { public const int ModuleId = 5127; }
        public static class Module_SAMA { public const int ModuleId = 5128; }
        public static class Module_Service { public const int ModuleId = 5129; }
        public static class Module_Service_MaintenancePlus { public const int ModuleId = 5130; }
    }
}
