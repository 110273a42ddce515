/*
 * Carries init-only license data for display. It holds the organization, the key's modules and
 * per-module statuses, with separate lists for products and add-on modules, plus flags for SaaS
 * keys, violations and a sent change request. LicenseModuleStatus combines its individual
 * violation flags into a count flag and an overall flag.
 */
using Mimerex.ActivationKey.Modules;
using Microsoft.AspNetCore.Html;
using System;
using System.Collections.Generic;

namespace Mimerex.WebApp.Models.License;

public class LicenseDetailModel
{
    public string Organization { get; init; }
    public List<LicenseModule> Modules { get; init; }
    public List<LicenseModuleStatus> AllModuleStatuses { get; init; }
    public List<LicenseModuleStatus> Products { get; init; }
    public List<LicenseModuleStatus> AddonModules { get; init; }
    public bool isSaasKey { get; init; }
    public bool HasViolation { get; init; }
    public DateTime? RequestSent { get; init; }
    public bool ChangeRequestSent { get; init; }
}

public class LicenseModuleStatus
{
    public LicenseModule Module { get; init; }
    public bool HasExpirationViolation { get; init; }
    public bool HasSdUsersViolation { get; init; }
    public bool HasSdSolversViolation { get; init; }
    public bool HasAmComputersViolation { get; init; }
    public bool HasAmOtherObjectsViolation { get; init; }
    /// <summary>
    /// Any of the four per-kind limits being exceeded counts as a count violation, so a module over
    /// only its computer limit still reports true here.
    /// </summary>
    public bool HasCountViolation => HasSdUsersViolation || HasSdSolversViolation || HasAmComputersViolation || HasAmOtherObjectsViolation;
    /// <summary>
    /// Overall violation is an expiry problem or any count problem; neither flag is stored, both
    /// are computed on each read.
    /// </summary>
    public bool HasViolation => HasExpirationViolation || HasCountViolation;
}
