/*
 * Deletes a directory and all its contents inside a started Task, so errors surface when the task
 * is awaited.
 */
using System.IO;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Infrastructure;
public static class DirectoryExtensions
{ 
    public static Task DeleteAsync(this DirectoryInfo di) => Task.Factory.StartNew(() =>
    {
        di.Delete(recursive: true);
    });
}
