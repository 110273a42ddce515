// Stand-in for the IWshRuntimeLibrary types (Windows Script Host Object Model), which a COM
// reference generates on Windows only: the members LinkService calls, as plain interfaces. The
// object created from the WshShell CLSID does not implement them, so reading an ordinary shortcut
// ends in LinkService's own catch ("Error resolving standard link").
namespace IWshRuntimeLibrary;

public interface WshShell
{
    object CreateShortcut(string PathLink);
}

public interface IWshShortcut
{
    string TargetPath { get; set; }
}
