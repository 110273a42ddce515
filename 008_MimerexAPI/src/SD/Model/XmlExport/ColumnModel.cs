namespace Mimerex.API.SD.Model.XmlExport;

public class ColumnModel
{
}
