/*
 * Outcome of a listing: a success flag fixed at construction, which defaults to false, plus a list
 * of timed string entries that starts empty.
 */
using System.Collections.Generic;

namespace Dental.Utils.Core.IO;

public class FoundObjects
{
    public readonly bool Success;
    public readonly List<TimedObject<string>> Objects = new();

    public FoundObjects(bool success = false)
    {
        Success = success;
    }
}
