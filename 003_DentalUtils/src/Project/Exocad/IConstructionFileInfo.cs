using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.WorkTypes.Json;
using System.Collections.ObjectModel;

namespace Dental.Utils.Project.Exocad
{
    /// <summary>
    /// Serves as an interface to the following code behind: ConstructionInformationWrapper
    /// </summary>
    public interface IConstructionFileInfo
    {
        /// <summary>
        /// The tooth numbers the construction applies to. The collection is observable, so the UI
        /// follows additions and removals.
        /// </summary>
        ObservableCollection<int> ToothList { get; }
        UIPropertyC<string> FileName { get; }
        UIPropertyC<Material> SelectedMaterial { get; }
        UIPropertyC<string> SelectedMaterialColor { get; }
        UIPropertyC<string> PartType { get; }
        /// <summary>
        /// The UIPropertyS wrapper is used for the bool value, while the reference-type fields
        /// above use UIPropertyC.
        /// </summary>
        UIPropertyS<bool> IsThimbleSubStructure { get; }
    }
}
