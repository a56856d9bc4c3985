using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM;

public class UniqueID
{
    public readonly IPropertyChanged Owner;
    public readonly string Name;

    public UniqueID(IPropertyChanged owner, string name)
    {
        Owner = owner;
        Name = name ?? string.Empty;
    }

    /// <summary>
    /// With no owner only the name is used, e.g. owner "A" and name "x" give "A_x".
    /// </summary>
    public string Value => Owner is not null ? Owner.UniqueID + "_" + Name : Name;
}
