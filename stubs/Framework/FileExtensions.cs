// Stands in for outside code: the maker's framework library (BellaLin.Framework.Net5).
namespace BellaLin.Framework.Net5.IO;

public static class FileExtensions
{
    /// <summary>Creates the directory part of <paramref name="filePath"/> when it is missing.</summary>
    public static void EnsureBaseDirectory(string filePath)
    {
        var directory = string.IsNullOrWhiteSpace(filePath) ? null : Path.GetDirectoryName(Path.GetFullPath(filePath));
        if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
    }
}
