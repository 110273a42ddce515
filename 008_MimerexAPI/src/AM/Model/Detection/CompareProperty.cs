namespace Mimerex.API.AM.Model.Detection;

public class CompareProperty
{
}
