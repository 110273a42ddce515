/*
 * Holds a free-text comment and the optional time the last request was sent.
 */
using System;

namespace Mimerex.WebApp.Models.License;

public class LicenseChangeModel
{
    public string Comment { get; set; }
    public DateTime? LastRequestSent { get; set; }
}
