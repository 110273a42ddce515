/*
 * Holds a custom view's name, URL and id. The parameterless constructor sets empty strings and
 * zero, so neither string starts out null.
 */
namespace Mimerex.Apps.API
{
    public class CustomViewDesc
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public int Id { get; set; }

        public CustomViewDesc()
        {
            this.Name = "";
            this.Url = "";
            this.Id = 0;
        }

        public CustomViewDesc(string Name, string Url, int Id)
        {
            this.Name = Name;
            this.Url = Url;
            this.Id = Id;
        }
    }
}
