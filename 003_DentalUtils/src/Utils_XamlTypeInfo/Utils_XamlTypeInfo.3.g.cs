#pragma warning disable 1591

namespace Dental.Utils.Utils_XamlTypeInfo
{
    using System.Diagnostics.CodeAnalysis;
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Controls.Primitives;
    using Microsoft.UI.Xaml.Data;
    using Microsoft.UI.Xaml.Input;
    using Microsoft.UI.Xaml.Interop;
    using Microsoft.UI.Xaml.Media;
    using Microsoft.UI.Xaml.Media.Animation;
    using Microsoft.UI.Xaml.Navigation;
    using Microsoft.UI.Xaml.Media.Media3D;
    using global::Microsoft.UI.Xaml.Markup;
    using global::Microsoft.UI.Xaml;
    using global::Microsoft.UI.Xaml.Markup;
    using global::System;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::System.Collections.Specialized;
    using global::System.ComponentModel;


    internal partial class XamlTypeInfoProvider 
    {
        private object get_512_TypedUserControl_TypedDataContext(object instance)
        {
            return (( global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.ProgramSelectionVM> )instance).TypedDataContext;
        }

        private void set_512_TypedUserControl_TypedDataContext(object instance,  object Value)
        {
            (( global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.ProgramSelectionVM> )instance).TypedDataContext = (global::Dental.Utils.ViewModels.ProgramSelectionVM)Value;
        }

        private object get_513_ProgramSelectionControl_Model(object instance)
        {
            return (( global::Dental.Utils.UserControls.ProgramSelectionControl )instance).Model;
        }

        private object get_514_ProgressLabel_Show(object instance)
        {
            return (( global::Dental.Utils.UserControls.ProgressLabel )instance).Show;
        }

        private void set_514_ProgressLabel_Show(object instance,  object Value)
        {
            (( global::Dental.Utils.UserControls.ProgressLabel )instance).Show = (bool)Value;
        }

        private object get_515_ProgressLabel_Text(object instance)
        {
            return (( global::Dental.Utils.UserControls.ProgressLabel )instance).Text;
        }

        private void set_515_ProgressLabel_Text(object instance,  object Value)
        {
            (( global::Dental.Utils.UserControls.ProgressLabel )instance).Text = (string)Value;
        }

        private object get_516_TypedUserControl_Data(object instance)
        {
            return (( global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.RegistrationViewModel> )instance).Data;
        }

        private object get_517_TypedUserControl_TypedDataContext(object instance)
        {
            return (( global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.RegistrationViewModel> )instance).TypedDataContext;
        }

        private void set_517_TypedUserControl_TypedDataContext(object instance,  object Value)
        {
            (( global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.RegistrationViewModel> )instance).TypedDataContext = (global::Dental.Utils.ViewModels.RegistrationViewModel)Value;
        }

        private object get_518_TypedUserControl_Data(object instance)
        {
            return (( global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.ResetPasswordViewModel> )instance).Data;
        }

        private object get_519_TypedUserControl_TypedDataContext(object instance)
        {
            return (( global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.ResetPasswordViewModel> )instance).TypedDataContext;
        }

        private void set_519_TypedUserControl_TypedDataContext(object instance,  object Value)
        {
            (( global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.ResetPasswordViewModel> )instance).TypedDataContext = (global::Dental.Utils.ViewModels.ResetPasswordViewModel)Value;
        }

        private object get_520_ScannerSelectionControl_Model(object instance)
        {
            return (( global::Dental.Utils.UserControls.ScannerSelectionControl )instance).Model;
        }

        private object get_521_VerticalConnector_MidX(object instance)
        {
            return (( global::Dental.Utils.UserControls.VerticalConnector )instance).MidX;
        }

        private void set_521_VerticalConnector_MidX(object instance,  object Value)
        {
            (( global::Dental.Utils.UserControls.VerticalConnector )instance).MidX = (double)Value;
        }

        private object get_522_VerticalConnector_LeftX(object instance)
        {
            return (( global::Dental.Utils.UserControls.VerticalConnector )instance).LeftX;
        }

        private void set_522_VerticalConnector_LeftX(object instance,  object Value)
        {
            (( global::Dental.Utils.UserControls.VerticalConnector )instance).LeftX = (double)Value;
        }

        private object get_523_VerticalConnector_RightX(object instance)
        {
            return (( global::Dental.Utils.UserControls.VerticalConnector )instance).RightX;
        }

        private void set_523_VerticalConnector_RightX(object instance,  object Value)
        {
            (( global::Dental.Utils.UserControls.VerticalConnector )instance).RightX = (double)Value;
        }

        private object get_524_VerticalConnector_LowY(object instance)
        {
            return (( global::Dental.Utils.UserControls.VerticalConnector )instance).LowY;
        }

        private void set_524_VerticalConnector_LowY(object instance,  object Value)
        {
            (( global::Dental.Utils.UserControls.VerticalConnector )instance).LowY = (double)Value;
        }

        private object get_525_VerticalConnector_SubY(object instance)
        {
            return (( global::Dental.Utils.UserControls.VerticalConnector )instance).SubY;
        }

        private void set_525_VerticalConnector_SubY(object instance,  object Value)
        {
            (( global::Dental.Utils.UserControls.VerticalConnector )instance).SubY = (double)Value;
        }

        private object get_526_VerticalConnector_HighY(object instance)
        {
            return (( global::Dental.Utils.UserControls.VerticalConnector )instance).HighY;
        }

        private void set_526_VerticalConnector_HighY(object instance,  object Value)
        {
            (( global::Dental.Utils.UserControls.VerticalConnector )instance).HighY = (double)Value;
        }

        private object get_527_DataConverterBase_IsInputNullable(object instance)
        {
            return (( global::Dental.Utils.Core.Converters.DataConverterBase<bool, string> )instance).IsInputNullable;
        }

        private object get_528_DataConverterBase_IsOutputNullable(object instance)
        {
            return (( global::Dental.Utils.Core.Converters.DataConverterBase<bool, string> )instance).IsOutputNullable;
        }

        private object get_529_TreeViewNode_Children(object instance)
        {
            return (( global::Microsoft.UI.Xaml.Controls.TreeViewNode )instance).Children;
        }

        private object get_530_TreeViewNode_Content(object instance)
        {
            return (( global::Microsoft.UI.Xaml.Controls.TreeViewNode )instance).Content;
        }

        private void set_530_TreeViewNode_Content(object instance,  object Value)
        {
            (( global::Microsoft.UI.Xaml.Controls.TreeViewNode )instance).Content = (object)Value;
        }

        private object get_531_TreeViewNode_Depth(object instance)
        {
            return (( global::Microsoft.UI.Xaml.Controls.TreeViewNode )instance).Depth;
        }

        private object get_532_TreeViewNode_HasChildren(object instance)
        {
            return (( global::Microsoft.UI.Xaml.Controls.TreeViewNode )instance).HasChildren;
        }

        private object get_533_TreeViewNode_HasUnrealizedChildren(object instance)
        {
            return (( global::Microsoft.UI.Xaml.Controls.TreeViewNode )instance).HasUnrealizedChildren;
        }

        private void set_533_TreeViewNode_HasUnrealizedChildren(object instance,  object Value)
        {
            (( global::Microsoft.UI.Xaml.Controls.TreeViewNode )instance).HasUnrealizedChildren = (bool)Value;
        }

        private object get_534_TreeViewNode_IsExpanded(object instance)
        {
            return (( global::Microsoft.UI.Xaml.Controls.TreeViewNode )instance).IsExpanded;
        }

        private void set_534_TreeViewNode_IsExpanded(object instance,  object Value)
        {
            (( global::Microsoft.UI.Xaml.Controls.TreeViewNode )instance).IsExpanded = (bool)Value;
        }

        private object get_535_TreeViewNode_Parent(object instance)
        {
            return (( global::Microsoft.UI.Xaml.Controls.TreeViewNode )instance).Parent;
        }
    }
}

#pragma warning restore 1591
