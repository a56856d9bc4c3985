/*
 * Holds one filter tile's label, color hex, visibility, default-checked flag and async click
 * command. Each property is created with a key built by UID or RCCA from the member's name.
 */
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using System;
using System.Threading.Tasks;

namespace Dental.CAD.ViewModels;
public class FilterItemVM : PropertyChangedBase {
    public override string UniqueID { get; }
    public readonly UIPropertyC<string> TileColorHex;
    public readonly UIPropertyC<string> Label;
    public readonly UIPropertyS<bool> IsVisible;
    public IRelayCommand ClickCmd { get; }
    public readonly UIPropertyS<bool> IsCheckedByDefault;

    public FilterItemVM(string uniqueID, string label, string colorHex, Func<Task> action, UIPropertyCA<bool> isVisible, bool isCheckedByDefault = false) {
        // UniqueID is assigned before the UID and RCCA calls that build the property keys.
        UniqueID = uniqueID;
        IsCheckedByDefault = new(UID(nameof(IsCheckedByDefault)), isCheckedByDefault);
        Label = new(UID(nameof(Label)), label);
        TileColorHex = new(UID(nameof(TileColorHex)), colorHex);
        ClickCmd = new AsyncRelayCommand(RCCA(nameof(ClickCmd)), action);
        // Visibility is built from the passed UIPropertyCA<bool> rather than from a plain bool.
        IsVisible = new(UID(nameof(IsVisible)), isVisible);
    }
}
