/*
 * Immutable record pairing a folder path with the files found in it.
 */
namespace Mimerex.API.AM.Model.SwLibrary;
 
public record SwFolderDto(string Path, SwFileDto[] Files);
