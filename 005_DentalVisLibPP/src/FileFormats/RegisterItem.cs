/*
 * Wraps one registered resource with a numeric id, a file name that serves as a case-insensitive
 * lookup key, tags, and an optional generator that produces the data lazily. Disposing the item
 * also disposes the data when the data is disposable.
 */
using System;
using System.Collections.Generic;
using Dental.Utils.Core;

namespace Dental.VisLibPP.FileFormats;

public class RegisterItem<T> : IDisposable
{
    public T?    Data { get; set; }
    public uint   Id { get; set; }
    public string FileName { get; set; }
    public string FileNameAsKey => FormatKey(FileName);
    public HashSet<string> Tags { get; set; } = new();

    /// <summary>
    /// Subclasses override this to normalise keys further, and KeyMatches runs both sides through
    /// it.
    /// </summary>
    protected virtual string? FormatKey(string fn)
    {
        return fn?.ToLower();
    }
    
    public bool KeyMatches(string key)
    {
        return FormatKey(key) == FileNameAsKey;
    } 
    
    public delegate T GeneratorFunc();
    public GeneratorFunc? Generator { get; set; }
    public bool RequiresGeneration => Data == null && Generator != null;
    /// <summary>
    /// Runs the generator only when no data is set, and returns true only if it ran. Any exception
    /// is logged and rethrown, and Data is left unchanged.
    /// </summary>
    public bool GenerateIfRequired()
    {
        if (!RequiresGeneration)
        {
            return false;
        }

        try
        {
            Data = Generator!();
        }
        catch (Exception e)
        {
            RunningLog.Instance.LogException(e);
            throw;
        }
        return true;
    }

    public void Dispose()
    {
        (Data as IDisposable)?.Dispose();
    }
}
