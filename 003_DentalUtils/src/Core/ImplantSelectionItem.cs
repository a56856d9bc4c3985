/*
 * Models one entry of a selectable implant list as a tree: each item knows its sibling list
 * (ParentList) and owns a SubTypes collection of child items. Selection within a sibling list is
 * exclusive. UpdateVisualState marks only this item selected, hides the other siblings while it is
 * selected, and forces selection when it is the only sibling. The toggle command flips the
 * selection, reapplies that rule and cascades into a lone subtype. PreserveImplantSelection and
 * RestoreImplantSelection save and reapply IsSelected across the whole subtree.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;

namespace Dental.Utils.Core
{
    public class ImplantSelectionItem : PropertyChangedBase
    {
        /// <summary>
        /// ParentList is held by reference, not copied, so its count is read live each time the
        /// selection logic runs.
        /// </summary>
        public ImplantSelectionItem(IEnumerable<ImplantSelectionItem> parentList)
        {
            ParentList = parentList;
            ToggleImplantSelectionCommand = new RelayCommand(RCCA("ToggleImplantSelectionCommand", false, false, false, false), null, ToggleImplantSelectionExecuted);
            Title = new UIPropertyC<string>(UID("Title"), null, false);
            ShortName = new UIPropertyC<string>(UID("ShortName"), null, false);
            Version = new UIPropertyC<string>(UID("Version"), null, false);
            LibraryName = new UIPropertyC<string>(UID("LibraryName"), null, false);
            Key = new Property<string>(null);
            _previousIsSelected = new Property<bool>(null);
            IsSelected = new UIPropertyS<bool>(UID("IsSelected"), null);
            IsVisible = new UIPropertyS<bool>(UID("IsVisible"), new UIPropertyCA<bool>(null, true, null, null));
            SupplierName = new UIPropertyC<string>(UID("SupplierName"), null, false);
            SupplierOrderingNr = new Property<int>(null);
            SupplierSystem = new UIPropertyC<string>(UID("SupplierSystem"), null, false);
            Geometry = new UIPropertyC<string>(UID("Geometry"), null, false);
        }

        /// <summary>
        /// Puts the copy into the same sibling list as the original, while its subtypes are copied
        /// into the new item's own SubTypes.
        /// </summary>
        public ImplantSelectionItem(ImplantSelectionItem implantSelectionItem)
            : this(implantSelectionItem, implantSelectionItem.ParentList)
        {
        }

        /// <summary>
        /// Deep copy: every property value is copied, and each subtype is copied recursively with
        /// the new SubTypes collection as its ParentList. Copies below this item are therefore
        /// siblings of each other, not of the originals.
        /// </summary>
        ImplantSelectionItem(ImplantSelectionItem implantSelectionItem, IEnumerable<ImplantSelectionItem> parentList)
            : this(parentList)
        {
            Title.Set(implantSelectionItem.Title.Value, false, true, true);
            ShortName.Set(implantSelectionItem.ShortName.Value, false, true, true);
            Version.Set(implantSelectionItem.Version.Value, false, true, true);
            LibraryName.Set(implantSelectionItem.LibraryName.Value, false, true, true);
            Key.Set(implantSelectionItem.Key.Value, false, true, true);
            IsSelected.Set(implantSelectionItem.IsSelected.Value, false, true, true);
            IsVisible.Set(implantSelectionItem.IsVisible.Value, false, true, true);
            SupplierName.Set(implantSelectionItem.SupplierName.Value, false, true, true);
            SupplierOrderingNr.Set(implantSelectionItem.SupplierOrderingNr.Value, false, true, true);
            SupplierSystem.Set(implantSelectionItem.SupplierSystem.Value, false, true, true);
            Geometry.Set(implantSelectionItem.Geometry.Value, false, true, true);

            foreach (var subItem in implantSelectionItem.SubTypes)
            {
                SubTypes.Add(new ImplantSelectionItem(subItem, SubTypes));
            }
        }

        public IEnumerable<ImplantSelectionItem> ParentList { get; }

        public IRelayCommand ToggleImplantSelectionCommand { get; }

        /// <summary>
        /// The cascade reaches a lone subtype through its own guard. If that subtype's ParentList
        /// has one element and it is already selected, it returns early and stays selected instead
        /// of flipping off.
        /// </summary>
        void ToggleImplantSelectionExecuted()
        {
            // ignoruj jeśli elementów tylko 1 i jest selected
            if (IsSelected.Value && ParentList.Count() == 1) return;
            // Flips first, so that UpdateVisualState reads the new value when it hides or shows
            // the siblings.
            IsSelected.Set(!IsSelected.Value);
            UpdateVisualState(false);
            // jeżeli subtype jest 1 to też go uzaktywnij
            if (SubTypes.Count == 1) SubTypes.First().ToggleImplantSelectionExecuted();
        }

        /// <summary>
        /// Child items; copies made by the private constructor use this collection as their
        /// ParentList.
        /// </summary>
        public readonly ObservableCollection<ImplantSelectionItem> SubTypes = new ObservableCollection<ImplantSelectionItem>();

        public readonly UIPropertyC<string> Title;
        public readonly UIPropertyC<string> ShortName;
        public readonly UIPropertyC<string> Version;
        public readonly UIPropertyC<string> LibraryName;
        public readonly Property<string> Key;
        public readonly UIPropertyS<bool> IsSelected;
        /// <summary>
        /// Snapshot of IsSelected, written by PreserveImplantSelection and read back by
        /// RestoreImplantSelection.
        /// </summary>
        readonly Property<bool> _previousIsSelected;
        public readonly UIPropertyS<bool> IsVisible;
        public readonly UIPropertyC<string> SupplierName;
        public readonly Property<int> SupplierOrderingNr;
        public readonly UIPropertyC<string> SupplierSystem;
        public readonly UIPropertyC<string> Geometry;


        public override string ToString()
        {
            return Title.Value;
        }

        /// <summary>
        /// A lone sibling is forced selected. Otherwise each sibling is visible if it is this item
        /// or this item is unselected, and selected only if it is this item and this item is
        /// selected. With siblings A, B, C and A selected, B and C become hidden and unselected;
        /// once A is deselected, all three are visible and none selected. When recursive is set,
        /// the walk continues into the first selected subtype only.
        /// </summary>
        public void UpdateVisualState(bool recursive)
        {
            //Visibility
            if (ParentList.Count() == 1)
            {
                IsSelected.Set(true);
            }
            else
            {
                foreach (var subitem in ParentList)
                {
                    subitem.IsVisible.Set((ReferenceEquals(subitem, this) || !IsSelected.Value));
                    subitem.IsSelected.Set((ReferenceEquals(subitem, this) && IsSelected.Value));
                }
            }

            if (recursive) SubTypes.FirstOrDefault(o => o.IsSelected.Value)?.UpdateVisualState(true);
        }

        /// <summary>
        /// Depth-first over the subtree; each item stores its own flag.
        /// </summary>
        public void PreserveImplantSelection()
        {
            _previousIsSelected.Set(IsSelected.Value);
            foreach (var sub in SubTypes)
            {
                sub.PreserveImplantSelection();
            }
        }

        /// <summary>
        /// Only IsSelected is written back; IsVisible keeps whatever UpdateVisualState last set.
        /// </summary>
        public void RestoreImplantSelection()
        {
            IsSelected.Set(_previousIsSelected.Value);
            foreach (var sub in SubTypes)
            {
                sub.RestoreImplantSelection();
            }
        }
    }
}
