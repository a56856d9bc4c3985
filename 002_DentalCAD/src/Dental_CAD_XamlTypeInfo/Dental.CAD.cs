/*
 * Gives code that holds only object references typed access to properties of several WinUI
 * controls: a tooth schema control, an expander, a parameter list, OxyPlot plot views and tracker
 * definitions, an error label, an async button helper label, and a converter base. Each getter
 * casts the untyped instance to one concrete type and returns one property as object. Each setter
 * also casts the incoming value to that property's type before assigning it. A getter and a setter
 * that share a number act on the same property. The methods keep no state and need no call order;
 * they touch only the instance passed in, and the control's own property setter still runs on each
 * write.
 */
namespace Dental.CAD.Dental_CAD_XamlTypeInfo
{
#pragma warning disable CS0108 // 成员隐藏继承的成员，缺少 new 关键字
    internal partial class XamlTypeInfoProvider
    {





        /// <summary>
        /// Assigns T11Brush. The Brush cast lets null through, so a null Value is assigned as null.
        /// A string or any other non-Brush object throws InvalidCastException before the property
        /// is touched.
        /// </summary>
        private void set_485_ToothSchemaControl_T11Brush(object instance, object Value)
        {
            // The instance cast runs before the value cast. Passing an ExpanderControl here throws
            // InvalidCastException, and Value is never examined. A null instance passes this cast
            // and then fails with NullReferenceException on the assignment.
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.T11Brush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        /// <summary>
        /// Returns whatever the T12Brush getter yields, typed as object. Brush is a reference type,
        /// so nothing is boxed, and an unset brush comes back as null.
        /// </summary>
        private object get_486_ToothSchemaControl_T12Brush(object instance)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            return that.T12Brush;
        }
        /// <summary>
        /// Writes the property that get_486 reads. A value stored here is what get_486 returns
        /// next, unless the control's own setter changes it.
        /// </summary>
        private void set_486_ToothSchemaControl_T12Brush(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.T12Brush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        /// <summary>
        /// Same cast-then-read pattern as the other brush getters. Only the instance type is
        /// checked, so any ToothSchemaControl, including a derived class, is accepted.
        /// </summary>
        private object get_487_ToothSchemaControl_T13Brush(object instance)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            return that.T13Brush;
        }
        /// <summary>
        /// Because the cast targets the Brush base type, any Brush subclass is accepted, such as
        /// SolidColorBrush or a gradient brush.
        /// </summary>
        private void set_487_ToothSchemaControl_T13Brush(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.T13Brush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        private object get_488_ToothSchemaControl_T14Brush(object instance)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            return that.T14Brush;
        }
        private void set_488_ToothSchemaControl_T14Brush(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.T14Brush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        /// <summary>
        /// The brush accessors run from 485 to 516, which covers 32 properties. The property names
        /// advance within groups of eight: 11–18, 21–28, 31–38 and 41–48.
        /// </summary>
        private object get_489_ToothSchemaControl_T15Brush(object instance)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            return that.T15Brush;
        }
        private void set_489_ToothSchemaControl_T15Brush(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.T15Brush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        private object get_490_ToothSchemaControl_T16Brush(object instance)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            return that.T16Brush;
        }
        private void set_490_ToothSchemaControl_T16Brush(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.T16Brush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        private object get_491_ToothSchemaControl_T17Brush(object instance)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            return that.T17Brush;
        }
        private void set_491_ToothSchemaControl_T17Brush(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.T17Brush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        /// <summary>
        /// T18Brush is the last property of the first group. The next method number, 493, maps to
        /// T21Brush rather than T19Brush, so the method number and the property name do not advance
        /// in step.
        /// </summary>
        private object get_492_ToothSchemaControl_T18Brush(object instance)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            return that.T18Brush;
        }
        private void set_492_ToothSchemaControl_T18Brush(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.T18Brush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        /// <summary>
        /// First accessor of the second group. The mapping from method number to property here is
        /// 493 to T21Brush, 494 to T22Brush, and so on up to 500 to T28Brush.
        /// </summary>
        private object get_493_ToothSchemaControl_T21Brush(object instance)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            return that.T21Brush;
        }
        /// <summary>
        /// Setting this brush does not affect T11Brush–T18Brush. Each brush setter writes only the
        /// property named in its own body.
        /// </summary>
        private void set_493_ToothSchemaControl_T21Brush(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.T21Brush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        private object get_494_ToothSchemaControl_T22Brush(object instance)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            return that.T22Brush;
        }
        private void set_494_ToothSchemaControl_T22Brush(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.T22Brush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        private object get_495_ToothSchemaControl_T23Brush(object instance)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            return that.T23Brush;
        }
        private void set_495_ToothSchemaControl_T23Brush(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.T23Brush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        private object get_496_ToothSchemaControl_T24Brush(object instance)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            return that.T24Brush;
        }
        private void set_496_ToothSchemaControl_T24Brush(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.T24Brush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        private object get_497_ToothSchemaControl_T25Brush(object instance)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            return that.T25Brush;
        }
        private void set_497_ToothSchemaControl_T25Brush(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.T25Brush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        /// <summary>
        /// Like every brush getter, this one reads a single property and changes nothing on the
        /// control.
        /// </summary>
        private object get_498_ToothSchemaControl_T26Brush(object instance)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            return that.T26Brush;
        }
        private void set_498_ToothSchemaControl_T26Brush(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.T26Brush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        private object get_499_ToothSchemaControl_T27Brush(object instance)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            return that.T27Brush;
        }
        private void set_499_ToothSchemaControl_T27Brush(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.T27Brush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        private object get_500_ToothSchemaControl_T28Brush(object instance)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            return that.T28Brush;
        }
        private void set_500_ToothSchemaControl_T28Brush(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.T28Brush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        /// <summary>
        /// Third group: 501 maps to T31Brush, through 508 to T38Brush.
        /// </summary>
        private object get_501_ToothSchemaControl_T31Brush(object instance)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            return that.T31Brush;
        }
        /// <summary>
        /// A value of the wrong type fails at the Brush cast, not inside the control. For example,
        /// a boxed Color throws InvalidCastException here because Color is not a Brush.
        /// </summary>
        private void set_501_ToothSchemaControl_T31Brush(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.T31Brush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        private object get_502_ToothSchemaControl_T32Brush(object instance)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            return that.T32Brush;
        }
        private void set_502_ToothSchemaControl_T32Brush(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.T32Brush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        private object get_503_ToothSchemaControl_T33Brush(object instance)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            return that.T33Brush;
        }
        private void set_503_ToothSchemaControl_T33Brush(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.T33Brush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        private object get_504_ToothSchemaControl_T34Brush(object instance)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            return that.T34Brush;
        }
        private void set_504_ToothSchemaControl_T34Brush(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.T34Brush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        private object get_505_ToothSchemaControl_T35Brush(object instance)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            return that.T35Brush;
        }
        private void set_505_ToothSchemaControl_T35Brush(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.T35Brush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        private object get_506_ToothSchemaControl_T36Brush(object instance)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            return that.T36Brush;
        }
        private void set_506_ToothSchemaControl_T36Brush(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.T36Brush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        private object get_507_ToothSchemaControl_T37Brush(object instance)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            return that.T37Brush;
        }
        private void set_507_ToothSchemaControl_T37Brush(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.T37Brush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        private object get_508_ToothSchemaControl_T38Brush(object instance)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            return that.T38Brush;
        }
        private void set_508_ToothSchemaControl_T38Brush(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.T38Brush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        /// <summary>
        /// Fourth and last brush group: 509 maps to T41Brush, through 516 to T48Brush.
        /// </summary>
        private object get_509_ToothSchemaControl_T41Brush(object instance)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            return that.T41Brush;
        }
        private void set_509_ToothSchemaControl_T41Brush(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.T41Brush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        private object get_510_ToothSchemaControl_T42Brush(object instance)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            return that.T42Brush;
        }
        private void set_510_ToothSchemaControl_T42Brush(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.T42Brush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        private object get_511_ToothSchemaControl_T43Brush(object instance)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            return that.T43Brush;
        }
        private void set_511_ToothSchemaControl_T43Brush(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.T43Brush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        private object get_512_ToothSchemaControl_T44Brush(object instance)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            return that.T44Brush;
        }
        private void set_512_ToothSchemaControl_T44Brush(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.T44Brush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        private object get_513_ToothSchemaControl_T45Brush(object instance)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            return that.T45Brush;
        }
        private void set_513_ToothSchemaControl_T45Brush(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.T45Brush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        private object get_514_ToothSchemaControl_T46Brush(object instance)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            return that.T46Brush;
        }
        private void set_514_ToothSchemaControl_T46Brush(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.T46Brush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        private object get_515_ToothSchemaControl_T47Brush(object instance)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            return that.T47Brush;
        }
        private void set_515_ToothSchemaControl_T47Brush(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.T47Brush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        private object get_516_ToothSchemaControl_T48Brush(object instance)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            return that.T48Brush;
        }
        /// <summary>
        /// Last brush setter in the sequence. The next number, 517, moves on to a command property
        /// of the same control.
        /// </summary>
        private void set_516_ToothSchemaControl_T48Brush(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.T48Brush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        /// <summary>
        /// Returns the command object held by PointerPressedCommand, or null if none is set.
        /// </summary>
        private object get_517_ToothSchemaControl_PointerPressedCommand(object instance)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            return that.PointerPressedCommand;
        }
        /// <summary>
        /// The cast targets the IRelayCommand interface, so any object implementing it is accepted
        /// whatever its class. Null also passes the cast and is assigned as null.
        /// </summary>
        private void set_517_ToothSchemaControl_PointerPressedCommand(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.PointerPressedCommand = (global::Dental.Utils.MVVM.RelayCommands.IRelayCommand)Value;
        }

        /// <summary>
        /// Reading a bool property boxes it, so each call allocates a new object holding true or
        /// false.
        /// </summary>
        private object get_518_ToothSchemaControl_IsUpperJaw(object instance)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            return that.IsUpperJaw;
        }
        /// <summary>
        /// (bool)Value is an unboxing cast. A null Value throws NullReferenceException, and a boxed
        /// int 1 throws InvalidCastException because only a boxed bool unboxes to bool.
        /// </summary>
        private void set_518_ToothSchemaControl_IsUpperJaw(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.IsUpperJaw = (bool)Value;
        }

        /// <summary>
        /// IsLowerJaw is read separately from IsUpperJaw. These accessors do not relate the two
        /// flags to each other.
        /// </summary>
        private object get_519_ToothSchemaControl_IsLowerJaw(object instance)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            return that.IsLowerJaw;
        }
        /// <summary>
        /// Writes only IsLowerJaw. These accessors would accept true for both jaw flags at once,
        /// and any rule tying the two flags together is up to the control itself.
        /// </summary>
        private void set_519_ToothSchemaControl_IsLowerJaw(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ToothSchemaControl)instance;
            that.IsLowerJaw = (bool)Value;
        }

        /// <summary>
        /// The cast names the closed generic type DataConverterBase&lt;double, double&gt;. A class
        /// deriving from that exact closed type passes, but a DataConverterBase&lt;int, double&gt;
        /// instance throws InvalidCastException.
        /// </summary>
        private object get_520_DataConverterBase_IsInputNullable(object instance)
        {
            var that = (global::Dental.Utils.Core.Converters.DataConverterBase<double, double>)instance;
            return that.IsInputNullable;
        }

        /// <summary>
        /// Same closed-generic cast as get_520. Like get_520, only a getter is defined for this
        /// property in this group.
        /// </summary>
        private object get_521_DataConverterBase_IsOutputNullable(object instance)
        {
            var that = (global::Dental.Utils.Core.Converters.DataConverterBase<double, double>)instance;
            return that.IsOutputNullable;
        }

        /// <summary>
        /// Boxes the bool expansion state into an object for the caller.
        /// </summary>
        private object get_522_ExpanderControl_IsExpanded(object instance)
        {
            var that = (global::Dental.Utils.Controls.ExpanderControl)instance;
            return that.IsExpanded;
        }
        /// <summary>
        /// Unboxes Value to bool. A null Value throws NullReferenceException rather than collapsing
        /// the expander.
        /// </summary>
        private void set_522_ExpanderControl_IsExpanded(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ExpanderControl)instance;
            that.IsExpanded = (bool)Value;
        }

        /// <summary>
        /// HeaderContent is returned untyped. It may hold a string, a UI element or any other
        /// object that was assigned.
        /// </summary>
        private object get_523_ExpanderControl_HeaderContent(object instance)
        {
            var that = (global::Dental.Utils.Controls.ExpanderControl)instance;
            return that.HeaderContent;
        }
        /// <summary>
        /// No cast is applied to Value, so anything is assigned as is, including null. Unlike the
        /// typed setters, a mismatched value cannot fail here.
        /// </summary>
        private void set_523_ExpanderControl_HeaderContent(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ExpanderControl)instance;
            that.HeaderContent = Value;
        }

        private object get_524_ExpanderControl_Content(object instance)
        {
            var that = (global::Dental.Utils.Controls.ExpanderControl)instance;
            return that.Content;
        }
        /// <summary>
        /// Like the header setter, this passes Value straight through. The ExpanderControl instance
        /// cast is the only check this method performs.
        /// </summary>
        private void set_524_ExpanderControl_Content(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ExpanderControl)instance;
            that.Content = Value;
        }

        /// <summary>
        /// Default holds a value of the nested enum EDefaultMode. Returning it as object boxes the
        /// enum value.
        /// </summary>
        private object get_525_ExpanderControl_Default(object instance)
        {
            var that = (global::Dental.Utils.Controls.ExpanderControl)instance;
            return that.Default;
        }
        /// <summary>
        /// The enum unboxing cast throws NullReferenceException on a null Value, so a default mode
        /// cannot be cleared through this setter.
        /// </summary>
        private void set_525_ExpanderControl_Default(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ExpanderControl)instance;
            that.Default = (global::Dental.Utils.Controls.ExpanderControl.EDefaultMode)Value;
        }

        /// <summary>
        /// Parameters is returned as an untyped object. Callers must cast it to whatever collection
        /// or object was assigned.
        /// </summary>
        private object get_526_ParameterList_Parameters(object instance)
        {
            var that = (global::Dental.Utils.Controls.ParameterList)instance;
            return that.Parameters;
        }
        /// <summary>
        /// Assigns any object to Parameters without a cast. What the list accepts as parameters is
        /// up to ParameterList itself.
        /// </summary>
        private void set_526_ParameterList_Parameters(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ParameterList)instance;
            that.Parameters = Value;
        }

        private object get_527_ParameterList_ItemTemplateSelector(object instance)
        {
            var that = (global::Dental.Utils.Controls.ParameterList)instance;
            return that.ItemTemplateSelector;
        }
        /// <summary>
        /// The cast is to the concrete class TypeTemplateSelector, not to a general selector base
        /// type. Any other selector class throws InvalidCastException, while null is accepted.
        /// </summary>
        private void set_527_ParameterList_ItemTemplateSelector(object instance, object Value)
        {
            var that = (global::Dental.Utils.Controls.ParameterList)instance;
            that.ItemTemplateSelector = (global::Dental.Utils.Controls.TypeTemplateSelector)Value;
        }

        /// <summary>
        /// Casts to the base view type PlotViewBase, so this works for PlotView and for any other
        /// class derived from PlotViewBase.
        /// </summary>
        private object get_528_PlotViewBase_Model(object instance)
        {
            var that = (global::OxyPlot.PlotViewBase)instance;
            return that.Model;
        }
        /// <summary>
        /// Accepts only a PlotModel or null. An object of another model type fails at the cast.
        /// </summary>
        private void set_528_PlotViewBase_Model(object instance, object Value)
        {
            var that = (global::OxyPlot.PlotViewBase)instance;
            that.Model = (global::OxyPlot.PlotModel)Value;
        }

        /// <summary>
        /// This accessor casts to the derived PlotView type. A PlotViewBase subclass that is not a
        /// PlotView works with get_528 but throws InvalidCastException here.
        /// </summary>
        private object get_529_PlotView_DisconnectCanvasWhileUpdating(object instance)
        {
            var that = (global::OxyPlot.PlotView)instance;
            return that.DisconnectCanvasWhileUpdating;
        }
        private void set_529_PlotView_DisconnectCanvasWhileUpdating(object instance, object Value)
        {
            var that = (global::OxyPlot.PlotView)instance;
            that.DisconnectCanvasWhileUpdating = (bool)Value;
        }

        private object get_530_PlotView_HandleRightClicks(object instance)
        {
            var that = (global::OxyPlot.PlotView)instance;
            return that.HandleRightClicks;
        }
        /// <summary>
        /// Unboxes to bool. A null Value throws NullReferenceException, as in the other bool
        /// setters.
        /// </summary>
        private void set_530_PlotView_HandleRightClicks(object instance, object Value)
        {
            var that = (global::OxyPlot.PlotView)instance;
            that.HandleRightClicks = (bool)Value;
        }

        /// <summary>
        /// TextMeasurementMethod is an OxyPlot enum, so the returned object is a boxed enum value.
        /// </summary>
        private object get_531_PlotView_TextMeasurementMethod(object instance)
        {
            var that = (global::OxyPlot.PlotView)instance;
            return that.TextMeasurementMethod;
        }
        /// <summary>
        /// Unboxing to the enum fails with NullReferenceException when Value is null.
        /// </summary>
        private void set_531_PlotView_TextMeasurementMethod(object instance, object Value)
        {
            var that = (global::OxyPlot.PlotView)instance;
            that.TextMeasurementMethod = (global::OxyPlot.TextMeasurementMethod)Value;
        }

        /// <summary>
        /// Only a getter is defined for ActualController, which is read from PlotViewBase.
        /// </summary>
        private object get_532_PlotViewBase_ActualController(object instance)
        {
            var that = (global::OxyPlot.PlotViewBase)instance;
            return that.ActualController;
        }

        /// <summary>
        /// ActualModel is exposed through a getter only, next to the settable Model property
        /// handled by get_528 and set_528.
        /// </summary>
        private object get_533_PlotViewBase_ActualModel(object instance)
        {
            var that = (global::OxyPlot.PlotViewBase)instance;
            return that.ActualModel;
        }

        /// <summary>
        /// Returns ClientArea boxed as object. The caller must unbox it to the property's own type.
        /// </summary>
        private object get_534_PlotViewBase_ClientArea(object instance)
        {
            var that = (global::OxyPlot.PlotViewBase)instance;
            return that.ClientArea;
        }

        /// <summary>
        /// Returns the TrackerDefinitions object itself. Any changes to that collection happen on
        /// the returned object, not through a setter.
        /// </summary>
        private object get_535_PlotViewBase_TrackerDefinitions(object instance)
        {
            var that = (global::OxyPlot.PlotViewBase)instance;
            return that.TrackerDefinitions;
        }

        /// <summary>
        /// Casts to TrackerDefinition in the OxyPlot.Controls namespace, which is a different type
        /// from the plot views above.
        /// </summary>
        private object get_536_TrackerDefinition_TrackerKey(object instance)
        {
            var that = (global::OxyPlot.Controls.TrackerDefinition)instance;
            return that.TrackerKey;
        }
        /// <summary>
        /// The string cast lets null through, so the tracker key can be set to null. A non-string
        /// value throws InvalidCastException.
        /// </summary>
        private void set_536_TrackerDefinition_TrackerKey(object instance, object Value)
        {
            var that = (global::OxyPlot.Controls.TrackerDefinition)instance;
            that.TrackerKey = (string)Value;
        }

        private object get_537_TrackerDefinition_TrackerTemplate(object instance)
        {
            var that = (global::OxyPlot.Controls.TrackerDefinition)instance;
            return that.TrackerTemplate;
        }
        /// <summary>
        /// Accepts a ControlTemplate or null. The zoom rectangle and default tracker setters below
        /// use the same template cast.
        /// </summary>
        private void set_537_TrackerDefinition_TrackerTemplate(object instance, object Value)
        {
            var that = (global::OxyPlot.Controls.TrackerDefinition)instance;
            that.TrackerTemplate = (global::Microsoft.UI.Xaml.Controls.ControlTemplate)Value;
        }

        private object get_538_PlotViewBase_Controller(object instance)
        {
            var that = (global::OxyPlot.PlotViewBase)instance;
            return that.Controller;
        }
        /// <summary>
        /// The cast is to the IPlotController interface, so any implementation of it is accepted.
        /// </summary>
        private void set_538_PlotViewBase_Controller(object instance, object Value)
        {
            var that = (global::OxyPlot.PlotViewBase)instance;
            that.Controller = (global::OxyPlot.IPlotController)Value;
        }

        private object get_539_PlotViewBase_DefaultTrackerTemplate(object instance)
        {
            var that = (global::OxyPlot.PlotViewBase)instance;
            return that.DefaultTrackerTemplate;
        }
        private void set_539_PlotViewBase_DefaultTrackerTemplate(object instance, object Value)
        {
            var that = (global::OxyPlot.PlotViewBase)instance;
            that.DefaultTrackerTemplate = (global::Microsoft.UI.Xaml.Controls.ControlTemplate)Value;
        }

        private object get_540_PlotViewBase_IsMouseWheelEnabled(object instance)
        {
            var that = (global::OxyPlot.PlotViewBase)instance;
            return that.IsMouseWheelEnabled;
        }
        /// <summary>
        /// Unboxes to bool and writes IsMouseWheelEnabled on the base view, so this applies to
        /// every PlotViewBase-derived control.
        /// </summary>
        private void set_540_PlotViewBase_IsMouseWheelEnabled(object instance, object Value)
        {
            var that = (global::OxyPlot.PlotViewBase)instance;
            that.IsMouseWheelEnabled = (bool)Value;
        }

        private object get_541_PlotViewBase_PanCursor(object instance)
        {
            var that = (global::OxyPlot.PlotViewBase)instance;
            return that.PanCursor;
        }
        /// <summary>
        /// InputSystemCursorShape is an enum, so a null Value throws NullReferenceException instead
        /// of resetting the cursor. The three zoom cursor setters follow the same rule.
        /// </summary>
        private void set_541_PlotViewBase_PanCursor(object instance, object Value)
        {
            var that = (global::OxyPlot.PlotViewBase)instance;
            that.PanCursor = (global::Microsoft.UI.Input.InputSystemCursorShape)Value;
        }

        private object get_542_PlotViewBase_ZoomHorizontalCursor(object instance)
        {
            var that = (global::OxyPlot.PlotViewBase)instance;
            return that.ZoomHorizontalCursor;
        }
        private void set_542_PlotViewBase_ZoomHorizontalCursor(object instance, object Value)
        {
            var that = (global::OxyPlot.PlotViewBase)instance;
            that.ZoomHorizontalCursor = (global::Microsoft.UI.Input.InputSystemCursorShape)Value;
        }

        private object get_543_PlotViewBase_ZoomRectangleCursor(object instance)
        {
            var that = (global::OxyPlot.PlotViewBase)instance;
            return that.ZoomRectangleCursor;
        }
        private void set_543_PlotViewBase_ZoomRectangleCursor(object instance, object Value)
        {
            var that = (global::OxyPlot.PlotViewBase)instance;
            that.ZoomRectangleCursor = (global::Microsoft.UI.Input.InputSystemCursorShape)Value;
        }

        private object get_544_PlotViewBase_ZoomRectangleTemplate(object instance)
        {
            var that = (global::OxyPlot.PlotViewBase)instance;
            return that.ZoomRectangleTemplate;
        }
        /// <summary>
        /// Writes a ControlTemplate. Null passes the cast, and any other object type throws
        /// InvalidCastException.
        /// </summary>
        private void set_544_PlotViewBase_ZoomRectangleTemplate(object instance, object Value)
        {
            var that = (global::OxyPlot.PlotViewBase)instance;
            that.ZoomRectangleTemplate = (global::Microsoft.UI.Xaml.Controls.ControlTemplate)Value;
        }

        private object get_545_PlotViewBase_ZoomVerticalCursor(object instance)
        {
            var that = (global::OxyPlot.PlotViewBase)instance;
            return that.ZoomVerticalCursor;
        }
        private void set_545_PlotViewBase_ZoomVerticalCursor(object instance, object Value)
        {
            var that = (global::OxyPlot.PlotViewBase)instance;
            that.ZoomVerticalCursor = (global::Microsoft.UI.Input.InputSystemCursorShape)Value;
        }

        /// <summary>
        /// Boxes the ErrorLabel's Show flag as an object.
        /// </summary>
        private object get_546_ErrorLabel_Show(object instance)
        {
            var that = (global::Dental.Utils.UserControls.ErrorLabel)instance;
            return that.Show;
        }
        private void set_546_ErrorLabel_Show(object instance, object Value)
        {
            var that = (global::Dental.Utils.UserControls.ErrorLabel)instance;
            that.Show = (bool)Value;
        }

        /// <summary>
        /// Returns the label text as object, or null if no text is set.
        /// </summary>
        private object get_547_ErrorLabel_Text(object instance)
        {
            var that = (global::Dental.Utils.UserControls.ErrorLabel)instance;
            return that.Text;
        }
        /// <summary>
        /// The string cast accepts null, so the text can be assigned null. A non-string object,
        /// such as a boxed number, throws InvalidCastException.
        /// </summary>
        private void set_547_ErrorLabel_Text(object instance, object Value)
        {
            var that = (global::Dental.Utils.UserControls.ErrorLabel)instance;
            that.Text = (string)Value;
        }

        private object get_548_AsyncButtonHelperLabel_AsyncButtonHelper(object instance)
        {
            var that = (global::Dental.Utils.UserControls.AsyncButtonHelperLabel)instance;
            return that.AsyncButtonHelper;
        }
        /// <summary>
        /// The cast targets the concrete AsyncButtonHelper class. Only an instance of that class,
        /// one derived from it, or null is accepted.
        /// </summary>
        private void set_548_AsyncButtonHelperLabel_AsyncButtonHelper(object instance, object Value)
        {
            var that = (global::Dental.Utils.UserControls.AsyncButtonHelperLabel)instance;
            that.AsyncButtonHelper = (global::Dental.Utils.MVVM.AsyncButtonHelper)Value;
        }

        private object get_549_AsyncButtonHelperLabel_ShowError(object instance)
        {
            var that = (global::Dental.Utils.UserControls.AsyncButtonHelperLabel)instance;
            return that.ShowError;
        }
        /// <summary>
        /// Unboxes to bool. ShowError, ShowWarning and ShowSuccess are three separate flags, and
        /// each setter writes only its own.
        /// </summary>
        private void set_549_AsyncButtonHelperLabel_ShowError(object instance, object Value)
        {
            var that = (global::Dental.Utils.UserControls.AsyncButtonHelperLabel)instance;
            that.ShowError = (bool)Value;
        }

        private object get_550_AsyncButtonHelperLabel_ShowWarning(object instance)
        {
            var that = (global::Dental.Utils.UserControls.AsyncButtonHelperLabel)instance;
            return that.ShowWarning;
        }
        private void set_550_AsyncButtonHelperLabel_ShowWarning(object instance, object Value)
        {
            var that = (global::Dental.Utils.UserControls.AsyncButtonHelperLabel)instance;
            that.ShowWarning = (bool)Value;
        }

        private object get_551_AsyncButtonHelperLabel_ShowSuccess(object instance)
        {
            var that = (global::Dental.Utils.UserControls.AsyncButtonHelperLabel)instance;
            // Reads ShowSuccess and boxes it. As with every getter here, a wrong instance type
            // throws InvalidCastException before the property is read.
            return that.ShowSuccess;
        }
    }
}
