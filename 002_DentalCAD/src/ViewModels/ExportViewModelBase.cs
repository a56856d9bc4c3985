/*
 * Extends FlipJawsVMBase so that slot-0 dental objects follow the upper and lower jaw visibility
 * flags, and captures screenshots of the main 3D view. The screenshots go into the given folder,
 * or the project folder when none is given.
 */
using Dental.CAD.Manager;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.XMLUtils;
using System;
using System.Numerics;
using System.Threading.Tasks;

namespace Dental.CAD.ViewModels;
public abstract class ExportViewModelBase : FlipJawsVMBase {
    protected ExportViewModelBase(CtorArgs args) : base(args) { }

    /// <summary>
    /// Slot 0 builds the style from ShowUJ for upper objects, from ShowLJ for lower objects, and
    /// uses a default style for anything else; every other slot falls back to the base style.
    /// </summary>
    public override Style GetRefinedStyle(int slot, eDentalObject o) {
        switch (slot) {
            case 0:
                if (o.IsUpper()) return new(ShowUJ);
                else if (o.IsLower()) return new(ShowLJ);
                else return new();
        }
        return base.GetRefinedStyle(slot, o);
    }

    /// <summary>
    /// Generates standardized screenshots and put them into dst or the project folder
    /// </summary>
    public async Task<bool> MakeScreenshotsAsync(LTSFolder? dst = null) {
        var target = App.Current.D3DMain;
        // Capture size is half the smaller view dimension; for example, an 800x600 view gives 300.
        var size = Math.Min(target.Height, target.Width) / 2;
        dst = dst ?? DataStorage.ProjectFolder.Value;
        var projName = DataManager.Instance?.GetData(EDataManagerDataType.ProjectName);
        // A missing DataManager instance or an empty project name falls back to the constant
        // manager file name.
        if(string.IsNullOrEmpty(projName)) projName = Constants.MANAGER_PROJECT_FILE_NAME;
        return await target.CaptureViewsAsync(Matrix4x4.Identity, size, dst, projName);
    }
    public static async Task<bool> BatchScreenshotsAsync(Matrix4x4 m0, LTSFolder? dst = null) {
        var a = App.Current.D3DMain;
        dst = dst ?? DataStorage.ProjectFolder.Value;
        // Batch capture uses a fixed size of 500 and the caller's matrix instead of Identity.
        return await a.BatchCustomSizedScreenshotsAsync(m0, 500, dst);
    }
}
