/*
 * Keeps three registries of style callbacks, one each for renderers, tool objects and dental
 * objects, and answers a style query by calling callbacks until one returns a non-null Style. A
 * single ReaderWriterLockSlim guards all three sets. Adding, removing and clearing take the write
 * lock, and lookups take the read lock, so lookups can run in parallel but never overlap a change.
 */
using Dental.Utils;
using Dental.VisLibPP.XMLUtils;
using Dental.VisLibPP.Core;
using Dental.Utils.Core;

namespace Dental.VisLibPP.Renderers;

[Singleton]
public class Styler
{
    #region Singleton Pattern
    /// <summary>
    /// Returns the Styler held in Nested's static field. The public constructor still lets callers
    /// create separate instances, each with its own empty registries.
    /// </summary>
    public static Styler Instance => Nested.SingletonInstance;

    public Styler() { }
    class Nested
    {
        public Nested()
        { }
        internal static readonly Styler SingletonInstance = new();
    }
    #endregion

    /// <summary>
    /// A callback returns null to mean it has no style for the object, which lets the next callback
    /// or registry answer.
    /// </summary>
    public delegate Style? StylerR(RendererBase r);

    public delegate Style? StylerT(eToolObject t);

    public delegate Style? StylerD(eDentalObject d);


    private readonly ReaderWriterLockSlim Lock = new();

    /// <summary>
    /// A HashSet keeps each delegate once, and delegates compare equal when they wrap the same
    /// method and target, so registering one method twice leaves one entry. Enumeration order is
    /// not defined, so when several callbacks return a style, which one wins is not fixed.
    /// </summary>
    private readonly HashSet<StylerD> StylersD = new();
    private readonly HashSet<StylerR> StylersR = new();
    private readonly HashSet<StylerT> StylersT = new();


    public void AddStyler(StylerD styler)
    {
        try
        {
            Lock.EnterWriteLock();
            if (!StylersD.Contains(styler))
            {
                StylersD.Add(styler);
            }
        }
        finally
        {
            Lock.ExitWriteLock();
        }
    }

    public void RemoveStyler(StylerD styler)
    {
        try
        {
            Lock.EnterWriteLock();
            // Removing a delegate that was never added changes nothing.
            StylersD.Remove(styler);
        }
        finally
        {
            Lock.ExitWriteLock();
        }
    }

    public void AddStyler(StylerT styler)
    {
        try
        {
            Lock.EnterWriteLock();
            if (!StylersT.Contains(styler))
            {
                StylersT.Add(styler);
            }
        }
        finally
        {
            Lock.ExitWriteLock();
        }
    }

    public void RemoveStyler(StylerT styler)
    {
        try
        {
            Lock.EnterWriteLock();
            StylersT.Remove(styler);
        }
        finally
        {
            Lock.ExitWriteLock();
        }
    }

    public void AddStyler(StylerR styler)
    {
        try
        {
            Lock.EnterWriteLock();
            if (!StylersR.Contains(styler))
            {
                StylersR.Add(styler);
            }
        }
        finally
        {
            Lock.ExitWriteLock();
        }
    }

    public void RemoveStyler(StylerR styler)
    {
        try
        {
            Lock.EnterWriteLock();
            StylersR.Remove(styler);
        }
        finally
        {
            Lock.ExitWriteLock();
        }
    }

    public Style? GetStyle(RendererBase r)
    {
        try
        {
            Lock.EnterReadLock();
            // Renderer callbacks are asked first. Only if all of them return null are tool
            // callbacks asked with the renderer's current tool object, and after that dental
            // callbacks with its current dental object. Select is lazy, so each chain stops at the
            // first non-null style: if a tool callback returns S, no dental callback runs.
            // Callbacks run under the read lock, so they must not add or remove stylers.
            return StylersR.Select(styler => styler(r)).FirstOrDefault(s => s != null)
                   ?? StylersT.Select(styler => styler(r.CurrentToolObject)).FirstOrDefault(s => s != null)
                   ?? StylersD.Select(styler => styler(r.CurrentDentalObject)).FirstOrDefault(s => s != null);
        }
        finally
        {
            Lock.ExitReadLock();
        }
    }

    public Style? GetStyle(eToolObject t)
    {
        try
        {
            Lock.EnterReadLock();
            // Returns null when no tool callback is registered or every one returns null.
            return StylersT.Select(styler => styler(t)).FirstOrDefault(s => s != null);
        }
        finally
        {
            Lock.ExitReadLock();
        }
    }

    public Style? GetStyle(eDentalObject d)
    {
        try
        {
            Lock.EnterReadLock();
            return StylersD.Select(styler => styler(d)).FirstOrDefault(s => s != null);
        }
        finally
        {
            Lock.ExitReadLock();
        }
    }

    /// <summary>
    /// Clears all three registries under one write lock, so no lookup sees a partly cleared state.
    /// </summary>
    public void RemoveAll()
    {
        try
        {
            Lock.EnterWriteLock();
            StylersD.Clear();
            StylersT.Clear();
            StylersR.Clear();
        }
        finally
        {
            Lock.ExitWriteLock();
        }
    }
}
