/*
 * Pairs a service ID with its settings held as a JSON string.
 */
namespace Mimerex.Service.Models.Telemetry;
public class ServiceExtAppSettings
{
    public int ServiceId { get; set; }
    public string JsonSettings { get; set; }
}
