using System;
using System.Collections.Generic;

namespace Dental.Utils.Core.IO;

/// <summary>
/// The MIME type of a file from its extension, for the file kinds the program stores and sends.
/// </summary>
public class FileExtensionContentTypeProvider
{
    public static FileExtensionContentTypeProvider Instance { get; } = new();

    private readonly Dictionary<string, string> _mappings = new(StringComparer.OrdinalIgnoreCase)
    {
        { ".txt", "text/plain" },
        { ".log", "text/plain" },
        { ".csv", "text/csv" },
        { ".xml", "application/xml" },
        { ".json", "application/json" },
        { ".html", "text/html" },
        { ".htm", "text/html" },
        { ".pdf", "application/pdf" },
        { ".zip", "application/zip" },
        { ".png", "image/png" },
        { ".jpg", "image/jpeg" },
        { ".jpeg", "image/jpeg" },
        { ".gif", "image/gif" },
        { ".bmp", "image/bmp" },
        { ".tif", "image/tiff" },
        { ".tiff", "image/tiff" },
        { ".webp", "image/webp" },
        { ".svg", "image/svg+xml" },
        { ".stl", "model/stl" },
        { ".obj", "model/obj" },
        { ".ply", "application/ply" },
        { ".dcm", "application/dicom" },
    };

    /// <summary>False, with a null type, when the path has no extension or an unknown one.</summary>
    public bool TryGetContentType(string path, out string contentType)
    {
        var extension = System.IO.Path.GetExtension(path ?? string.Empty);
        if (!string.IsNullOrEmpty(extension) && _mappings.TryGetValue(extension, out contentType))
        {
            return true;
        }

        contentType = null;
        return false;
    }
}
