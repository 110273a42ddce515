namespace Mimerex.API.Common.Model.Database;

public class KindStruct
{
}
