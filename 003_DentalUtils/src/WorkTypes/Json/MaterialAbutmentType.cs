/*
 * Represents an abutment type that a material can reference by id; it can be saved only once it
 * has a ShortName and displays its multilingual name.
 */
using Newtonsoft.Json;

namespace Dental.Utils.WorkTypes.Json;

public class MaterialAbutmentType : ConfigObject<string>
{
    public MaterialAbutmentType()
    { }

    public MaterialAbutmentType(MaterialAbutmentType source) 
        : base(source)
    { }

    public override bool IsReadyForSave => !string.IsNullOrEmpty(ShortName);

    public override string ToString()
    {
        return DisplayNameMUL;
    }
}
