/*
 * Holds an optional health id and its description for an object.
 */
namespace Mimerex.WebApp.Models.AM.Health
{
    public class ObjectHealthModel
    {
        public int? HealthId { get; set; }
        public string Description { get; set; }

        public ObjectHealthModel() { }
    }
}
