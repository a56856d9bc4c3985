/*
 * Exposes a WinUI user control's settable surface as dependency properties, so that markup and
 * bindings can supply its values: two flags, IsUpperJaw and IsLowerJaw, a PointerPressedCommand
 * typed as IRelayCommand, and thirty-two Brush properties named T11 to T18, T21 to T28, T31 to T38
 * and T41 to T48. Each value is stored in the property system under a static DependencyProperty
 * identifier. Each CLR property is only a typed wrapper over GetValue and SetValue on that
 * identifier. Every registration also has a change callback that writes the new value back through
 * the matching wrapper. Beyond storing and returning these values, nothing in this class acts on
 * them.
 */
using Microsoft.UI.Xaml.Controls;

namespace Dental.Utils.Controls
{
    using Dental.Utils.MVVM.RelayCommands;

    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Media;

    public partial class ToothSchemaControl : UserControl
    {
        /// <summary>
        /// Static field initializers run before the first instance is built, so every identifier
        /// below is registered by the time this constructor runs.
        /// </summary>
        public ToothSchemaControl()
        {
            // Loads the paired XAML into this instance; the control's visual content does not
            // exist until this call returns.
            InitializeComponent();
        }

        #region Local Properties

        /// <summary>
        /// The getter unboxes with a direct cast, and the registered default is false, so an
        /// instance that never set the flag reads false rather than null.
        /// </summary>
        public bool IsUpperJaw
        {
            get => (bool)GetValue(IsUpperJawProperty);
            set => SetValue(IsUpperJawProperty, value);
        }

        /// <summary>
        /// This flag is independent of IsUpperJaw: no code here couples them, so both may be true
        /// or both false at the same time.
        /// </summary>
        public bool IsLowerJaw
        {
            get => (bool)GetValue(IsLowerJawProperty);
            set => SetValue(IsLowerJawProperty, value);
        }

        /// <summary>
        /// The name string must equal the wrapper's name for markup to resolve the property. The
        /// owner type ties the identifier to this control, and the metadata sets the default to
        /// false.
        /// </summary>
        public static DependencyProperty IsUpperJawProperty = DependencyProperty.Register(
        "IsUpperJaw",
        typeof(bool),
        typeof(ToothSchemaControl),
        new PropertyMetadata(false, (o, args) =>
        {
            // The as cast yields null for any object that is not this control, and the guard then
            // skips the write-back.
            var uc = o as ToothSchemaControl;
            if (uc != null)
            {
                // This writes back the value that was just stored, so the property system sees no
                // change and does not call this callback again; the flag's value stays the same.
                uc.IsUpperJaw = (bool)args.NewValue;
            }
        }));

        /// <summary>
        /// Mirrors the upper-jaw registration with its own default of false and its own callback,
        /// so changing one flag never raises the other's callback.
        /// </summary>
        public static DependencyProperty IsLowerJawProperty = DependencyProperty.Register(
            "IsLowerJaw",
            typeof(bool),
            typeof(ToothSchemaControl),
            new PropertyMetadata(false, (o, args) =>
            {
                // Same instance check as the upper-jaw callback: only a ToothSchemaControl gets
                // the write-back.
                var uc = o as ToothSchemaControl;
                if (uc != null)
                {
                    uc.IsLowerJaw = (bool)args.NewValue;
                }
            }));

        /// <summary>
        /// The command defaults to null. The (object)null cast makes the call bind to the Create
        /// overload that takes a default value; a bare null literal could also fit the overload
        /// that takes a default-value factory.
        /// </summary>
        public static DependencyProperty PointerPressedCommandProperty = DependencyProperty.Register(
            "PointerPressedCommand",
            typeof(IRelayCommand),
            typeof(ToothSchemaControl),
            PropertyMetadata.Create((object)null, (o, args) =>
            {
                // Only instances of this control pass the check; for anything else the callback
                // does nothing.
                var uc = o as ToothSchemaControl;
                if (uc != null)
                {
                    // The as cast turns a value that is not an IRelayCommand into null, so the
                    // wrapper is assigned null rather than the call throwing.
                    uc.PointerPressedCommand = args.NewValue as IRelayCommand;
                }
            }));

        /// <summary>
        /// Reads through an as cast, so the result is null both while unset and when the stored
        /// object has another type; callers must check for null before invoking it.
        /// </summary>
        public IRelayCommand PointerPressedCommand
        {
            get => GetValue(PointerPressedCommandProperty) as IRelayCommand;
            set => SetValue(PointerPressedCommandProperty, value);
        }

        #region Brushes

        /// <summary>
        /// First of thirty-two brush identifiers that share one pattern: type Brush, owner
        /// ToothSchemaControl, default null and a write-back callback. They differ only in the name
        /// string and the wrapper they assign.
        /// </summary>
        public static DependencyProperty T11BrushProperty = DependencyProperty.Register(
            "T11Brush",
            typeof(Brush),
            typeof(ToothSchemaControl),
            PropertyMetadata.Create((object)null, (o, args) =>
            {
                var uc = o as ToothSchemaControl;
                if (uc != null)
                {
                    // A cleared or non-Brush new value arrives here as null, so T11Brush then
                    // reads null.
                    uc.T11Brush = args.NewValue as Brush;
                }
            }));

        /// <summary>
        /// Returns null until a brush is assigned, because the registered default is null and the
        /// getter uses an as cast rather than a direct one.
        /// </summary>
        public Brush T11Brush
        {
            get => GetValue(T11BrushProperty) as Brush;
            set => SetValue(T11BrushProperty, value);
        }

        /// <summary>
        /// When this block is copied to add a brush, the name string, the field and the wrapper
        /// must all change together; a mismatch between the string and the wrapper name breaks
        /// lookup from markup.
        /// </summary>
        public static DependencyProperty T12BrushProperty = DependencyProperty.Register(
            "T12Brush",
            typeof(Brush),
            typeof(ToothSchemaControl),
            PropertyMetadata.Create((object)null, (o, args) =>
            {
                var uc = o as ToothSchemaControl;
                if (uc != null)
                {
                    uc.T12Brush = args.NewValue as Brush;
                }
            }));

        /// <summary>
        /// The setter's SetValue raises T12's callback, which calls this setter again with the same
        /// brush; that second call changes nothing, so the cycle stops after one pass.
        /// </summary>
        public Brush T12Brush
        {
            get => GetValue(T12BrushProperty) as Brush;
            set => SetValue(T12BrushProperty, value);
        }

        /// <summary>
        /// Registration happens once per type. All instances share this identifier, but each
        /// instance keeps its own T13 brush value.
        /// </summary>
        public static DependencyProperty T13BrushProperty = DependencyProperty.Register(
            "T13Brush",
            typeof(Brush),
            typeof(ToothSchemaControl),
            PropertyMetadata.Create((object)null, (o, args) =>
            {
                var uc = o as ToothSchemaControl;
                if (uc != null)
                {
                    uc.T13Brush = args.NewValue as Brush;
                }
            }));

        /// <summary>
        /// Assigning null stores null as the local value. The default is also null, so reads look
        /// the same as for a property that was never set.
        /// </summary>
        public Brush T13Brush
        {
            get => GetValue(T13BrushProperty) as Brush;
            set => SetValue(T13BrushProperty, value);
        }

        /// <summary>
        /// Same shape as T11: the callback first confirms the sender is this control, then routes
        /// the new brush through T14Brush.
        /// </summary>
        public static DependencyProperty T14BrushProperty = DependencyProperty.Register(
            "T14Brush",
            typeof(Brush),
            typeof(ToothSchemaControl),
            PropertyMetadata.Create((object)null, (o, args) =>
            {
                var uc = o as ToothSchemaControl;
                if (uc != null)
                {
                    uc.T14Brush = args.NewValue as Brush;
                }
            }));

        public Brush T14Brush
        {
            get => GetValue(T14BrushProperty) as Brush;
            set => SetValue(T14BrushProperty, value);
        }

        /// <summary>
        /// Static fields initialize in textual order, so T15 is registered after T14 and before
        /// T16. Nothing here depends on that order, because each registration stands alone.
        /// </summary>
        public static DependencyProperty T15BrushProperty = DependencyProperty.Register(
            "T15Brush",
            typeof(Brush),
            typeof(ToothSchemaControl),
            PropertyMetadata.Create((object)null, (o, args) =>
            {
                var uc = o as ToothSchemaControl;
                if (uc != null)
                {
                    uc.T15Brush = args.NewValue as Brush;
                }
            }));

        public Brush T15Brush
        {
            get => GetValue(T15BrushProperty) as Brush;
            set => SetValue(T15BrushProperty, value);
        }

        /// <summary>
        /// T16 has its own slot in the property system; setting it leaves every other tooth brush
        /// untouched.
        /// </summary>
        public static DependencyProperty T16BrushProperty = DependencyProperty.Register(
            "T16Brush",
            typeof(Brush),
            typeof(ToothSchemaControl),
            PropertyMetadata.Create((object)null, (o, args) =>
            {
                var uc = o as ToothSchemaControl;
                if (uc != null)
                {
                    uc.T16Brush = args.NewValue as Brush;
                }
            }));

        public Brush T16Brush
        {
            get => GetValue(T16BrushProperty) as Brush;
            set => SetValue(T16BrushProperty, value);
        }

        /// <summary>
        /// The callback receives the old and new values in args; only NewValue is used here, and
        /// the previous brush is never looked at.
        /// </summary>
        public static DependencyProperty T17BrushProperty = DependencyProperty.Register(
            "T17Brush",
            typeof(Brush),
            typeof(ToothSchemaControl),
            PropertyMetadata.Create((object)null, (o, args) =>
            {
                var uc = o as ToothSchemaControl;
                if (uc != null)
                {
                    uc.T17Brush = args.NewValue as Brush;
                }
            }));

        public Brush T17Brush
        {
            get => GetValue(T17BrushProperty) as Brush;
            set => SetValue(T17BrushProperty, value);
        }

        /// <summary>
        /// T18 closes the first run of eight names, T11 to T18. The next identifier starts the T21
        /// run.
        /// </summary>
        public static DependencyProperty T18BrushProperty = DependencyProperty.Register(
            "T18Brush",
            typeof(Brush),
            typeof(ToothSchemaControl),
            PropertyMetadata.Create((object)null, (o, args) =>
            {
                var uc = o as ToothSchemaControl;
                if (uc != null)
                {
                    uc.T18Brush = args.NewValue as Brush;
                }
            }));

        public Brush T18Brush
        {
            get => GetValue(T18BrushProperty) as Brush;
            set => SetValue(T18BrushProperty, value);
        }

        /// <summary>
        /// Start of the second run of eight, T21 to T28. The behaviour is identical to the first
        /// run: a null default and a write-back of the new brush.
        /// </summary>
        public static DependencyProperty T21BrushProperty = DependencyProperty.Register(
            "T21Brush",
            typeof(Brush),
            typeof(ToothSchemaControl),
            PropertyMetadata.Create((object)null, (o, args) =>
            {
                var uc = o as ToothSchemaControl;
                if (uc != null)
                {
                    uc.T21Brush = args.NewValue as Brush;
                }
            }));

        /// <summary>
        /// Like the other wrappers, the getter returns whatever brush object was stored, so the
        /// same instance can be assigned to several tooth properties at once.
        /// </summary>
        public Brush T21Brush
        {
            get => GetValue(T21BrushProperty) as Brush;
            set => SetValue(T21BrushProperty, value);
        }

        public static DependencyProperty T22BrushProperty = DependencyProperty.Register(
            "T22Brush",
            typeof(Brush),
            typeof(ToothSchemaControl),
            PropertyMetadata.Create((object)null, (o, args) =>
            {
                var uc = o as ToothSchemaControl;
                if (uc != null)
                {
                    uc.T22Brush = args.NewValue as Brush;
                }
            }));

        /// <summary>
        /// The setter accepts any Brush subclass, because the property is registered with the base
        /// type Brush.
        /// </summary>
        public Brush T22Brush
        {
            get => GetValue(T22BrushProperty) as Brush;
            set => SetValue(T22BrushProperty, value);
        }

        public static DependencyProperty T23BrushProperty = DependencyProperty.Register(
            "T23Brush",
            typeof(Brush),
            typeof(ToothSchemaControl),
            PropertyMetadata.Create((object)null, (o, args) =>
            {
                var uc = o as ToothSchemaControl;
                if (uc != null)
                {
                    uc.T23Brush = args.NewValue as Brush;
                }
            }));

        public Brush T23Brush
        {
            get => GetValue(T23BrushProperty) as Brush;
            set => SetValue(T23BrushProperty, value);
        }

        /// <summary>
        /// The sender check uses as with a null test, so a callback raised for another object type
        /// returns without side effects.
        /// </summary>
        public static DependencyProperty T24BrushProperty = DependencyProperty.Register(
            "T24Brush",
            typeof(Brush),
            typeof(ToothSchemaControl),
            PropertyMetadata.Create((object)null, (o, args) =>
            {
                var uc = o as ToothSchemaControl;
                if (uc != null)
                {
                    uc.T24Brush = args.NewValue as Brush;
                }
            }));

        public Brush T24Brush
        {
            get => GetValue(T24BrushProperty) as Brush;
            set => SetValue(T24BrushProperty, value);
        }

        /// <summary>
        /// T25 registers with a null default, so the property reads null until a brush is assigned.
        /// </summary>
        public static DependencyProperty T25BrushProperty = DependencyProperty.Register(
            "T25Brush",
            typeof(Brush),
            typeof(ToothSchemaControl),
            PropertyMetadata.Create((object)null, (o, args) =>
            {
                var uc = o as ToothSchemaControl;
                if (uc != null)
                {
                    uc.T25Brush = args.NewValue as Brush;
                }
            }));

        public Brush T25Brush
        {
            get => GetValue(T25BrushProperty) as Brush;
            set => SetValue(T25BrushProperty, value);
        }

        /// <summary>
        /// T26 follows the same registration; its name string is the only link between markup and
        /// this identifier.
        /// </summary>
        public static DependencyProperty T26BrushProperty = DependencyProperty.Register(
            "T26Brush",
            typeof(Brush),
            typeof(ToothSchemaControl),
            PropertyMetadata.Create((object)null, (o, args) =>
            {
                var uc = o as ToothSchemaControl;
                if (uc != null)
                {
                    uc.T26Brush = args.NewValue as Brush;
                }
            }));

        public Brush T26Brush
        {
            get => GetValue(T26BrushProperty) as Brush;
            set => SetValue(T26BrushProperty, value);
        }

        /// <summary>
        /// Like each brush callback, T27's writes back exactly the value it received, so the stored
        /// brush never differs from args.NewValue.
        /// </summary>
        public static DependencyProperty T27BrushProperty = DependencyProperty.Register(
            "T27Brush",
            typeof(Brush),
            typeof(ToothSchemaControl),
            PropertyMetadata.Create((object)null, (o, args) =>
            {
                var uc = o as ToothSchemaControl;
                if (uc != null)
                {
                    uc.T27Brush = args.NewValue as Brush;
                }
            }));

        public Brush T27Brush
        {
            get => GetValue(T27BrushProperty) as Brush;
            set => SetValue(T27BrushProperty, value);
        }

        /// <summary>
        /// T28 ends the second run. Its wrapper and callback follow the same pattern as T21 to T27.
        /// </summary>
        public static DependencyProperty T28BrushProperty = DependencyProperty.Register(
            "T28Brush",
            typeof(Brush),
            typeof(ToothSchemaControl),
            PropertyMetadata.Create((object)null, (o, args) =>
            {
                var uc = o as ToothSchemaControl;
                if (uc != null)
                {
                    uc.T28Brush = args.NewValue as Brush;
                }
            }));

        public Brush T28Brush
        {
            get => GetValue(T28BrushProperty) as Brush;
            set => SetValue(T28BrushProperty, value);
        }

        /// <summary>
        /// Start of the third run of eight, T31 to T38. It has the same Brush type, the same null
        /// default and the same write-back as the runs before it.
        /// </summary>
        public static DependencyProperty T31BrushProperty = DependencyProperty.Register(
            "T31Brush",
            typeof(Brush),
            typeof(ToothSchemaControl),
            PropertyMetadata.Create((object)null, (o, args) =>
            {
                var uc = o as ToothSchemaControl;
                if (uc != null)
                {
                    uc.T31Brush = args.NewValue as Brush;
                }
            }));

        /// <summary>
        /// The getter's as cast means a stored value that is not a Brush reads as null rather than
        /// throwing.
        /// </summary>
        public Brush T31Brush
        {
            get => GetValue(T31BrushProperty) as Brush;
            set => SetValue(T31BrushProperty, value);
        }

        public static DependencyProperty T32BrushProperty = DependencyProperty.Register(
            "T32Brush",
            typeof(Brush),
            typeof(ToothSchemaControl),
            PropertyMetadata.Create((object)null, (o, args) =>
            {
                var uc = o as ToothSchemaControl;
                if (uc != null)
                {
                    uc.T32Brush = args.NewValue as Brush;
                }
            }));

        public Brush T32Brush
        {
            get => GetValue(T32BrushProperty) as Brush;
            set => SetValue(T32BrushProperty, value);
        }

        /// <summary>
        /// T33's callback goes through the public setter rather than calling SetValue directly;
        /// both end in the same call on T33BrushProperty.
        /// </summary>
        public static DependencyProperty T33BrushProperty = DependencyProperty.Register(
            "T33Brush",
            typeof(Brush),
            typeof(ToothSchemaControl),
            PropertyMetadata.Create((object)null, (o, args) =>
            {
                var uc = o as ToothSchemaControl;
                if (uc != null)
                {
                    uc.T33Brush = args.NewValue as Brush;
                }
            }));

        public Brush T33Brush
        {
            get => GetValue(T33BrushProperty) as Brush;
            set => SetValue(T33BrushProperty, value);
        }

        /// <summary>
        /// Each tooth identifier is a separate static field, so a loop over the tooth names would
        /// have to list all thirty-two fields explicitly.
        /// </summary>
        public static DependencyProperty T34BrushProperty = DependencyProperty.Register(
            "T34Brush",
            typeof(Brush),
            typeof(ToothSchemaControl),
            PropertyMetadata.Create((object)null, (o, args) =>
            {
                var uc = o as ToothSchemaControl;
                if (uc != null)
                {
                    uc.T34Brush = args.NewValue as Brush;
                }
            }));

        public Brush T34Brush
        {
            get => GetValue(T34BrushProperty) as Brush;
            set => SetValue(T34BrushProperty, value);
        }

        public static DependencyProperty T35BrushProperty = DependencyProperty.Register(
            "T35Brush",
            typeof(Brush),
            typeof(ToothSchemaControl),
            PropertyMetadata.Create((object)null, (o, args) =>
            {
                var uc = o as ToothSchemaControl;
                if (uc != null)
                {
                    uc.T35Brush = args.NewValue as Brush;
                }
            }));

        public Brush T35Brush
        {
            get => GetValue(T35BrushProperty) as Brush;
            set => SetValue(T35BrushProperty, value);
        }

        /// <summary>
        /// T36 is registered with a null default, so unset teeth get no brush from this class.
        /// </summary>
        public static DependencyProperty T36BrushProperty = DependencyProperty.Register(
            "T36Brush",
            typeof(Brush),
            typeof(ToothSchemaControl),
            PropertyMetadata.Create((object)null, (o, args) =>
            {
                var uc = o as ToothSchemaControl;
                if (uc != null)
                {
                    uc.T36Brush = args.NewValue as Brush;
                }
            }));

        public Brush T36Brush
        {
            get => GetValue(T36BrushProperty) as Brush;
            set => SetValue(T36BrushProperty, value);
        }

        public static DependencyProperty T37BrushProperty = DependencyProperty.Register(
            "T37Brush",
            typeof(Brush),
            typeof(ToothSchemaControl),
            PropertyMetadata.Create((object)null, (o, args) =>
            {
                var uc = o as ToothSchemaControl;
                if (uc != null)
                {
                    uc.T37Brush = args.NewValue as Brush;
                }
            }));

        public Brush T37Brush
        {
            get => GetValue(T37BrushProperty) as Brush;
            set => SetValue(T37BrushProperty, value);
        }

        /// <summary>
        /// T38 closes the third run; the fourth run, T41 to T48, follows with the same pattern.
        /// </summary>
        public static DependencyProperty T38BrushProperty = DependencyProperty.Register(
            "T38Brush",
            typeof(Brush),
            typeof(ToothSchemaControl),
            PropertyMetadata.Create((object)null, (o, args) =>
            {
                var uc = o as ToothSchemaControl;
                if (uc != null)
                {
                    uc.T38Brush = args.NewValue as Brush;
                }
            }));

        public Brush T38Brush
        {
            get => GetValue(T38BrushProperty) as Brush;
            set => SetValue(T38BrushProperty, value);
        }

        /// <summary>
        /// Start of the fourth and last run of eight, T41 to T48, which brings the brush total to
        /// thirty-two identifiers.
        /// </summary>
        public static DependencyProperty T41BrushProperty = DependencyProperty.Register(
            "T41Brush",
            typeof(Brush),
            typeof(ToothSchemaControl),
            PropertyMetadata.Create((object)null, (o, args) =>
            {
                var uc = o as ToothSchemaControl;
                if (uc != null)
                {
                    uc.T41Brush = args.NewValue as Brush;
                }
            }));

        /// <summary>
        /// Reading T41Brush never assigns anything; it only returns the local value or the null
        /// default.
        /// </summary>
        public Brush T41Brush
        {
            get => GetValue(T41BrushProperty) as Brush;
            set => SetValue(T41BrushProperty, value);
        }

        public static DependencyProperty T42BrushProperty = DependencyProperty.Register(
            "T42Brush",
            typeof(Brush),
            typeof(ToothSchemaControl),
            PropertyMetadata.Create((object)null, (o, args) =>
            {
                var uc = o as ToothSchemaControl;
                if (uc != null)
                {
                    uc.T42Brush = args.NewValue as Brush;
                }
            }));

        public Brush T42Brush
        {
            get => GetValue(T42BrushProperty) as Brush;
            set => SetValue(T42BrushProperty, value);
        }

        public static DependencyProperty T43BrushProperty = DependencyProperty.Register(
            "T43Brush",
            typeof(Brush),
            typeof(ToothSchemaControl),
            PropertyMetadata.Create((object)null, (o, args) =>
            {
                var uc = o as ToothSchemaControl;
                if (uc != null)
                {
                    uc.T43Brush = args.NewValue as Brush;
                }
            }));

        public Brush T43Brush
        {
            get => GetValue(T43BrushProperty) as Brush;
            set => SetValue(T43BrushProperty, value);
        }

        /// <summary>
        /// T44 follows the common pattern: a Brush type, a null default, and a callback that checks
        /// the sender and then writes back the new value.
        /// </summary>
        public static DependencyProperty T44BrushProperty = DependencyProperty.Register(
            "T44Brush",
            typeof(Brush),
            typeof(ToothSchemaControl),
            PropertyMetadata.Create((object)null, (o, args) =>
            {
                var uc = o as ToothSchemaControl;
                if (uc != null)
                {
                    uc.T44Brush = args.NewValue as Brush;
                }
            }));

        public Brush T44Brush
        {
            get => GetValue(T44BrushProperty) as Brush;
            set => SetValue(T44BrushProperty, value);
        }

        public static DependencyProperty T45BrushProperty = DependencyProperty.Register(
            "T45Brush",
            typeof(Brush),
            typeof(ToothSchemaControl),
            PropertyMetadata.Create((object)null, (o, args) =>
            {
                var uc = o as ToothSchemaControl;
                if (uc != null)
                {
                    uc.T45Brush = args.NewValue as Brush;
                }
            }));

        public Brush T45Brush
        {
            get => GetValue(T45BrushProperty) as Brush;
            set => SetValue(T45BrushProperty, value);
        }

        /// <summary>
        /// As with every brush here, T46's value is per instance, so two schema controls can show
        /// different brushes for the same tooth name.
        /// </summary>
        public static DependencyProperty T46BrushProperty = DependencyProperty.Register(
            "T46Brush",
            typeof(Brush),
            typeof(ToothSchemaControl),
            PropertyMetadata.Create((object)null, (o, args) =>
            {
                var uc = o as ToothSchemaControl;
                if (uc != null)
                {
                    uc.T46Brush = args.NewValue as Brush;
                }
            }));

        public Brush T46Brush
        {
            get => GetValue(T46BrushProperty) as Brush;
            set => SetValue(T46BrushProperty, value);
        }

        public static DependencyProperty T47BrushProperty = DependencyProperty.Register(
            "T47Brush",
            typeof(Brush),
            typeof(ToothSchemaControl),
            PropertyMetadata.Create((object)null, (o, args) =>
            {
                var uc = o as ToothSchemaControl;
                if (uc != null)
                {
                    uc.T47Brush = args.NewValue as Brush;
                }
            }));

        public Brush T47Brush
        {
            get => GetValue(T47BrushProperty) as Brush;
            set => SetValue(T47BrushProperty, value);
        }

        /// <summary>
        /// Last identifier registered in this type; after this field initializes, every property
        /// that the wrappers use exists.
        /// </summary>
        public static DependencyProperty T48BrushProperty = DependencyProperty.Register(
            "T48Brush",
            typeof(Brush),
            typeof(ToothSchemaControl),
            PropertyMetadata.Create((object)null, (o, args) =>
            {
                var uc = o as ToothSchemaControl;
                if (uc != null)
                {
                    uc.T48Brush = args.NewValue as Brush;
                }
            }));

        /// <summary>
        /// Final wrapper. Like the others, it reads T48BrushProperty with an as cast and writes it
        /// with SetValue, which raises the write-back callback registered above.
        /// </summary>
        public Brush T48Brush
        {
            get => GetValue(T48BrushProperty) as Brush;
            set => SetValue(T48BrushProperty, value);
        }

        #endregion
        #endregion
    }
}
