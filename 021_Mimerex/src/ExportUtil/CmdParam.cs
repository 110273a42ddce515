/*
 * Integer ids under which the export tool registers its switches.
 */
namespace Mimerex.ExportUtil
{
	public enum CmdParam { csv, db, server, con , cols, notempty, teplatefolder , where, Count }
}
