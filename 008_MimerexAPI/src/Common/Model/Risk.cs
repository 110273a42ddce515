/*
 * Holds a fixed table that rates how likely each threat is to occur when a given vulnerability is
 * present, plus two factories that list every threat and every vulnerability as named Risk items.
 * A caller picks one item from Threats() and one from Vulnerabilities(), joins their Threat and
 * Vulnerability values into a tuple key, and reads the rating from ThreatOccurrenceLikelihoodMap.
 * The table has one entry for each of the 16 threats paired with each of the 11 vulnerabilities
 * those factories return, so every such pair finds a key. The table is a single static instance
 * shared by all callers, while each factory call builds fresh items whose NodeId can be set
 * afterwards.
 */
namespace Mimerex.API.Common.Model;

using System.Collections.Generic;
using Mimerex.API.Resources;

/// <summary>
/// A Risk item stands for either one threat or one vulnerability, never both: each constructor
/// fills one of the two nullable type properties and leaves the other null, so code reading an item
/// must check which one HasValue. The static table below is built by the type initializer on first
/// use of Risk, and the collection initializer calls Add for each entry. A duplicated key therefore
/// throws during type initialization, and every later use of Risk then fails with
/// TypeInitializationException. Being internal, the type and its table are reachable only from
/// inside this assembly.
/// </summary>
internal class Risk
{
    /// <summary>
    /// Maps a (threat, vulnerability) pair to one of five levels (None, Low, Medium, High or
    /// Critical) for how likely that threat is through that weakness. Entries form sixteen groups
    /// of eleven, one group per threat. Each group lists the vulnerabilities in the same order that
    /// Vulnerabilities() returns them. The indexer throws KeyNotFoundException for an absent pair,
    /// whereas TryGetValue returns false and leaves the default level in its out value. The field
    /// is not readonly and holds one shared mutable dictionary, so an edit or reassignment at
    /// runtime is seen by every caller in the process. Example: (MaliciousCode, OutdatedAssets)
    /// gives Critical, while (IdentityTheft, InadequateSecurityArchitecture) gives None.
    /// </summary>
    public static Dictionary<(ThreatType, VulnerabilityType), ThreatOccurrenceLikelihood> ThreatOccurrenceLikelihoodMap = new Dictionary<(ThreatType, VulnerabilityType), ThreatOccurrenceLikelihood>
    {
      // Violation of Security Policies
      { (ThreatType.ViolationSecurityPolicies, VulnerabilityType.InsufficientAssetMaintenance), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.ViolationSecurityPolicies, VulnerabilityType.OutdatedAssets), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.ViolationSecurityPolicies, VulnerabilityType.InsufficientPerimeterProtection), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.ViolationSecurityPolicies, VulnerabilityType.InsufficientSecurityAwareness), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.ViolationSecurityPolicies, VulnerabilityType.ImproperAccessConfiguration), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.ViolationSecurityPolicies, VulnerabilityType.InsufficientPersonnelMonitoring), ThreatOccurrenceLikelihood.Medium },
      { (ThreatType.ViolationSecurityPolicies, VulnerabilityType.InsufficientSecurityRules), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.ViolationSecurityPolicies, VulnerabilityType.InsufficientAssetProtection), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.ViolationSecurityPolicies, VulnerabilityType.InadequateSecurityArchitecture), ThreatOccurrenceLikelihood.None },
      { (ThreatType.ViolationSecurityPolicies, VulnerabilityType.InsufficientIndependentControl), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.ViolationSecurityPolicies, VulnerabilityType.InsufficientExpertPersonnel), ThreatOccurrenceLikelihood.Low },

      // Equipment Damage or Failure
      { (ThreatType.DamageFailureEquipment, VulnerabilityType.InsufficientAssetMaintenance), ThreatOccurrenceLikelihood.High },
      { (ThreatType.DamageFailureEquipment, VulnerabilityType.OutdatedAssets), ThreatOccurrenceLikelihood.High },
      { (ThreatType.DamageFailureEquipment, VulnerabilityType.InsufficientPerimeterProtection), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.DamageFailureEquipment, VulnerabilityType.InsufficientSecurityAwareness), ThreatOccurrenceLikelihood.None },
      { (ThreatType.DamageFailureEquipment, VulnerabilityType.ImproperAccessConfiguration), ThreatOccurrenceLikelihood.None },
      { (ThreatType.DamageFailureEquipment, VulnerabilityType.InsufficientPersonnelMonitoring), ThreatOccurrenceLikelihood.None },
      { (ThreatType.DamageFailureEquipment, VulnerabilityType.InsufficientSecurityRules), ThreatOccurrenceLikelihood.None },
      { (ThreatType.DamageFailureEquipment, VulnerabilityType.InsufficientAssetProtection), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.DamageFailureEquipment, VulnerabilityType.InadequateSecurityArchitecture), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.DamageFailureEquipment, VulnerabilityType.InsufficientIndependentControl), ThreatOccurrenceLikelihood.None },
      { (ThreatType.DamageFailureEquipment, VulnerabilityType.InsufficientExpertPersonnel), ThreatOccurrenceLikelihood.Low },

      // Identity Theft
      { (ThreatType.IdentityTheft, VulnerabilityType.InsufficientAssetMaintenance), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.IdentityTheft, VulnerabilityType.OutdatedAssets), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.IdentityTheft, VulnerabilityType.InsufficientPerimeterProtection), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.IdentityTheft, VulnerabilityType.InsufficientSecurityAwareness), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.IdentityTheft, VulnerabilityType.ImproperAccessConfiguration), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.IdentityTheft, VulnerabilityType.InsufficientPersonnelMonitoring), ThreatOccurrenceLikelihood.Medium },
      { (ThreatType.IdentityTheft, VulnerabilityType.InsufficientSecurityRules), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.IdentityTheft, VulnerabilityType.InsufficientAssetProtection), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.IdentityTheft, VulnerabilityType.InadequateSecurityArchitecture), ThreatOccurrenceLikelihood.None },
      { (ThreatType.IdentityTheft, VulnerabilityType.InsufficientIndependentControl), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.IdentityTheft, VulnerabilityType.InsufficientExpertPersonnel), ThreatOccurrenceLikelihood.None },

      // Software License Violation
      { (ThreatType.SoftwareLicenseViolation, VulnerabilityType.InsufficientAssetMaintenance), ThreatOccurrenceLikelihood.None },
      { (ThreatType.SoftwareLicenseViolation, VulnerabilityType.OutdatedAssets), ThreatOccurrenceLikelihood.None },
      { (ThreatType.SoftwareLicenseViolation, VulnerabilityType.InsufficientPerimeterProtection), ThreatOccurrenceLikelihood.None },
      { (ThreatType.SoftwareLicenseViolation, VulnerabilityType.InsufficientSecurityAwareness), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.SoftwareLicenseViolation, VulnerabilityType.ImproperAccessConfiguration), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.SoftwareLicenseViolation, VulnerabilityType.InsufficientPersonnelMonitoring), ThreatOccurrenceLikelihood.None },
      { (ThreatType.SoftwareLicenseViolation, VulnerabilityType.InsufficientSecurityRules), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.SoftwareLicenseViolation, VulnerabilityType.InsufficientAssetProtection), ThreatOccurrenceLikelihood.None },
      { (ThreatType.SoftwareLicenseViolation, VulnerabilityType.InadequateSecurityArchitecture), ThreatOccurrenceLikelihood.None },
      { (ThreatType.SoftwareLicenseViolation, VulnerabilityType.InsufficientIndependentControl), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.SoftwareLicenseViolation, VulnerabilityType.InsufficientExpertPersonnel), ThreatOccurrenceLikelihood.Low },

      // Malicious Code
      { (ThreatType.MaliciousCode, VulnerabilityType.InsufficientAssetMaintenance), ThreatOccurrenceLikelihood.Critical },
      { (ThreatType.MaliciousCode, VulnerabilityType.OutdatedAssets), ThreatOccurrenceLikelihood.Critical },
      { (ThreatType.MaliciousCode, VulnerabilityType.InsufficientPerimeterProtection), ThreatOccurrenceLikelihood.Medium },
      { (ThreatType.MaliciousCode, VulnerabilityType.InsufficientSecurityAwareness), ThreatOccurrenceLikelihood.Medium },
      { (ThreatType.MaliciousCode, VulnerabilityType.ImproperAccessConfiguration), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.MaliciousCode, VulnerabilityType.InsufficientPersonnelMonitoring), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.MaliciousCode, VulnerabilityType.InsufficientSecurityRules), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.MaliciousCode, VulnerabilityType.InsufficientAssetProtection), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.MaliciousCode, VulnerabilityType.InadequateSecurityArchitecture), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.MaliciousCode, VulnerabilityType.InsufficientIndependentControl), ThreatOccurrenceLikelihood.None },
      { (ThreatType.MaliciousCode, VulnerabilityType.InsufficientExpertPersonnel), ThreatOccurrenceLikelihood.None },

      // Physical Security Breach
      { (ThreatType.PhysicalSecurityBreach, VulnerabilityType.InsufficientAssetMaintenance), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.PhysicalSecurityBreach, VulnerabilityType.OutdatedAssets), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.PhysicalSecurityBreach, VulnerabilityType.InsufficientPerimeterProtection), ThreatOccurrenceLikelihood.Medium },
      { (ThreatType.PhysicalSecurityBreach, VulnerabilityType.InsufficientSecurityAwareness), ThreatOccurrenceLikelihood.Medium },
      { (ThreatType.PhysicalSecurityBreach, VulnerabilityType.ImproperAccessConfiguration), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.PhysicalSecurityBreach, VulnerabilityType.InsufficientPersonnelMonitoring), ThreatOccurrenceLikelihood.Medium },
      { (ThreatType.PhysicalSecurityBreach, VulnerabilityType.InsufficientSecurityRules), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.PhysicalSecurityBreach, VulnerabilityType.InsufficientAssetProtection), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.PhysicalSecurityBreach, VulnerabilityType.InadequateSecurityArchitecture), ThreatOccurrenceLikelihood.None },
      { (ThreatType.PhysicalSecurityBreach, VulnerabilityType.InsufficientIndependentControl), ThreatOccurrenceLikelihood.None },
      { (ThreatType.PhysicalSecurityBreach, VulnerabilityType.InsufficientExpertPersonnel), ThreatOccurrenceLikelihood.None },

      // Communication Services Interruption
      { (ThreatType.CommunicationServicesInterruption, VulnerabilityType.InsufficientAssetMaintenance), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.CommunicationServicesInterruption, VulnerabilityType.OutdatedAssets), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.CommunicationServicesInterruption, VulnerabilityType.InsufficientPerimeterProtection), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.CommunicationServicesInterruption, VulnerabilityType.InsufficientSecurityAwareness), ThreatOccurrenceLikelihood.None },
      { (ThreatType.CommunicationServicesInterruption, VulnerabilityType.ImproperAccessConfiguration), ThreatOccurrenceLikelihood.None },
      { (ThreatType.CommunicationServicesInterruption, VulnerabilityType.InsufficientPersonnelMonitoring), ThreatOccurrenceLikelihood.None },
      { (ThreatType.CommunicationServicesInterruption, VulnerabilityType.InsufficientSecurityRules), ThreatOccurrenceLikelihood.Critical },
      { (ThreatType.CommunicationServicesInterruption, VulnerabilityType.InsufficientAssetProtection), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.CommunicationServicesInterruption, VulnerabilityType.InadequateSecurityArchitecture), ThreatOccurrenceLikelihood.None },
      { (ThreatType.CommunicationServicesInterruption, VulnerabilityType.InsufficientIndependentControl), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.CommunicationServicesInterruption, VulnerabilityType.InsufficientExpertPersonnel), ThreatOccurrenceLikelihood.None },

      // Data Modification Abuse
      { (ThreatType.DataModificationAbuse, VulnerabilityType.InsufficientAssetMaintenance), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.DataModificationAbuse, VulnerabilityType.OutdatedAssets), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.DataModificationAbuse, VulnerabilityType.InsufficientPerimeterProtection), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.DataModificationAbuse, VulnerabilityType.InsufficientSecurityAwareness), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.DataModificationAbuse, VulnerabilityType.ImproperAccessConfiguration), ThreatOccurrenceLikelihood.Medium },
      { (ThreatType.DataModificationAbuse, VulnerabilityType.InsufficientPersonnelMonitoring), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.DataModificationAbuse, VulnerabilityType.InsufficientSecurityRules), ThreatOccurrenceLikelihood.Medium },
      { (ThreatType.DataModificationAbuse, VulnerabilityType.InsufficientAssetProtection), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.DataModificationAbuse, VulnerabilityType.InadequateSecurityArchitecture), ThreatOccurrenceLikelihood.None },
      { (ThreatType.DataModificationAbuse, VulnerabilityType.InsufficientIndependentControl), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.DataModificationAbuse, VulnerabilityType.InsufficientExpertPersonnel), ThreatOccurrenceLikelihood.None },

      // Asset Loss or Damage
      { (ThreatType.AssetLossOrDamage, VulnerabilityType.InsufficientAssetMaintenance), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.AssetLossOrDamage, VulnerabilityType.OutdatedAssets), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.AssetLossOrDamage, VulnerabilityType.InsufficientPerimeterProtection), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.AssetLossOrDamage, VulnerabilityType.InsufficientSecurityAwareness), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.AssetLossOrDamage, VulnerabilityType.ImproperAccessConfiguration), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.AssetLossOrDamage, VulnerabilityType.InsufficientPersonnelMonitoring), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.AssetLossOrDamage, VulnerabilityType.InsufficientSecurityRules), ThreatOccurrenceLikelihood.Medium },
      { (ThreatType.AssetLossOrDamage, VulnerabilityType.InsufficientAssetProtection), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.AssetLossOrDamage, VulnerabilityType.InadequateSecurityArchitecture), ThreatOccurrenceLikelihood.None },
      { (ThreatType.AssetLossOrDamage, VulnerabilityType.InsufficientIndependentControl), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.AssetLossOrDamage, VulnerabilityType.InsufficientExpertPersonnel), ThreatOccurrenceLikelihood.None },

      // Supplier Contract Breach
      { (ThreatType.SupplierContractBreach, VulnerabilityType.InsufficientAssetMaintenance), ThreatOccurrenceLikelihood.None },
      { (ThreatType.SupplierContractBreach, VulnerabilityType.OutdatedAssets), ThreatOccurrenceLikelihood.None },
      { (ThreatType.SupplierContractBreach, VulnerabilityType.InsufficientPerimeterProtection), ThreatOccurrenceLikelihood.None },
      { (ThreatType.SupplierContractBreach, VulnerabilityType.InsufficientSecurityAwareness), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.SupplierContractBreach, VulnerabilityType.ImproperAccessConfiguration), ThreatOccurrenceLikelihood.Critical },
      { (ThreatType.SupplierContractBreach, VulnerabilityType.InsufficientPersonnelMonitoring), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.SupplierContractBreach, VulnerabilityType.InsufficientSecurityRules), ThreatOccurrenceLikelihood.High },
      { (ThreatType.SupplierContractBreach, VulnerabilityType.InsufficientAssetProtection), ThreatOccurrenceLikelihood.High },
      { (ThreatType.SupplierContractBreach, VulnerabilityType.InadequateSecurityArchitecture), ThreatOccurrenceLikelihood.None },
      { (ThreatType.SupplierContractBreach, VulnerabilityType.InsufficientIndependentControl), ThreatOccurrenceLikelihood.High },
      { (ThreatType.SupplierContractBreach, VulnerabilityType.InsufficientExpertPersonnel), ThreatOccurrenceLikelihood.Low },

      // Employee Errors
      { (ThreatType.EmployeeErrors, VulnerabilityType.InsufficientAssetMaintenance), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.EmployeeErrors, VulnerabilityType.OutdatedAssets), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.EmployeeErrors, VulnerabilityType.InsufficientPerimeterProtection), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.EmployeeErrors, VulnerabilityType.InsufficientSecurityAwareness), ThreatOccurrenceLikelihood.Critical },
      { (ThreatType.EmployeeErrors, VulnerabilityType.ImproperAccessConfiguration), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.EmployeeErrors, VulnerabilityType.InsufficientPersonnelMonitoring), ThreatOccurrenceLikelihood.Medium },
      { (ThreatType.EmployeeErrors, VulnerabilityType.InsufficientSecurityRules), ThreatOccurrenceLikelihood.High },
      { (ThreatType.EmployeeErrors, VulnerabilityType.InsufficientAssetProtection), ThreatOccurrenceLikelihood.High },
      { (ThreatType.EmployeeErrors, VulnerabilityType.InadequateSecurityArchitecture), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.EmployeeErrors, VulnerabilityType.InsufficientIndependentControl), ThreatOccurrenceLikelihood.High },
      { (ThreatType.EmployeeErrors, VulnerabilityType.InsufficientExpertPersonnel), ThreatOccurrenceLikelihood.Low },

      // Internal Resource Abuse
      { (ThreatType.InternalResourceAbuse, VulnerabilityType.InsufficientAssetMaintenance), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.InternalResourceAbuse, VulnerabilityType.OutdatedAssets), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.InternalResourceAbuse, VulnerabilityType.InsufficientPerimeterProtection), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.InternalResourceAbuse, VulnerabilityType.InsufficientSecurityAwareness), ThreatOccurrenceLikelihood.None },
      { (ThreatType.InternalResourceAbuse, VulnerabilityType.ImproperAccessConfiguration), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.InternalResourceAbuse, VulnerabilityType.InsufficientPersonnelMonitoring), ThreatOccurrenceLikelihood.Medium },
      { (ThreatType.InternalResourceAbuse, VulnerabilityType.InsufficientSecurityRules), ThreatOccurrenceLikelihood.High },
      { (ThreatType.InternalResourceAbuse, VulnerabilityType.InsufficientAssetProtection), ThreatOccurrenceLikelihood.Medium },
      { (ThreatType.InternalResourceAbuse, VulnerabilityType.InadequateSecurityArchitecture), ThreatOccurrenceLikelihood.None },
      { (ThreatType.InternalResourceAbuse, VulnerabilityType.InsufficientIndependentControl), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.InternalResourceAbuse, VulnerabilityType.InsufficientExpertPersonnel), ThreatOccurrenceLikelihood.None },

      // Critical Service Disruption
      { (ThreatType.CriticalServiceDisruption, VulnerabilityType.InsufficientAssetMaintenance), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.CriticalServiceDisruption, VulnerabilityType.OutdatedAssets), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.CriticalServiceDisruption, VulnerabilityType.InsufficientPerimeterProtection), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.CriticalServiceDisruption, VulnerabilityType.InsufficientSecurityAwareness), ThreatOccurrenceLikelihood.None },
      { (ThreatType.CriticalServiceDisruption, VulnerabilityType.ImproperAccessConfiguration), ThreatOccurrenceLikelihood.None },
      { (ThreatType.CriticalServiceDisruption, VulnerabilityType.InsufficientPersonnelMonitoring), ThreatOccurrenceLikelihood.None },
      { (ThreatType.CriticalServiceDisruption, VulnerabilityType.InsufficientSecurityRules), ThreatOccurrenceLikelihood.High },
      { (ThreatType.CriticalServiceDisruption, VulnerabilityType.InsufficientAssetProtection), ThreatOccurrenceLikelihood.Medium },
      { (ThreatType.CriticalServiceDisruption, VulnerabilityType.InadequateSecurityArchitecture), ThreatOccurrenceLikelihood.None },
      { (ThreatType.CriticalServiceDisruption, VulnerabilityType.InsufficientIndependentControl), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.CriticalServiceDisruption, VulnerabilityType.InsufficientExpertPersonnel), ThreatOccurrenceLikelihood.None },

      // Targeted Cyberattack
      { (ThreatType.TargetedCyberattack, VulnerabilityType.InsufficientAssetMaintenance), ThreatOccurrenceLikelihood.Medium },
      { (ThreatType.TargetedCyberattack, VulnerabilityType.OutdatedAssets), ThreatOccurrenceLikelihood.Medium },
      { (ThreatType.TargetedCyberattack, VulnerabilityType.InsufficientPerimeterProtection), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.TargetedCyberattack, VulnerabilityType.InsufficientSecurityAwareness), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.TargetedCyberattack, VulnerabilityType.ImproperAccessConfiguration), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.TargetedCyberattack, VulnerabilityType.InsufficientPersonnelMonitoring), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.TargetedCyberattack, VulnerabilityType.InsufficientSecurityRules), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.TargetedCyberattack, VulnerabilityType.InsufficientAssetProtection), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.TargetedCyberattack, VulnerabilityType.InadequateSecurityArchitecture), ThreatOccurrenceLikelihood.None },
      { (ThreatType.TargetedCyberattack, VulnerabilityType.InsufficientIndependentControl), ThreatOccurrenceLikelihood.None },
      { (ThreatType.TargetedCyberattack, VulnerabilityType.InsufficientExpertPersonnel), ThreatOccurrenceLikelihood.None },

      // Removable Storage Abuse
      { (ThreatType.RemovableStorageAbuse, VulnerabilityType.InsufficientAssetMaintenance), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.RemovableStorageAbuse, VulnerabilityType.OutdatedAssets), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.RemovableStorageAbuse, VulnerabilityType.InsufficientPerimeterProtection), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.RemovableStorageAbuse, VulnerabilityType.InsufficientSecurityAwareness), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.RemovableStorageAbuse, VulnerabilityType.ImproperAccessConfiguration), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.RemovableStorageAbuse, VulnerabilityType.InsufficientPersonnelMonitoring), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.RemovableStorageAbuse, VulnerabilityType.InsufficientSecurityRules), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.RemovableStorageAbuse, VulnerabilityType.InsufficientAssetProtection), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.RemovableStorageAbuse, VulnerabilityType.InadequateSecurityArchitecture), ThreatOccurrenceLikelihood.None },
      { (ThreatType.RemovableStorageAbuse, VulnerabilityType.InsufficientIndependentControl), ThreatOccurrenceLikelihood.None },
      { (ThreatType.RemovableStorageAbuse, VulnerabilityType.InsufficientExpertPersonnel), ThreatOccurrenceLikelihood.None },

      // Electronic Communication Attack
      { (ThreatType.ElectronicCommunicationAttack, VulnerabilityType.InsufficientAssetMaintenance), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.ElectronicCommunicationAttack, VulnerabilityType.OutdatedAssets), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.ElectronicCommunicationAttack, VulnerabilityType.InsufficientPerimeterProtection), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.ElectronicCommunicationAttack, VulnerabilityType.InsufficientSecurityAwareness), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.ElectronicCommunicationAttack, VulnerabilityType.ImproperAccessConfiguration), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.ElectronicCommunicationAttack, VulnerabilityType.InsufficientPersonnelMonitoring), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.ElectronicCommunicationAttack, VulnerabilityType.InsufficientSecurityRules), ThreatOccurrenceLikelihood.None },
      { (ThreatType.ElectronicCommunicationAttack, VulnerabilityType.InsufficientAssetProtection), ThreatOccurrenceLikelihood.None },
      { (ThreatType.ElectronicCommunicationAttack, VulnerabilityType.InadequateSecurityArchitecture), ThreatOccurrenceLikelihood.Low },
      { (ThreatType.ElectronicCommunicationAttack, VulnerabilityType.InsufficientIndependentControl), ThreatOccurrenceLikelihood.None },
      { (ThreatType.ElectronicCommunicationAttack, VulnerabilityType.InsufficientExpertPersonnel), ThreatOccurrenceLikelihood.None }
    };

    /// <summary>
    /// Optional link to a node identifier. It starts as null under both constructors and is the
    /// only settable property, so it is the one value a caller can attach after creation. Neither
    /// factory sets it, so every item from Threats() or Vulnerabilities() comes back with NodeId
    /// null.
    /// </summary>
    public int? NodeId { get; set; }

    /// <summary>
    /// Assigned only by the threat constructor and null on items built from a VulnerabilityType.
    /// Its Value forms the first half of a ThreatOccurrenceLikelihoodMap key. Reading Value on a
    /// vulnerability item throws InvalidOperationException, so check HasValue before building a key
    /// from an arbitrary item.
    /// </summary>
    public ThreatType? Threat { get; }

    /// <summary>
    /// Assigned only by the vulnerability constructor and null on threat items. Its Value supplies
    /// the second half of a map key. Example: Vulnerabilities()[1] has Value OutdatedAssets, and
    /// Threats()[4] has Threat MaliciousCode. The key (MaliciousCode, OutdatedAssets) then reads
    /// Critical from the map.
    /// </summary>
    public VulnerabilityType? Vulnerability { get; }

    /// <summary>
    /// Display text for the item, assigned once in either constructor and read-only afterwards. The
    /// factories fill it from the Localization property named by prefixing Threat or Vulnerability
    /// to the enum member. For example, ThreatType.MaliciousCode takes its text from
    /// Localization.ThreatMaliciousCode.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Builds a threat item: Threat receives the given type, while Vulnerability and NodeId stay
    /// null. The name is stored as passed, with no check for null or empty text. Which of the two
    /// constructors runs is decided at compile time by the enum type of the first argument.
    /// </summary>
    public Risk(ThreatType type, string name)
    {
        // Only Threat is written here, so Vulnerability keeps the default null of its nullable
        // type, and the item can never serve as the vulnerability half of a key.
        Threat = type;
        // Name is get-only, so this constructor and its vulnerability twin are the only places its
        // value can be set.
        Name = name;
    }

    /// <summary>
    /// Builds a vulnerability item, mirroring the threat constructor: Vulnerability receives the
    /// type and Threat is left null. Like the threat constructor, it accepts the name without
    /// validation and leaves NodeId unset.
    /// </summary>
    public Risk(VulnerabilityType type, string name)
    {
        // Only Vulnerability is written, so Threat stays null and the item can never supply the
        // threat half of a key.
        Vulnerability = type;
        Name = name;
    }

    /// <summary>
    /// Returns a newly built list of 16 threat items in the same order as the groups in
    /// ThreatOccurrenceLikelihoodMap. Index 0 is ViolationSecurityPolicies and index 15 is
    /// ElectronicCommunicationAttack. Every call allocates a fresh list and fresh Risk objects, so
    /// adding, removing or setting NodeId on one result leaves later results untouched. Each name
    /// is read from Localization during the call, so a list carries whatever text those properties
    /// return at that moment.
    /// </summary>
    public static List<Risk> Threats()
    {
        // Each threat listed here matches one group of eleven entries in the map. The groups
        // holding a Critical rating are MaliciousCode (for InsufficientAssetMaintenance and
        // OutdatedAssets), CommunicationServicesInterruption, SupplierContractBreach and
        // EmployeeErrors. A threat added to this list without its own group of eleven map entries
        // would produce pairs that find no key.
        return new List<Risk>
        {
            new Risk(ThreatType.ViolationSecurityPolicies, Localization.ThreatViolationSecurityPolicies),
            new Risk(ThreatType.DamageFailureEquipment, Localization.ThreatDamageFailureEquipment),
            new Risk(ThreatType.IdentityTheft, Localization.ThreatIdentityTheft),
            new Risk(ThreatType.SoftwareLicenseViolation, Localization.ThreatSoftwareLicenseViolation),
            new Risk(ThreatType.MaliciousCode, Localization.ThreatMaliciousCode),
            new Risk(ThreatType.PhysicalSecurityBreach, Localization.ThreatPhysicalSecurityBreach),
            new Risk(ThreatType.CommunicationServicesInterruption, Localization.ThreatCommunicationServicesInterruption),
            new Risk(ThreatType.DataModificationAbuse, Localization.ThreatDataModificationAbuse),
            new Risk(ThreatType.AssetLossOrDamage, Localization.ThreatAssetLossOrDamage),
            new Risk(ThreatType.SupplierContractBreach, Localization.ThreatSupplierContractBreach),
            new Risk(ThreatType.EmployeeErrors, Localization.ThreatEmployeeErrors),
            new Risk(ThreatType.InternalResourceAbuse, Localization.ThreatInternalResourceAbuse),
            new Risk(ThreatType.CriticalServiceDisruption, Localization.ThreatCriticalServiceDisruption),
            new Risk(ThreatType.TargetedCyberattack, Localization.ThreatTargetedCyberattack),
            new Risk(ThreatType.RemovableStorageAbuse, Localization.ThreatRemovableStorageAbuse),
            new Risk(ThreatType.ElectronicCommunicationAttack, Localization.ThreatElectronicCommunicationAttack)
        };
    }

    /// <summary>
    /// Returns a newly built list of the 11 vulnerability items, in the same order the
    /// vulnerabilities appear inside every threat group of the map. Index 0 is
    /// InsufficientAssetMaintenance and index 10 is InsufficientExpertPersonnel. As with Threats(),
    /// every call allocates a new list and new items with NodeId null and names read from
    /// Localization at call time.
    /// </summary>
    public static List<Risk> Vulnerabilities()
    {
        // Pairing any element of this list with any element of Threats() gives 16 × 11 = 176
        // combinations, and the map holds exactly one entry for each. Example:
        // Vulnerabilities()[6] (InsufficientSecurityRules) with Threats()[6]
        // (CommunicationServicesInterruption) yields Critical. A vulnerability added here would
        // need a matching entry in each of the sixteen map groups, or its pairs would have no key.
        return new List<Risk>
        {
            new Risk(VulnerabilityType.InsufficientAssetMaintenance, Localization.VulnerabilityInsufficientAssetMaintenance),
            new Risk(VulnerabilityType.OutdatedAssets, Localization.VulnerabilityOutdatedAssets),
            new Risk(VulnerabilityType.InsufficientPerimeterProtection, Localization.VulnerabilityInsufficientPerimeterProtection),
            new Risk(VulnerabilityType.InsufficientSecurityAwareness, Localization.VulnerabilityInsufficientSecurityAwareness),
            new Risk(VulnerabilityType.ImproperAccessConfiguration, Localization.VulnerabilityImproperAccessConfiguration),
            new Risk(VulnerabilityType.InsufficientPersonnelMonitoring, Localization.VulnerabilityInsufficientPersonnelMonitoring),
            new Risk(VulnerabilityType.InsufficientSecurityRules, Localization.VulnerabilityInsufficientSecurityRules),
            new Risk(VulnerabilityType.InsufficientAssetProtection, Localization.VulnerabilityInsufficientAssetProtection),
            new Risk(VulnerabilityType.InadequateSecurityArchitecture, Localization.VulnerabilityInadequateSecurityArchitecture),
            new Risk(VulnerabilityType.InsufficientIndependentControl, Localization.VulnerabilityInsufficientIndependentControl),
            new Risk(VulnerabilityType.InsufficientExpertPersonnel, Localization.VulnerabilityInsufficientExpertPersonnel)
        };
    }
}
