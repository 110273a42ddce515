/*
 * Converts document folders and their access rights between database entities and admin edit view
 * models, with Mapperly generating the partial methods. An entity is built in two steps: the To
 * methods create the object and set its id, and the Apply methods fill every other field. The
 * Apply methods never copy the id. Reading an entity back into a view model is a single generated
 * call. For rights, that call is the default Mapperly uses whenever another mapping in this class
 * needs that type pair.
 */
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.ViewModels.Admin;
using Riok.Mapperly.Abstractions;

namespace Mimerex.WebApp.Mappers.AM
{
    [Mapper]
    internal static partial class DocumentFolderMapper
    {
        /// <summary>
        /// Builds the folder of the form's id (0 for a new one) and fills it through
        /// ApplyToDocumentFolder, so create and update share one set of mapping rules.
        /// </summary>
        public static DocumentFolder ToDocumentFolder(this EditDocumentFolderViewModel source)
        {
            var documentFolder = new DocumentFolder { id = source.id };
            ApplyToDocumentFolder(source, documentFolder);
            return documentFolder;
        }

        /// <summary>
        /// Same pattern as for folders: the right of the form's id is filled by
        /// ApplyToDocumentFolderRight, so creating and editing stay in step.
        /// </summary>
        public static DocumentFolderRight ToDocumentFolderRight(this EditDocumentFolderRightViewModel source)
        {
            var documentFolderRight = new DocumentFolderRight { id = source.id };
            ApplyToDocumentFolderRight(source, documentFolderRight);
            return documentFolderRight;
        }

        /// <summary>
        /// The id is excluded, so calling this on a loaded entity updates its fields but keeps its
        /// key, even when the form carries a different id.
        /// </summary>
        [MapperIgnoreTarget(nameof(DocumentFolder.id))]
        public static partial void ApplyToDocumentFolder(this EditDocumentFolderViewModel source, [MappingTarget] DocumentFolder target);

        [MapperIgnoreTarget(nameof(DocumentFolderRight.id))]
        public static partial void ApplyToDocumentFolderRight(this EditDocumentFolderRightViewModel source, [MappingTarget] DocumentFolderRight target);

        /// <summary>
        /// None of the listed members take part in this mapping, so the returned view model gets
        /// nothing for them from the folder.
        /// </summary>
        [MapperIgnoreSource(nameof(EditDocumentFolderViewModel.Container))]
        [MapperIgnoreSource(nameof(EditDocumentFolderViewModel.Course))]
        [MapperIgnoreSource(nameof(EditDocumentFolderViewModel.IsLastHasRight))]
        [MapperIgnoreSource(nameof(EditDocumentFolderViewModel.ParentFolderId))]
        [MapperIgnoreSource(nameof(EditDocumentFolderViewModel.ParentFolders))]
        [MapperIgnoreSource(nameof(EditDocumentFolderViewModel.Servers))]
        [MapperIgnoreSource(nameof(EditDocumentFolderViewModel.WebServers))]
        [MapperIgnoreSource(nameof(EditDocumentFolderViewModel.Database))]
        [MapperIgnoreSource(nameof(EditDocumentFolderViewModel.HomeOffice))]
        [MapperIgnoreSource(nameof(EditDocumentFolderViewModel.Laptop))]
        [MapperIgnoreSource(nameof(EditDocumentFolderViewModel.Switch))]
        [MapperIgnoreSource(nameof(EditDocumentFolderViewModel.Telephone))]
        [MapperIgnoreSource(nameof(EditDocumentFolderViewModel.VirtualMachine))]
        [MapperIgnoreSource(nameof(EditDocumentFolderViewModel.WifiRouter))]
        [MapperIgnoreSource(nameof(EditDocumentFolderViewModel.Workstation))]
        [MapperIgnoreSource(nameof(EditDocumentFolderViewModel.DocumentFolderRights))]
        public static partial EditDocumentFolderViewModel ToEditDocumentFolderViewModel(this DocumentFolder source);

        /// <summary>
        /// Default = true makes this the conversion Mapperly uses whenever another mapping in this
        /// class needs a DocumentFolderRight as an EditDocumentFolderRightViewModel.
        /// </summary>
        [UserMapping(Default = true)]
        public static partial EditDocumentFolderRightViewModel ToEditDocumentFolderRightViewModel(this DocumentFolderRight source);
    }
}
