/*
 * Finds which known software image a detected registry entry or file matches. LoadFromDb loads the
 * registry and file image lists and prepares regex text for patterns that cannot be compared as
 * plain strings. FindBestImageId then tests an entity against the images in list order. Image
 * string fields are SQL LIKE style patterns, a null image field matches anything, and integer
 * fields are compared exactly or against inclusive ranges. LoadFromDb must run before
 * FindBestImageId, because the image lists start unset.
 */
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Utils;
using System.Text.RegularExpressions;

namespace Mimerex.API.AM.Model.Detection.Software;

internal class SwEvalSwLibrary
{
    internal List<RegImage> RegImages { get; set; }
    internal List<FileImage> FileImages { get; set; }
    /// <summary>
    /// Maps a pattern text to its regex text. Match uses regex only for patterns that appear here.
    /// </summary>
    private Dictionary<string, string> RegExPatterns { get; set; } = [];

    /// <summary>
    /// Returns the Id of the first image in list order whose fields all match, or 0 when none does.
    /// Any SwEvalDataBase subtype other than the two handled throws InvalidCastException.
    /// </summary>
    internal int FindBestImageId(SwEvalDataBase entity)
    {
        if (entity is SwEvalDataReg datainstRegEntity)
        {
            foreach (var image in RegImages)
            {
                if (
                    Match(datainstRegEntity.DisplayName, image.DisplayName) &&
                    Match(datainstRegEntity.Publisher, image.Publisher) &&
                    Match(datainstRegEntity.DisplayVersion, image.DisplayVersion) &&
                    Match(datainstRegEntity.Path, image.Path) &&
                    Match(datainstRegEntity.Language, image.Language) &&                    
                    MatchRange(datainstRegEntity.VersionMajor, image.VersionMajorLo, image.VersionMajorHi) &&
                    MatchRange(datainstRegEntity.VersionMinor, image.VersionMinorLo, image.VersionMinorHi) &&
                    Match(datainstRegEntity.Comments, image.Comments)
                )
                {
                    return image.Id;
                }
            }
        }
        else if (entity is SwEvalDataFile datainstFile)
        {
            foreach (var image in FileImages)
            {
                if (
                    Match(datainstFile.OriginalFilename, image.OriginalFilename) &&
                    Match(datainstFile.CompanyName, image.CompanyName) &&
                    Match(datainstFile.ProductName, image.ProductName) &&
                    Match(datainstFile.Extension, image.Extension) &&
                    Match(datainstFile.Name, image.Name) &&
                    Match(datainstFile.Size, image.Size) &&
                    Match(datainstFile.ProductVersion, image.ProductVersion) &&
                    Match(datainstFile.Language, image.Language) &&
                    Match(datainstFile.FileDescription, image.FileDescription) &&
                    MatchRange(datainstFile.ProductVersionMs, image.ProductVersionMSLo, image.ProductVersionMSHi) &&
                    MatchRange(datainstFile.ProductVersionLs, image.ProductVersionLSLo, image.ProductVersionLSHi) &&
                    Match(datainstFile.Comments, image.Comments) &&
                    Match(datainstFile.FileVersion, image.FileVersion) &&
                    MatchRange(datainstFile.FileVersionMs, image.FileVersionMSLo, image.FileVersionMSHi) &&
                    MatchRange(datainstFile.FileVersionLs, image.FileVersionLSLo, image.FileVersionLSHi) &&
                    Match(datainstFile.InternalName, image.InternalName)
                    )
                {
                    return image.Id;
                }
            }
        }
        else
        {
            throw new InvalidCastException("Unexpected cast");
        }

        return 0;
    }

    /// <summary>
    /// Clears the regex map and rebuilds it from the freshly loaded images. Integer fields are not
    /// patterns, so they are not scanned.
    /// </summary>
    internal void LoadFromDb(IDetectionRepository detectionRepository)
    {
        RegExPatterns.Clear();
        // Tracks patterns seen during this load, so a pattern shared by many images is examined
        // only once.
        var processedPatterns = new Dictionary<string, bool>();
        RegImages = detectionRepository.GetRegistryImages();
        foreach (var regImage in RegImages)
        {
            CheckImageForRegEx(regImage.DisplayName, processedPatterns);
            CheckImageForRegEx(regImage.Publisher, processedPatterns);
            CheckImageForRegEx(regImage.DisplayVersion, processedPatterns);
            CheckImageForRegEx(regImage.Path, processedPatterns);
            CheckImageForRegEx(regImage.Comments, processedPatterns);
        }

        FileImages = detectionRepository.GetFileImages();
        foreach (var fileImage in FileImages)
        {
            CheckImageForRegEx(fileImage.OriginalFilename, processedPatterns);
            CheckImageForRegEx(fileImage.CompanyName, processedPatterns);
            CheckImageForRegEx(fileImage.ProductName, processedPatterns);
            CheckImageForRegEx(fileImage.Extension, processedPatterns);
            CheckImageForRegEx(fileImage.Name, processedPatterns);
            CheckImageForRegEx(fileImage.ProductVersion, processedPatterns);
            CheckImageForRegEx(fileImage.FileDescription, processedPatterns);
            CheckImageForRegEx(fileImage.Comments, processedPatterns);
            CheckImageForRegEx(fileImage.FileVersion, processedPatterns);
            CheckImageForRegEx(fileImage.InternalName, processedPatterns);
        }
        
    }

    private void CheckImageForRegEx(string? image, Dictionary<string, bool> processedPatterns)
    {
        if (image == null)
        {
            return;
        }

        // Pattern texts that CanBeSqlLikePatternComparedAsString accepts are left out, and Match
        // handles them with string calls.
        if (processedPatterns.TryAdd(image, true) && !RegExPatterns.ContainsKey(image) && !image.CanBeSqlLikePatternComparedAsString())
        {
            RegExPatterns.Add(image, image.ConvertSqlLikeToRegex());
        }
    }

    /// <summary>
    /// A null image field matches anything, and a null data value fails against a set image field.
    /// </summary>
    private bool Match(string? data, string? image)
    {
        if (image == null)
        {
            return true;
        }
        if (data == null && image != null)
        {
            return false;
        }
        if (data != null && image != null)
        {
            if (RegExPatterns.TryGetValue(image, out var regEx))
            {
                // Anchors both ends so the regex must match the whole value, not just a part of
                // it.
                var regex = new Regex("^" + regEx + "$");
                return regex.IsMatch(data);
            }

            // Traced cases: "Micro%" matches "Microsoft" by prefix, "%soft" matches it by suffix,
            // and "%cros%" matches it by substring. All comparisons are ordinal, so they are
            // case-sensitive.
            bool B = image.StartsWith('%');
            bool E = image.EndsWith('%');

            if (!B && E)
            {
                return data.StartsWith(image[..^1], StringComparison.Ordinal);
            }

            if (B && !E)
            {
                return data.EndsWith(image[1..], StringComparison.Ordinal);
            }

            // Checked before the both-ends case, because slicing "%" with [1..^1] gives an invalid
            // range and throws.
            if (image == "%")
            {
                return true;
            }

            if (B && E)
            {
                return data.Contains(image[1..^1], StringComparison.Ordinal);
            }

            // With no wildcard at either end, the image must equal the data exactly.
            return image == data;
        }

        return false;
    }

    /// <summary>
    /// A null image matches anything, a null data value fails against a set image, and otherwise
    /// the values must be equal.
    /// </summary>
    private static bool Match(int? data, int? image)
    {
        if (image == null)
        {
            return true;
        }
        if (data == null && image != null)
        {
            return false;
        }

        return data == image;
    }

    /// <summary>
    /// Bounds are inclusive and either may be open. With Lo 2 and Hi 5, a value of 5 matches and 6
    /// fails; with Lo null and Hi 5, any value up to 5 matches. A null data value fails whenever at
    /// least one bound is set.
    /// </summary>
    private static bool MatchRange(int? data, int? imageLo, int? imageHi)
    {
        if (imageLo == null && imageHi == null)
        {
            return true;
        }

        if (data == null && (imageLo != null || imageHi != null))
        {
            return false;
        }

        if (imageLo == null && data <= imageHi)
        {
            return true;
        }

        if (imageHi == null && data >= imageLo)
        {
            return true;
        }

        if (data <= imageHi && data >= imageLo)
        {
            return true;
        }

        return false;
    }
}
