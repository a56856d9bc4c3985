/*
 * A WinUI templated control that steps a selected index backward and forward with wraparound and
 * shows a text label for it, all through managed property objects rather than plain values.
 * Callers bind SelectedIndex, MaxIndex and TextLabel to property objects, and each setter moves
 * the private _canPrev and _canNext computations (and the label) from the old object to the new
 * one. That way a change to the index or count recomputes whether the Prev and Next commands can
 * run. Three bool settings feed those computations through mirror properties. A right tap builds a
 * flyout of every index, labelled by the Translator delegate, and picking an entry sets the index
 * through MenuCmd.
 */
using System;
using System.Threading.Tasks;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace Dental.Utils.Controls
{
    [TemplatePart(Name = "Root", Type = typeof(Grid))]
    public class FlipControl : AdvancedControlBase
    {
        /// <summary>
        /// Mirrors of the CanSwitch, AllowReiteration and SupportNoSelection dependency properties,
        /// kept as managed properties so _canPrev and _canNext can depend on them; each CLR setter
        /// writes both the dependency property and its mirror.
        /// </summary>
        private readonly Property<bool> _canSwitch = new(null);
        private readonly Property<bool> _canPrev;
        /// <summary>
        /// Built in the constructor because their lambdas read the instance fields _selectedIndex
        /// and _maxIndex.
        /// </summary>
        private readonly Property<bool> _canNext;
        private readonly Property<bool> _allowReiteration = new(null);
        private readonly Property<bool> _supportNoSelection = new(null);

        #region Default Properties
        /// <summary>
        /// Shared fallbacks used whenever a binding supplies null; every FlipControl instance falls
        /// back to these same static objects, whose computed values are -1 for index and count and
        /// an empty label.
        /// </summary>
        private static readonly AsyncProperty<int> DefaultSelectedIndex = new(new AsyncPropertyCA<int>(() => Task.CompletedTask, (value, self) => -1, -1, false));
        private static readonly Property<int> DefaultMaxIndex = new(new PropertyCA<int>((value, self) => -1, -1));

        private static readonly Property<string> DefaultTextLabel = new(AutoCompute.Get(() => string.Empty));
        #endregion

        #region Dependency Properties
        /// <summary>
        /// Each change callback forwards the new value to the CLR property of the same name, so
        /// bindings and code both go through the setter that rewires dependents.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(
            nameof(SelectedIndex),
            typeof(IAsyncPropertyByType<int>),
            typeof(FlipControl),
            PropertyMetadata.Create(DefaultSelectedIndex, (DependencyObject o, DependencyPropertyChangedEventArgs args) =>
            {
                if (o is FlipControl self) { self.SelectedIndex = (IAsyncPropertyByType<int>)args.NewValue; }
            }));

        public static readonly DependencyProperty MaxIndexProperty = DependencyProperty.Register(
            nameof(MaxIndex),
            typeof(ISyncPropertyByType<int>),
            typeof(FlipControl),
            PropertyMetadata.Create(DefaultMaxIndex, (DependencyObject o, DependencyPropertyChangedEventArgs args) =>
            {
                if (o is FlipControl self) { self.MaxIndex = (ISyncPropertyByType<int>)args.NewValue; }
            }));

        public static readonly DependencyProperty TextLabelProperty = DependencyProperty.Register(
            nameof(TextLabel),
            typeof(ISyncPropertyByType<string>),
            typeof(FlipControl),
            PropertyMetadata.Create(DefaultTextLabel, (DependencyObject o, DependencyPropertyChangedEventArgs args) =>
            {
                if (o is FlipControl self) { self.TextLabel = (ISyncPropertyByType<string>)args.NewValue; }
            }));

        public static readonly DependencyProperty CanSwitchProperty = DependencyProperty.Register(
            nameof(CanSwitch),
            typeof(bool),
            typeof(FlipControl),
            PropertyMetadata.Create(false, (DependencyObject o, DependencyPropertyChangedEventArgs args) =>
            {
                if (o is FlipControl self) { self.CanSwitch = (bool)args.NewValue; }
            }));

        public static readonly DependencyProperty AllowReiterationProperty = DependencyProperty.Register(
            nameof(AllowReiteration),
            typeof(bool),
            typeof(FlipControl),
            PropertyMetadata.Create(false, (DependencyObject o, DependencyPropertyChangedEventArgs args) =>
            {
                if (o is FlipControl self) { self.AllowReiteration = (bool)args.NewValue; }
            }));

        public static readonly DependencyProperty SupportNoSelectionProperty = DependencyProperty.Register(
            nameof(SupportNoSelection),
            typeof(bool),
            typeof(FlipControl),
            PropertyMetadata.Create(false, (DependencyObject o, DependencyPropertyChangedEventArgs args) =>
            {
                if (o is FlipControl self) { self.SupportNoSelection = (bool)args.NewValue; }
            }));

        public static readonly DependencyProperty TranslatorProperty = DependencyProperty.Register(
            nameof(Translator),
            typeof(FlipControlTranslator),
            typeof(FlipControl),
            PropertyMetadata.Create(null, (DependencyObject o, DependencyPropertyChangedEventArgs args) =>
            {
                if (o is not FlipControl self)
                {
                    return;
                }

                self.Translator = (FlipControlTranslator)args.NewValue;
            }));

        public static readonly DependencyProperty TextFieldProperty = DependencyProperty.Register(
            nameof(TextField),
            typeof(string),
            typeof(FlipControl),
            PropertyMetadata.Create(
                string.Empty,
                (DependencyObject o, DependencyPropertyChangedEventArgs args) =>
                {
                    if (o is not FlipControl self)
                    {
                        return;
                    }
                    self.TextField = (string)args.NewValue;
                }));
        #endregion

        [Obsolete("RelayCommands without naming down there.")]
        public FlipControl()
        {
            DataContext = this;
            DefaultStyleKey = typeof(FlipControl);

            // _canPrev is true only while CanSwitch is true and either AllowReiteration is set or
            // the index is above its lowest value, which is -1 with SupportNoSelection and 0
            // without. Example: no selection support, index 0, no reiteration gives false; index 1
            // gives true. The lambda ignores its parameters and reads the live _selectedIndex,
            // whose changes reach it through AddDependentProperty in the SelectedIndex setter.
            _canPrev = new(AutoCompute.Get(
                    DefaultSelectedIndex,
                    _allowReiteration,
                    _supportNoSelection,
                    _canSwitch,
                    (defaultSelectedIndex, allowReiteration, supportNoSelection, canSwitch) =>
                    {
                        var value = _selectedIndex?.ReadonlyValue ?? -1;
                        return ((allowReiteration || value > (supportNoSelection ? -1 : 0)) && canSwitch);
                    }
                ));
            // _canNext treats MaxIndex as a count, so max - 1 is the last valid index: with max 3
            // and index 2 it is false unless AllowReiteration is set, and with index 1 it is true.
            _canNext = new(AutoCompute.Get(
                    DefaultMaxIndex,
                    DefaultSelectedIndex,
                    _allowReiteration,
                    _canSwitch,
                    (defaultMaxIndex, defaultSelectedIndex, allowReiteration, canSwitch) =>
                    {
                        var value = _selectedIndex?.ReadonlyValue ?? -1;
                        var max = _maxIndex?.ReadonlyValue ?? -1;
                        return ((allowReiteration || value < (max - 1)) && canSwitch);
                    }
                ));
            // Prev and Next are gated by _canPrev and _canNext; MenuCmd has no gate, so flyout
            // picks run whenever the menu was shown.
            PrevCmd = new AsyncRelayCommand(new(null, nameof(PrevCmd), false, false, false, false), new(true, _canPrev), PrevImplAsync);
            NextCmd = new AsyncRelayCommand(new(null, nameof(NextCmd), false, false, false, false), new(true, _canNext), NextImplAsync);
            MenuCmd = new AsyncRelayCommand<int>(new(null, nameof(MenuCmd), false, false, false, false), null, MenuImplAsync);

            // Keeps TextField in step with whichever label property is current; the TextLabel
            // setter switches it to the new object.
            _textResponse = new((e) => TextField = e?.ReadonlyValue, true);
        }

        #region Cross Properties
        public bool CanSwitch
        {
            get => (bool)GetValue(CanSwitchProperty);
            set
            {
                // Writes the dependency property and the mirror, then recomputes both command
                // gates and the label.
                this.Set(CanSwitchProperty, value);
                _canSwitch.Set(value);
                UpdateProperties();
            }
        }

        public bool AllowReiteration
        {
            get => (bool)GetValue(AllowReiterationProperty);
            set
            {
                this.Set(AllowReiterationProperty, value);
                _allowReiteration.Set(value);
                UpdateProperties();
            }
        }

        public bool SupportNoSelection
        {
            get => (bool)GetValue(SupportNoSelectionProperty);
            set
            {
                this.Set(SupportNoSelectionProperty, value);
                _supportNoSelection.Set(value);
                UpdateProperties();
            }
        }

        public FlipControlTranslator Translator
        {
            get => (FlipControlTranslator)GetValue(TranslatorProperty);
            set => this.Set(TranslatorProperty, value);
        }
        #endregion

        #region CLR Properties
        public IAsyncPropertyByType<int> SelectedIndex
        {
            get => GetValue(SelectedIndexProperty) as IAsyncPropertyByType<int>;
            set
            {
                // The field, not GetValue, is the comparison base; it is assigned before this.Set
                // so that a change callback re-entering this setter finds old and new equal and
                // returns at once.
                var oldValue = _selectedIndex;
                var newValue = value ?? DefaultSelectedIndex;

                if (oldValue == newValue)
                {
                    return;
                }

                // The current label is moved along with the command gates so that it recomputes
                // when the index changes.
                var textProperty = TextLabel;
                oldValue?.RemoveDependentProperty(_canPrev);
                oldValue?.RemoveDependentProperty(_canNext);
                if (textProperty != null && oldValue != null)
                {
                    oldValue.RemoveDependentProperty(textProperty);
                }

                _selectedIndex = newValue;
                this.Set(SelectedIndexProperty, newValue);

                // Reads back through GetValue rather than using newValue, so dependents attach to
                // whatever the dependency property holds.
                var newProperty = SelectedIndex;
                newProperty?.AddDependentProperty(_canPrev);
                newProperty?.AddDependentProperty(_canNext);
                if (textProperty != null && newProperty != null)
                {
                    newProperty.AddDependentProperty(textProperty);
                }

                UpdateProperties();
            }
        }

        public ISyncPropertyByType<int> MaxIndex
        {
            get => GetValue(MaxIndexProperty) as ISyncPropertyByType<int>;
            set
            {
                var oldValue = _maxIndex;
                var newValue = value ?? DefaultMaxIndex;

                if (oldValue == newValue)
                {
                    return;
                }

                // Only _canNext depends on the count, so it is the only dependent moved to the new
                // object.
                if (oldValue != null)
                {
                    oldValue.RemoveDependentProperty(_canNext);
                }

                _maxIndex = newValue;
                this.Set(MaxIndexProperty, newValue);

                var newProperty = MaxIndex;
                if (newProperty != null)
                {
                    newProperty.AddDependentProperty(_canNext);
                }

                UpdateProperties();
            }
        }

        public ISyncPropertyByType<string> TextLabel
        {
            get => GetValue(TextLabelProperty) as ISyncPropertyByType<string>;
            set
            {
                var oldValue = _textLabel;
                var newValue = value ?? DefaultTextLabel;

                if (oldValue == newValue)
                {
                    return;
                }

                // The label is a dependent of the index, so swapping labels detaches the old one
                // from the current index and attaches the new one.
                var index = SelectedIndex;
                if (oldValue != null && index != null)
                {
                    index.RemoveDependentProperty(oldValue);
                }

                _textLabel = newValue;
                this.Set(TextLabelProperty, newValue);
                var newProperty = TextLabel;
                _textResponse?.Switch(newProperty);
                if (newProperty != null && index != null)
                {
                    index.AddDependentProperty(newProperty);
                }

                UpdateProperties();
            }
        }

        public string TextField
        {
            get => GetValue(TextFieldProperty) as string;
            set => SetValue(TextFieldProperty, value);
        }
        #endregion

        #region Core
        private readonly ChangeResponse<string> _textResponse;

        /// <summary>
        /// Recomputes both command gates and the label, then copies the label's value into
        /// TextField.
        /// </summary>
        private void UpdateProperties()
        {
            _canPrev.UpdateSelfAndDependent();
            _canNext.UpdateSelfAndDependent();
            TextLabel?.UpdateSelfAndDependent();
            TextField = TextLabel?.ReadonlyValue;
        }

        /// <summary>
        /// Modulo that returns a value in 0..b-1 for positive b, unlike C#'s %, which keeps the
        /// sign of a. Example: FixMod(-1, 4) gives -1 % 4 = -1, plus 4 = 3. A b of 0 throws
        /// DivideByZeroException, which is why both callers return early when the modulus would be
        /// 0.
        /// </summary>
        public static int FixMod(int a, int b)
        {
            var result = a % b;
            if (result < 0)
            {
                result += b;
            }
            return result;
        }

        private IAsyncPropertyByType<int> _selectedIndex = DefaultSelectedIndex;
        private ISyncPropertyByType<int> _maxIndex = DefaultMaxIndex;
        private ISyncPropertyByType<string> _textLabel = DefaultTextLabel;
        public IRelayCommand PrevCmd { get; }
        public IRelayCommand NextCmd { get; }
        private IRelayCommand MenuCmd { get; }

        /// <summary>
        /// Shifts the range up by one when SupportNoSelection is on, so -1 (no selection) joins the
        /// cycle as slot 0. Example with max 3 and no-selection: sel 0 gives FixMod(0, 4) - 1 = -1;
        /// sel -1 gives FixMod(-1, 4) - 1 = 2, wrapping to the last item. Without no-selection, sel
        /// 0 gives FixMod(-1, 3) = 2.
        /// </summary>
        public async Task PrevImplAsync()
        {
            var index = SelectedIndex;
            var max = MaxIndex.ReadonlyValue;
            var sel = index.ReadonlyValue;
            var isNullable = SupportNoSelection ? 1 : 0;
            if (max + isNullable == 0)
            {
                return;
            }
            // The wraparound here is unconditional; whether a step past either end can happen is
            // decided by _canPrev and _canNext gating the commands.
            await index.SetAsync(FixMod(sel - 1 + isNullable, max + isNullable) - isNullable);
        }

        /// <summary>
        /// Steps forward the same way. Example with max 3 and no-selection: sel 2 gives FixMod(4,
        /// 4) - 1 = -1, so stepping past the last item clears the selection, and the next step from
        /// -1 gives FixMod(1, 4) - 1 = 0.
        /// </summary>
        public async Task NextImplAsync()
        {
            var index = SelectedIndex;
            var max = MaxIndex.ReadonlyValue;
            var sel = index.ReadonlyValue;
            var isNullable = SupportNoSelection ? 1 : 0;
            if (max + isNullable == 0)
            {
                return;
            }
            await index.SetAsync(FixMod(sel + 1 + isNullable, max + isNullable) - isNullable);
        }

        /// <summary>
        /// Target of each flyout entry, which passes its own index (possibly -1) as the parameter.
        /// </summary>
        public async Task MenuImplAsync(int sel)
        {
            await SelectedIndex.SetAsync(sel);
        }
        #endregion

        #region Template
        private MenuFlyout _menu;

        /// <summary>
        /// Looks up the flyout named Menu in the template; if the template has none, _menu stays
        /// null and right taps show nothing.
        /// </summary>
        protected override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _menu = GetTemplateChild("Menu") as MenuFlyout;
        }

        /// <summary>
        /// Rebuilds the flyout on every right tap so it reflects the current count, selection and
        /// translator. It does nothing if the tap was already handled, switching is off, there is
        /// no menu or there is no Translator.
        /// </summary>
        protected override void OnRightTapped(RightTappedRoutedEventArgs e)
        {
            base.OnRightTapped(e);
            if (e.Handled)
            {
                return;
            }
            if (!_canSwitch.Value)
            {
                return;
            }
            var menu = _menu;
            var items = menu?.Items;
            if (items == null)
            {
                return;
            }

            var translate = Translator;
            if (translate == null)
            {
                return;
            }

            items.Clear();

            var sel = SelectedIndex.ReadonlyValue;
            var max = MaxIndex.ReadonlyValue;
            // Starts at -1 when no selection is allowed, so that state gets its own entry, and
            // runs up to max - 1 because MaxIndex is a count. Example: max 3 with no-selection
            // gives entries -1, 0, 1, 2, with the current index checked.
            for (int i = SupportNoSelection ? -1 : 0; i < max; i++)
            {
                items.Add(
                    new ToggleMenuFlyoutItem
                    {
                        Text = translate(i),
                        Command = MenuCmd,
                        CommandParameter = i,
                        IsChecked = i == sel
                    });
            }

            // Opens at the tap position relative to this control.
            menu.ShowAt(this, e.GetPosition(this));
        }
        #endregion
    }

    /// <summary>
    /// Turns an index, including -1 for no selection, into a flyout entry's text.
    /// </summary>
    public delegate string FlipControlTranslator(int index);
}
