// 008 names a log entity and the tenant's diagnostics logger alike: 017 calls only the logger
global using TenantDiagnosticsLog = Mimerex.API.Internal.TenantDiagnosticsLog;
