/*
 * Copies property values from one property-changed object to another and folds an object's
 * property values into a hash. Code properties are paired by position, and UI properties by
 * case-insensitive name through CopyCore. Uncopyable properties are skipped, and a destination
 * marked auto-computed is never written. Each copy reports whether any destination value changed,
 * and problems go to the running log instead of being thrown.
 */
using Dental.Utils.Core;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM;

public static class PropertyChangedExtensions
{
    public static bool FullCopyTo(IPropertyChanged src, IPropertyChanged dst)
    {
        if (ReferenceEquals(src, dst))
            return false;

        var changed = false;
        var dProps = dst.EnumerateCodeProperties();
        var sProps = src.EnumerateCodeProperties();
        int l = dProps.Length;
        // Positional pairing is only tried when both objects hold the same number of code
        // properties; otherwise only the attached-property copy below runs.
        if (l == sProps.Length)
            for (int i = 0; i < l; ++i)
            {
                IProperty d = dProps[i];
                if (d == null)
                    continue;

                IProperty s = sProps[i];
                if (s == null)
                    continue;

                if (d.Uncopyable != s.Uncopyable)
                    RunningLog.Instance.WriteLine("Mismatch of copyable attribute: ({0}) vs. ({1})", s.GetTypeOf(), d.GetTypeOf());
                else if (!s.Uncopyable)
                {
                    object? srcValue = s.Universal;
                    // Auto-computed destinations are left alone and count as unchanged.
                    changed |= !d.AutoComputed && d.SetUniversal(srcValue);
                }
            }

        // Attached UI properties are then copied through the source's own CopyTo.
        changed |= src.CopyTo(dst);
        return changed;
    }

    public static bool CopyTo(IPropertyChanged src, IPropertyChanged dst)
    {
        IUIProperty[] dProps = dst.EnumerateAttachedProperties();
        var changed = false;
        foreach (IUIProperty p in src.EnumerateAttachedProperties())
        {
            if (p.Uncopyable)
                continue;

            var propName = p.PropertyName;
            changed |= CopyCore(dProps, propName, p);
        }

        return changed;
    }

    public static void CopyTo(IPropertyChanged src, IPropertyChanged dst, IUIProperty srcP)
    {
        if (ReferenceEquals(src, dst))
            return;

        IUIProperty[] dProps = dst.EnumerateAttachedProperties();

        var propName = srcP.PropertyName;
        if (srcP.Uncopyable)
        {
            RunningLog.Instance.WriteLine("Error at assigning UI properties: {0}='{1}' ({2}) was not copyable", propName, srcP.Universal ?? "NULL", srcP.GetTypeOf());
            return;
        }

        CopyCore(dProps, propName, srcP);

        // Dependent UI properties of the copied one are copied as well, recursing through the
        // source's CopyTo.
        foreach (IProperty p in srcP.GetDependentProperties())
            if (p is IUIProperty uip)
                src.CopyTo(dst, uip);
    }

    public static bool CopyCore(IUIProperty[] dstPs, string srcN, IUIProperty srcP)
    {
        // Takes the first destination whose name matches while ignoring case, so "Name" matches
        // "name".
        IUIProperty? dstP = (from dp in dstPs where dp.PropertyName.Equals(srcN, StringComparison.InvariantCultureIgnoreCase) select dp).FirstOrDefault();
        var value = srcP.Universal;
        if (dstP != null)
        {
            return !dstP.AutoComputed && dstP.SetUniversal(value);
        }

        RunningLog.Instance.WriteLine("Error at assigning UI properties: {0}='{1}' ({2}) was not matched", srcN, value ?? "NULL", srcP.GetTypeOf());
        return false;
    }

    public static void ComputeHash(IPropertyChanged src, ISyncPropertyByType<int> dst)
    {
        int hash = 0;
        foreach (var p in src.EnumerateAllProperties())
            if (!ReferenceEquals(p, dst) && !p.AutoComputed)
                hash = unchecked((hash * 397) ^ p.GetValueHash());

        dst.Set(hash, false, true, true);
    }
}
