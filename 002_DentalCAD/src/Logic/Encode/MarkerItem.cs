/*
 * Wraps a marker model as a list item with check and uncheck commands. Each command changes a
 * local visibility flag and asks the 3D view to restyle the marker's dental object. DisplayName
 * and Handle are both read straight from the wrapped model.
 */
using Dental.Utils;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.RelayCommands;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Dental.CAD.Models;

namespace Dental.CAD.Logic.Encode
{
    public class MarkerItem : PropertyChangedBase
    {
        /// <summary>
        /// Items start visible; only the two command handlers change this flag.
        /// </summary>
        bool _visibility = true;

        /// <summary>
        /// Builds the same two commands as the public constructor but leaves MarkerData unset.
        /// </summary>
        MarkerItem()
        {
            MarkerItemUncheckedCommand = new AsyncRelayCommand(RCCA(nameof(MarkerItemUncheckedCommand)), null, MarkerItemUncheckImplAsync);
            MarkerItemCheckedCommand = new AsyncRelayCommand(RCCA(nameof(MarkerItemCheckedCommand)), null, MarkerItemCheckImplAsync);
        }
        public MarkerItem(MarkerModel data)
        {
            MarkerData = data;
            MarkerItemUncheckedCommand = new AsyncRelayCommand(RCCA(nameof(MarkerItemUncheckedCommand)), null, MarkerItemUncheckImplAsync);
            MarkerItemCheckedCommand = new AsyncRelayCommand(RCCA(nameof(MarkerItemCheckedCommand)), null, MarkerItemCheckImplAsync);
        }

        public async Task MarkerItemCheckImplAsync()
        {
            // With no dental object handle, the command does nothing and the flag keeps its
            // previous value.
            if (Handle.IsNull())
                return;

            _visibility = true;
            
            // The flag is set before the refresh is requested, so the restyle can read the new
            // value.
            await App.Current.D3DMain.RefreshStyleOfAsync(Handle);
        }

        private async Task MarkerItemUncheckImplAsync()
        {
            if (Handle.IsNull())
                return;

            _visibility = false;

            await App.Current.D3DMain.RefreshStyleOfAsync(Handle);
        }

        [JsonIgnore]
        public IRelayCommand MarkerItemCheckedCommand { get; private set; }

        [JsonIgnore]
        public IRelayCommand MarkerItemUncheckedCommand { get; private set; }

        [JsonProperty]
        public MarkerModel MarkerData { get; private set; }

        [JsonIgnore]
        public string DisplayName => MarkerData.DisplayName;

        /// <summary>
        /// Read-only outside the class; it changes only through the check and uncheck commands.
        /// </summary>
        [JsonIgnore]
        public bool Visibility => _visibility;

        [JsonIgnore]
        public eDentalObject Handle => MarkerData.CustomMarkerDentalObjectHandle;
    }
}
