using System.Collections.Generic;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Renderers;
using Vortice.Mathematics;

namespace Dental.CAD.Logic.PrSt;

public partial class PrintStudioPlatform
{
    /// <summary>
    /// Adds the material of a support preset's style to materials, unless an equal one is already
    /// there, and returns its index (the material ID of the supports drawn with that preset). The
    /// style is looked up as for the preset's DisplayColor, red when no style gives a colour.
    /// </summary>
    private static int GenerateMaterialFromStyle(List<PerMaterial> materials, SupportStructurePreset? preset)
    {
        var sty = StyleManager.Instance["Info:" + StyleManager.Instance.GetInfoMapping(preset?.Name) + ":Default"];
        var diffuse = sty?.DiffuseFront?.Color3 ?? sty?.Diffuse?.Color3 ?? new Color3(1f, 0f, 0f);
        PerMaterial pm = new()
        {
            DiffuseFront = diffuse,
            DiffuseBack = sty?.DiffuseBack?.Color3 ?? diffuse,
            Ambient = sty?.Ambient?.Color3 ?? default,
            Specular = sty?.Specular?.Color3 ?? default,
            SpecularPower = sty?.SpecularPower ?? 0f,
            Emissive = sty?.Emissive?.Color3 ?? default,
            Opacity = sty?.Opacity ?? 1f,
        };
        if (preset?.IsHatching == true)
            pm.Flags |= PerMaterial.EFlags.GlobalHatching;
        for (int i = 0; i < materials.Count; i++)
            if (materials[i].EqualsTo(pm))
                return i;
        materials.Add(pm);
        return materials.Count - 1;
    }
}
