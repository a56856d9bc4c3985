using System.Reflection;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.Utils.MVVM;

public class UniqueID
{
    public readonly IPropertyChanged Owner;
    private string? _name;

    public UniqueID(IPropertyChanged owner, string name)
    {
        Owner = owner;
        _name = name ?? string.Empty;
    }

    /// <summary>
    /// An ID made without a name (UID() or RCCA() with no argument) is named after the owner's
    /// field or auto-property that holds the property or command carrying it. Until the owner has
    /// stored it there (while the owner's constructor still runs) the name reads empty.
    /// </summary>
    public UniqueID(IPropertyChanged owner)
    {
        Owner = owner;
    }

    public string Name => _name ?? (_name = FindHolderName()) ?? string.Empty;

    /// <summary>
    /// With no owner only the name is used, e.g. owner "A" and name "x" give "A_x".
    /// </summary>
    public string Value => Owner is not null ? Owner.UniqueID + "_" + Name : Name;

    private string? FindHolderName()
    {
        if (Owner is null)
            return null;
        for (var type = Owner.GetType(); type != null; type = type.BaseType)
        {
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (field.GetValue(Owner) is IHasUniqueID holder && ReferenceEquals(holder.UniqueID, this))
                {
                    // An auto-property's value lives in the field "<Name>k__BackingField".
                    var name = field.Name;
                    return name.StartsWith('<') ? name.Substring(1, name.IndexOf('>') - 1) : name;
                }
            }
        }
        return null;
    }
}

/// <summary>
/// A property or command that carries a UniqueID.
/// </summary>
internal interface IHasUniqueID
{
    UniqueID UniqueID { get; }
}
