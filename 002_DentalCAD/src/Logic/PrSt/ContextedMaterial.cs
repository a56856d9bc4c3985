/*
 * Wraps a material in a selection context and adds three things: a favorite flag, an icon glyph
 * that follows the flag, and a command that adds or removes the material's Id in the favorites
 * list.
 */
using Dental.Utils.WorkTypes.Json;
using Dental.Utils.WorkTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.Logic;
using Dental.Utils.Core.Async;

namespace Dental.CAD.Logic.PrSt
{
    public class ContextedMaterial : ContextedSelection<Material, ViewModelBase, ContextedMaterial>
    {
        public ContextedMaterial(Material a, ViewModelBase b, IPropertyByType<ContextedMaterial> p, Favorites<Guid> favorites) : base(a, b, p)
        {
            // IsFavorite is computed from whether favorites.CW contains the material's Id, and the
            // glyph string is then chosen from IsFavorite.
            IsFavorite = new(UID(nameof(IsFavorite)), UIAutoCompute.Get(favorites?.CW.Contains(Data.Id)));
            FavoriteContent = new(UID(nameof(FavoriteContent)), UIAutoCompute.Get(IsFavorite, f => f ? "\uEB52" : "\uEB51"));
            // Runs the toggle on the UI thread; when favorites is null the command does nothing.
            ToggleFavoriteCmd = new AsyncRelayCommand(RCCA(), async () => await AsyncTasks.RunInUIAsync(() =>
            {
                var id = Data.Id;
                if(IsFavorite.Value)
                    favorites?.IDs.Remove(id);
                else favorites?.IDs.Add(id);
            }));
        }
        public readonly UIPropertyC<string> FavoriteContent;
        public readonly UIPropertyS<bool> IsFavorite;
        public IRelayCommand ToggleFavoriteCmd { get; }
    }
}
