/*
 * Holds the documents grid, created on construction, and the folder-set enum that document folder
 * lookups take.
 */
using Mimerex.WebApp.Models.AMDocuments;

namespace Mimerex.WebApp.ViewModels
{
    public class DocumentsViewModel
    {
        public enum DocumentFolders
        {
            All,
            Objects
        }

        public AMDocumentsGrid Grid { get; set; }

        public DocumentsViewModel()
        {
            Grid = new AMDocumentsGrid();
        }
    }
}
