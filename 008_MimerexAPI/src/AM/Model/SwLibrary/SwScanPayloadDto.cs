/*
 * Top-level scan payload; ScanInfo and ComputerInfo stay untyped objects, unlike Software.
 */
namespace Mimerex.API.AM.Model.SwLibrary;
 
public record SwScanPayloadDto(
    int FormatVersion,
    object ScanInfo,
    object ComputerInfo,
    SwSoftwareDto Software
);
