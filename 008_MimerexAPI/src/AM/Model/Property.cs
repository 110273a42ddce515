namespace Mimerex.API.AM.Model;

public class Property
{
}
