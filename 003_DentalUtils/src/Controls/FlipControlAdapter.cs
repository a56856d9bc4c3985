/*
 * Binds an observable collection to the index, count, label and switch-enable properties that a
 * FlipControl can consume. The watcher's count serves as MaxIndex. A selected-index property,
 * validated against the items and allowing -1, drives the selected item and the label through
 * Helper, and every index change is reported to indexCallback with the item and index. CanSwitch
 * is computed from the registered conditions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedCollections;
using Dental.Utils.MVVM.ManagedProperties;
using static Dental.Utils.Extensions;

namespace Dental.Utils.Controls
{
    public class FlipControlAdapter<T> : PropertyChangedBase
    {
        public readonly ObservableCollection<T> Items;
        public readonly CollectionWatcher<T> ItemsCW;

        public readonly AsyncUIPropertyS<int> SelectedIndex;
        public readonly UIPropertyS<int> MaxIndex;
        public readonly UIPropertyC<string> Text;
        public readonly IndexCollectionHelperBase<T> Helper;

        public readonly Property<T> SelectedItem;

        public readonly UIPropertyS<bool> CanSwitch;

        private readonly UIAutoCompute<string> _textComputation;

        private readonly List<IPropertyByType<bool>> _conditions = new();
        private readonly List<IPropertyByType<bool?>> _conditionsNullable = new();

        public FlipControlAdapter(ObservableCollection<T> items, Func<T, int, Task> indexCallback, Func<T, int, int, string> indexText)
        {
            Items = items;
            ItemsCW = new(Items);
            MaxIndex = ItemsCW.Count;
            // The change action reads Helper, which is assigned only after this call; this works
            // because the action runs later, on an index change, so Helper must exist before
            // anything sets the index.
            SelectedIndex = new(
                UID(nameof(SelectedIndex)),
                new AsyncUIPropertyCA<int>(
                    async (_, s) =>
                    {
                        await indexCallback(Helper.GetValue(), s.Value);
                    },
                    GetIndexValidatorWithNoSelection(Items),
                    -1));

            Helper = Items.BindIndexAndCollection(SelectedIndex);
            SelectedItem = new(AutoCompute.Get(SelectedIndex, _ => Helper.GetValue()));
            // The label text comes from the caller's indexText, given the current item, index and
            // count; UpdateText forces a recompute without a change to either.
            _textComputation = UIAutoCompute.Get(SelectedIndex, MaxIndex, (selectedIndex, maxIndex) => indexText(Helper.GetValue(), selectedIndex, maxIndex));
            Text = new(UID(nameof(Text)), _textComputation);
            CanSwitch = new(UID(nameof(CanSwitch)), UIAutoCompute.Get(CanSwitchEvaluator));
        }

        public void AddCondition(IPropertyByType<bool> b)
        {
            if (b == null)
            {
                return;
            }
            // Removing before adding keeps each property in the list once, so adding the same
            // condition twice does not duplicate it.
            _conditions.RemoveAll(x => x == b);
            _conditions.Add(b);
            b.AddDependentProperty(CanSwitch);
            CanSwitch.UpdateSelfAndDependent();
        }

        public void AddCondition(IPropertyByType<bool?> b)
        {
            if (b == null)
            {
                return;
            }
            _conditionsNullable.RemoveAll(x => x == b);
            _conditionsNullable.Add(b);
            b.AddDependentProperty(CanSwitch);
            CanSwitch.UpdateSelfAndDependent();
        }

        public void ClearConditions()
        {
            foreach (var x in _conditions)
            {
                x.RemoveDependentProperty(CanSwitch);
            }
            foreach (var x in _conditionsNullable)
            {
                x.RemoveDependentProperty(CanSwitch);
            }
            _conditions.Clear();
            _conditionsNullable.Clear();
            CanSwitch.UpdateSelfAndDependent();
        }

        /// <summary>
        /// All conditions must be true, and a null nullable condition counts as false. With no
        /// conditions registered the result is true, because All over an empty list is true.
        /// </summary>
        private bool CanSwitchEvaluator() => _conditions.All(b => b.ReadonlyValue) && _conditionsNullable.All(b => b.ReadonlyValue.GetValueOrDefault());

        public Task SetSelectedItemAsync(T o, bool callCallback = true, bool enforce = false)
        {
            // IndexOf gives -1 for an item not in the list, which selects nothing.
            var index = Items.IndexOf(o);
            return SelectedIndex.SetAsync(index, enforce, callCallback);
        }

        public void UpdateText() => _textComputation.Update();
    }
}
