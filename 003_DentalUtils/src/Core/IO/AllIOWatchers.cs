/*
 * Holds a shared string comparison mode: ordinal matching that ignores letter case.
 */
using System.Collections.Concurrent;
using System;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.Core.IO
{
    public class AllIOWatchers
    {
        public const StringComparison IOComparison = StringComparison.OrdinalIgnoreCase;
    }
}
