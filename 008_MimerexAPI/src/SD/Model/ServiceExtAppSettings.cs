/*
 * Pairs a service id with its settings, kept as a raw JSON string.
 */
namespace Mimerex.API.SD.Model
{
    public class ServiceExtAppSettings
    {
        public int ServiceId { get; set; }

        public string JsonSettings { get; set; }
    }   
}
