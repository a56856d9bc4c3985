/*
 * Base class for selectable tiles, giving each tile a selection flag, a group label and a command
 * that flips the flag.
 */
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Newtonsoft.Json;

namespace Dental.CAD.Logic
{
    /// <summary>
    /// Opt-in serialization writes only members marked JsonProperty, and none of the members
    /// declared here is marked.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class TileItem : SerializedPropertyChangedBase
    {
        #region Constructors

        protected TileItem()
        {
            IsSelected = new(UID(nameof(IsSelected)));
            Group = new(UID(nameof(Group)));
            ToggleSelection = new RelayCommand(RCCA(nameof(ToggleSelection)), null, () => IsSelected.Set(!IsSelected.Value));
        }

        #endregion

        #region Read-only fields

        public readonly UIPropertyC<string> Group;

        #endregion

        #region Properties

        public UIPropertyS<bool> IsSelected { get; }

        #endregion

        #region Commands

        public IRelayCommand ToggleSelection { get; }

        #endregion
    }
}
