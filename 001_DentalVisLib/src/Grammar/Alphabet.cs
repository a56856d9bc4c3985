/*
 * Abstract source of all terms of type T, plus a NullT term that each subclass supplies.
 */
using System.Collections.Generic;

namespace Dental.VisLib.Grammar
{
    public abstract class Alphabet<T> where T : Term
    {
        public abstract IReadOnlyCollection<T> EnumerateTerms();
        public abstract T NullT { get; }
    }
}
