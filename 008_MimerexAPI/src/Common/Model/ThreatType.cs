namespace Mimerex.API.Common.Model;

/// <summary>
/// The threats of the risk-management catalogue (Risk.Threats()), in catalogue order.
/// </summary>
public enum ThreatType
{
    ViolationSecurityPolicies,
    DamageFailureEquipment,
    IdentityTheft,
    SoftwareLicenseViolation,
    MaliciousCode,
    PhysicalSecurityBreach,
    CommunicationServicesInterruption,
    DataModificationAbuse,
    AssetLossOrDamage,
    SupplierContractBreach,
    EmployeeErrors,
    InternalResourceAbuse,
    CriticalServiceDisruption,
    TargetedCyberattack,
    RemovableStorageAbuse,
    ElectronicCommunicationAttack
}
