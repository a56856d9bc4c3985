/*
 * Pairs a settable caption with a list of file types that is only filled, never replaced.
 */
using System.Collections.Generic;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Provider;

namespace Dental.Utils.Core.IO;

public class FileTypeChoice
{
    public string Caption { get; set; }
    public List<string> FileTypes { get; } = new();
}
