/*
 * Wraps a Material as a selectable item with favorite state. IsFavorite follows whether the
 * favorites set contains the material's Id, FavoriteContent picks one of two glyphs from it, and
 * ToggleFavoriteCmd adds or removes the Id.
 */
using Dental.Utils.Library.WorkTypes;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.WorkTypes.Json;
using System;
using Dental.Utils.Logic;
using Dental.CAD.ViewModels;

namespace Dental.CAD.Logic.Baltic
{
    using Dental.Utils.Core;
    using Dental.Utils.Managing;
    using System.Linq;

    public class ContextedMaterial : ContextedSelection<Material, IExpandVM, ContextedMaterial>
    {
        public ContextedMaterial(Material a, IExpandVM b, IPropertyByType<ContextedMaterial> p, Favorites<Guid> favorites) : base(a, b, p)
        {
            // Without a favorites object, IsFavorite is computed from a constant false property.
            IsFavorite = new UIPropertyS<bool>(UID("IsFavorite"), UIAutoCompute.Get(favorites?.CW.Contains(Data.Id) ?? new Property<bool>(false)));
            FavoriteContent = new UIPropertyC<string>(UID("FavoriteContent"), UIAutoCompute.Get(IsFavorite, f => f ? "\uEB52" : "\uEB51"));

            // Edits only favorites.IDs and does nothing when favorites is null; IsFavorite is not
            // assigned here.
            ToggleFavoriteCmd = new RelayCommand(RCCA("ToggleFavoriteCmd"), () =>
            {
                var id = Data.Id;
                if (IsFavorite.Value)
                {
                    favorites?.IDs.Remove(id);
                }
                else
                {
                    favorites?.IDs.Add(id);
                }
            });
        }

        public IRelayCommand ToggleFavoriteCmd { get; }
        public readonly UIPropertyC<string> FavoriteContent;
        public readonly UIPropertyS<bool> IsFavorite;
    }
    
}
