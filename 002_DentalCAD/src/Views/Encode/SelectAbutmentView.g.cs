#pragma warning disable 1591

namespace Dental.CAD.Views.Encode
{
    public sealed class SelectAbutmentView : SelectAbutmentViewT, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
        private bool _contentLoaded;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
        private ISelectAbutmentView_Bindings Bindings;

        protected override void InitComponents() => InitializeComponent();

        /// <summary>
        /// InitializeComponent()
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;

            _contentLoaded = true;
            System.Uri resourceLocator = new System.Uri("ms-appx:///Views/Encode/SelectAbutmentView.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Application);
        }

        /// <summary>
        /// Connect()
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void Connect(int connectionId, object target)
        {
            this._contentLoaded = true;
        }

        /// <summary>
        /// GetBindingConnector(int connectionId, object target)
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
        {
            global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;

            switch(connectionId)
            {
                case 1:
                {
                    SelectAbutmentViewT element1 = (SelectAbutmentViewT)target;
                    SelectAbutmentView_obj1_Bindings bindings = new SelectAbutmentView_obj1_Bindings();
                    returnValue = bindings;
                    bindings.SetDataRoot(this);
                    bindings.SetConverterLookupRoot(this);
                    this.Bindings = bindings;
                    element1.Loading += bindings.Loading;
                }
                break;
            }
            return returnValue;
        }

        public SelectAbutmentView()
        {
        }


        /// <summary>
        /// XamlBindingSetters
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        private static class XamlBindingSetters
        {
            public static void Set_Microsoft_UI_Xaml_FrameworkElement_Margin(global::Microsoft.UI.Xaml.FrameworkElement obj, global::Microsoft.UI.Xaml.Thickness value) 
            {
                obj.Margin = value;
            }
            public static void Set_Microsoft_UI_Xaml_FrameworkElement_Width(global::Microsoft.UI.Xaml.FrameworkElement obj, double value) 
            {
                obj.Width = value;
            }
            public static void Set_Microsoft_UI_Xaml_UIElement_Visibility(global::Microsoft.UI.Xaml.UIElement obj, global::Microsoft.UI.Xaml.Visibility value) 
            {
                obj.Visibility = value;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(global::Microsoft.UI.Xaml.Controls.TextBlock obj, string value, string targetNullValue) 
            {
                if (value == null && targetNullValue != null)
                {
                    value = targetNullValue;
                }
                obj.Text = value ?? global::System.String.Empty;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_ComboBox_Header(global::Microsoft.UI.Xaml.Controls.ComboBox obj, object value, string targetNullValue) 
            {
                if (value == null && targetNullValue != null)
                {
                    value = global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(object), targetNullValue);
                }
                obj.Header = value;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(global::Microsoft.UI.Xaml.Controls.ContentControl obj, object value, string targetNullValue) 
            {
                if (value == null && targetNullValue != null)
                {
                    value = global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(object), targetNullValue);
                }
                obj.Content = value;
            }
            public static void Set_Dental_Utils_Controls_IconButtonBase_Text(global::Dental.Utils.Controls.IconButtonBase obj, string value, string targetNullValue) 
            {
                if (value == null && targetNullValue != null)
                {
                    value = targetNullValue;
                }
                obj.Text = value ?? global::System.String.Empty;
            }
            public static void Set_Dental_Utils_UserControls_WarningLabel_Text(global::Dental.Utils.UserControls.WarningLabel obj, string value, string targetNullValue) 
            {
                if (value == null && targetNullValue != null)
                {
                    value = targetNullValue;
                }
                obj.Text = value ?? global::System.String.Empty;
            }
            public static void Set_Microsoft_UI_Xaml_Documents_Run_Text(global::Microsoft.UI.Xaml.Documents.Run obj, string value, string targetNullValue) 
            {
                if (value == null && targetNullValue != null)
                {
                    value = targetNullValue;
                }
                obj.Text = value ?? global::System.String.Empty;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(global::Microsoft.UI.Xaml.Controls.ItemsControl obj, object value, string targetNullValue) 
            {
                if (value == null && targetNullValue != null)
                {
                    value = global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(object), targetNullValue);
                }
                obj.ItemsSource = value;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedItem(global::Microsoft.UI.Xaml.Controls.Primitives.Selector obj, object value, string targetNullValue) 
            {
                if (value == null && targetNullValue != null)
                {
                    value = global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(object), targetNullValue);
                }
                obj.SelectedItem = value;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase obj, global::System.Windows.Input.ICommand value, string targetNullValue) 
            {
                if (value == null && targetNullValue != null)
                {
                    value = (global::System.Windows.Input.ICommand) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::System.Windows.Input.ICommand), targetNullValue);
                }
                obj.Command = value;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(global::Microsoft.UI.Xaml.Controls.Primitives.Selector obj, int value) 
            {
                obj.SelectedIndex = value;
            }
            public static void Set_Dental_Utils_Controls_ParameterList_Parameters(global::Dental.Utils.Controls.ParameterList obj, object value, string targetNullValue) 
            {
                if (value == null && targetNullValue != null)
                {
                    value = global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(object), targetNullValue);
                }
                obj.Parameters = value;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_TextBlock_Foreground(global::Microsoft.UI.Xaml.Controls.TextBlock obj, global::Microsoft.UI.Xaml.Media.Brush value, string targetNullValue) 
            {
                if (value == null && targetNullValue != null)
                {
                    value = (global::Microsoft.UI.Xaml.Media.Brush) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::Microsoft.UI.Xaml.Media.Brush), targetNullValue);
                }
                obj.Foreground = value;
            }
            public static void Set_Dental_Utils_Controls_IconToggleButton_IsChecked(global::Dental.Utils.Controls.IconToggleButton obj, bool value) 
            {
                obj.IsChecked = value;
            }
            public static void Set_Dental_Utils_UserControls_WarningLabel_Show(global::Dental.Utils.UserControls.WarningLabel obj, bool value) 
            {
                obj.Show = value;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_Border_Padding(global::Microsoft.UI.Xaml.Controls.Border obj, global::Microsoft.UI.Xaml.Thickness value) 
            {
                obj.Padding = value;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_Border_BorderThickness(global::Microsoft.UI.Xaml.Controls.Border obj, global::Microsoft.UI.Xaml.Thickness value) 
            {
                obj.BorderThickness = value;
            }
            public static void Set_Dental_Utils_Controls_TypedUserControl_1_Dental_CAD_ViewModels_ToothSchemaBase__TypedDataContext(global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.ToothSchemaBase> obj, global::Dental.CAD.ViewModels.ToothSchemaBase value, string targetNullValue) 
            {
                if (value == null && targetNullValue != null)
                {
                    value = (global::Dental.CAD.ViewModels.ToothSchemaBase) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::Dental.CAD.ViewModels.ToothSchemaBase), targetNullValue);
                }
                obj.TypedDataContext = value;
            }
        };

        /// <summary>
        /// SelectAbutmentView_obj1_Bindings
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.Markup.IComponentConnector")]
        [global::WinRT.WinRTExposedType(typeof(global::WinRT.Dental_CADVtableClasses.Dental_CAD_Views_BalticExportView_BalticExportView_obj1_BindingsWinRTTypeDetails))]
        private class SelectAbutmentView_obj1_Bindings : global::Microsoft.UI.Xaml.Markup.IComponentConnector, ISelectAbutmentView_Bindings
        {
            private global::Dental.CAD.Views.Encode.SelectAbutmentView dataRoot;
            private const int NOT_PHASED = (1 << 31);
            private const int DATA_CHANGED = (1 << 30);
            private bool initialized = false;
            private global::Microsoft.UI.Xaml.ResourceDictionary localResources = null;
            private global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement> converterLookupRoot = null;

            private global::Microsoft.UI.Xaml.Controls.StackPanel obj2;
            private global::Microsoft.UI.Xaml.Controls.ContentControl obj3;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj4;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj5;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj6;
            private global::Microsoft.UI.Xaml.Controls.ContentControl obj7;
            private global::Microsoft.UI.Xaml.Controls.Grid obj8;
            private global::Dental.VisLibPP.UserControls.D3DViewerPanel obj9;
            private global::Microsoft.UI.Xaml.Controls.Grid obj10;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj11;
            private global::Microsoft.UI.Xaml.Controls.ComboBox obj12;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj13;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj14;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj15;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj16;
            private global::Microsoft.UI.Xaml.Controls.Button obj17;
            private global::Microsoft.UI.Xaml.Controls.ComboBox obj18;
            private global::Microsoft.UI.Xaml.Controls.ComboBox obj19;
            private global::Microsoft.UI.Xaml.Controls.ComboBox obj20;
            private global::Microsoft.UI.Xaml.Controls.ComboBox obj21;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj22;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj23;
            private global::Microsoft.UI.Xaml.Controls.Button obj24;
            private global::Dental.Utils.Controls.ParameterList obj25;
            private global::Microsoft.UI.Xaml.Controls.GridView obj26;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj27;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj28;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj29;
            private global::Microsoft.UI.Xaml.Controls.ComboBox obj30;
            private global::Microsoft.UI.Xaml.Controls.ComboBox obj31;
            private global::Microsoft.UI.Xaml.Controls.ComboBox obj32;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj33;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj34;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj35;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj36;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj37;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj38;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj39;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj40;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj41;
            private global::Dental.Utils.Controls.IconToggleButton obj42;
            private global::Dental.Utils.Controls.IconToggleButton obj43;
            private global::Dental.Utils.Controls.IconToggleButton obj44;
            private global::Microsoft.UI.Xaml.Controls.Button obj45;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj46;
            private global::Dental.Utils.UserControls.WarningLabel obj47;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj48;
            private global::Microsoft.UI.Xaml.Documents.Run obj49;
            private global::Microsoft.UI.Xaml.Controls.Border obj50;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj51;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj52;
            private global::Dental.CAD.UserControls.ToothSchema obj53;
            private SelectAbutmentView_obj1_BindingsTracking bindingsTracking;

            public SelectAbutmentView_obj1_Bindings()
            {
                this.bindingsTracking = new SelectAbutmentView_obj1_BindingsTracking(this);
            }

            public void Connect(int connectionId, object target)
            {
                switch(connectionId)
                {
                    case 2:
                        this.obj2 = target.As<global::Microsoft.UI.Xaml.Controls.StackPanel>();
                        break;
                    case 3:
                        this.obj3 = target.As<global::Microsoft.UI.Xaml.Controls.ContentControl>();
                        break;
                    case 4:
                        this.obj4 = target.As<global::Microsoft.UI.Xaml.Controls.StackPanel>();
                        break;
                    case 5:
                        this.obj5 = target.As<global::Microsoft.UI.Xaml.Controls.StackPanel>();
                        break;
                    case 6:
                        this.obj6 = target.As<global::Microsoft.UI.Xaml.Controls.StackPanel>();
                        break;
                    case 7:
                        this.obj7 = target.As<global::Microsoft.UI.Xaml.Controls.ContentControl>();
                        break;
                    case 8:
                        this.obj8 = target.As<global::Microsoft.UI.Xaml.Controls.Grid>();
                        break;
                    case 9:
                        this.obj9 = target.As<global::Dental.VisLibPP.UserControls.D3DViewerPanel>();
                        break;
                    case 10:
                        this.obj10 = target.As<global::Microsoft.UI.Xaml.Controls.Grid>();
                        break;
                    case 11:
                        this.obj11 = target.As<global::Microsoft.UI.Xaml.Controls.StackPanel>();
                        break;
                    case 12:
                        this.obj12 = target.As<global::Microsoft.UI.Xaml.Controls.ComboBox>();
                        this.bindingsTracking.RegisterTwoWayListener_12(this.obj12);
                        break;
                    case 13:
                        this.obj13 = target.As<global::Microsoft.UI.Xaml.Controls.StackPanel>();
                        break;
                    case 14:
                        this.obj14 = target.As<global::Microsoft.UI.Xaml.Controls.StackPanel>();
                        break;
                    case 15:
                        this.obj15 = target.As<global::Microsoft.UI.Xaml.Controls.StackPanel>();
                        break;
                    case 16:
                        this.obj16 = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                        break;
                    case 17:
                        this.obj17 = target.As<global::Microsoft.UI.Xaml.Controls.Button>();
                        break;
                    case 18:
                        this.obj18 = target.As<global::Microsoft.UI.Xaml.Controls.ComboBox>();
                        this.bindingsTracking.RegisterTwoWayListener_18(this.obj18);
                        break;
                    case 19:
                        this.obj19 = target.As<global::Microsoft.UI.Xaml.Controls.ComboBox>();
                        this.bindingsTracking.RegisterTwoWayListener_19(this.obj19);
                        break;
                    case 20:
                        this.obj20 = target.As<global::Microsoft.UI.Xaml.Controls.ComboBox>();
                        this.bindingsTracking.RegisterTwoWayListener_20(this.obj20);
                        break;
                    case 21:
                        this.obj21 = target.As<global::Microsoft.UI.Xaml.Controls.ComboBox>();
                        this.bindingsTracking.RegisterTwoWayListener_21(this.obj21);
                        break;
                    case 22:
                        this.obj22 = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                        break;
                    case 23:
                        this.obj23 = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                        break;
                    case 24:
                        this.obj24 = target.As<global::Microsoft.UI.Xaml.Controls.Button>();
                        break;
                    case 25:
                        this.obj25 = target.As<global::Dental.Utils.Controls.ParameterList>();
                        break;
                    case 26:
                        this.obj26 = target.As<global::Microsoft.UI.Xaml.Controls.GridView>();
                        break;
                    case 27:
                        this.obj27 = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                        break;
                    case 28:
                        this.obj28 = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                        break;
                    case 29:
                        this.obj29 = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                        break;
                    case 30:
                        this.obj30 = target.As<global::Microsoft.UI.Xaml.Controls.ComboBox>();
                        this.bindingsTracking.RegisterTwoWayListener_30(this.obj30);
                        break;
                    case 31:
                        this.obj31 = target.As<global::Microsoft.UI.Xaml.Controls.ComboBox>();
                        this.bindingsTracking.RegisterTwoWayListener_31(this.obj31);
                        break;
                    case 32:
                        this.obj32 = target.As<global::Microsoft.UI.Xaml.Controls.ComboBox>();
                        this.bindingsTracking.RegisterTwoWayListener_32(this.obj32);
                        break;
                    case 33:
                        this.obj33 = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                        break;
                    case 34:
                        this.obj34 = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                        break;
                    case 35:
                        this.obj35 = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                        break;
                    case 36:
                        this.obj36 = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                        break;
                    case 37:
                        this.obj37 = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                        break;
                    case 38:
                        this.obj38 = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                        break;
                    case 39:
                        this.obj39 = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                        break;
                    case 40:
                        this.obj40 = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                        break;
                    case 41:
                        this.obj41 = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                        break;
                    case 42:
                        this.obj42 = target.As<global::Dental.Utils.Controls.IconToggleButton>();
                        this.bindingsTracking.RegisterTwoWayListener_42(this.obj42);
                        break;
                    case 43:
                        this.obj43 = target.As<global::Dental.Utils.Controls.IconToggleButton>();
                        this.bindingsTracking.RegisterTwoWayListener_43(this.obj43);
                        break;
                    case 44:
                        this.obj44 = target.As<global::Dental.Utils.Controls.IconToggleButton>();
                        this.bindingsTracking.RegisterTwoWayListener_44(this.obj44);
                        break;
                    case 45:
                        this.obj45 = target.As<global::Microsoft.UI.Xaml.Controls.Button>();
                        break;
                    case 46:
                        this.obj46 = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                        break;
                    case 47:
                        this.obj47 = target.As<global::Dental.Utils.UserControls.WarningLabel>();
                        break;
                    case 48:
                        this.obj48 = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                        break;
                    case 49:
                        this.obj49 = target.As<global::Microsoft.UI.Xaml.Documents.Run>();
                        break;
                    case 50:
                        this.obj50 = target.As<global::Microsoft.UI.Xaml.Controls.Border>();
                        break;
                    case 51:
                        this.obj51 = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                        break;
                    case 52:
                        this.obj52 = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                        break;
                    case 53:
                        this.obj53 = target.As<global::Dental.CAD.UserControls.ToothSchema>();
                        break;
                    default:
                        break;
                }
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
                return returnValue;
            }

            public void Initialize()
            {
                if (!this.initialized)
                {
                    this.Update();
                }
            }
            
            public void Update()
            {
                this.Update_(this.dataRoot, NOT_PHASED);
                this.initialized = true;
            }

            public void StopTracking()
            {
                this.bindingsTracking.ReleaseAllListeners();
                this.initialized = false;
            }
            public void DisconnectUnloadedObject(int connectionId) 
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }

            public bool SetDataRoot(object newDataRoot)
            {
                this.bindingsTracking.ReleaseAllListeners();
                if (newDataRoot != null)
                {
                    this.dataRoot = (global::Dental.CAD.Views.Encode.SelectAbutmentView)newDataRoot;
                    return true;
                }
                return false;
            }

            public void Activated(object obj, global::Microsoft.UI.Xaml.WindowActivatedEventArgs data)
            {
                this.Initialize();
            }
            public void Loading(global::Microsoft.UI.Xaml.FrameworkElement src, object data)
            {
                this.Initialize();
            }

            public void SetConverterLookupRoot(global::Microsoft.UI.Xaml.FrameworkElement rootElement)
            {
               this.converterLookupRoot = new global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement>(rootElement);
            }
            public global::Microsoft.UI.Xaml.Data.IValueConverter LookupConverter(string key)
            {
                if (this.localResources == null)
                {
                    this.converterLookupRoot.TryGetTarget(out global::Microsoft.UI.Xaml.FrameworkElement root);
                    this.localResources = root.Resources;
                    this.converterLookupRoot = null;
                }
                return (global::Microsoft.UI.Xaml.Data.IValueConverter)(localResources.ContainsKey(key) ? localResources[key] : global::Microsoft.UI.Xaml.Application.Current.Resources[key]);
            }
            private void Update_(global::Dental.CAD.Views.Encode.SelectAbutmentView obj, int phase)
            {
                if(obj == default(global::Dental.CAD.Views.Encode.SelectAbutmentView)) {
                    return;
                }
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    this.Update_Data((global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel>) obj.Data, phase);
                }
            }
            private void Update_Data(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel> obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_Data(obj);
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_Data_Entity((global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel) obj.Entity, phase);
                        this.Update_Data_SourceType((global::System.Type) obj.SourceType, phase);
                    }
                }
            }
            private void Update_Data_Entity(global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_Data_Entity(obj);
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_Data_Entity_WizardWidth((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<double>) obj.WizardWidth, phase);
                        this.Update_Data_Entity_IsStandAloneMode((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool>) obj.IsStandAloneMode, phase);
                        this.Update_Data_Entity_ShowFinishMode((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool>) obj.ShowFinishMode, phase);
                        this.Update_Data_Entity_CurrentSelectedToothText((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyC<string>) obj.CurrentSelectedToothText, phase);
                        this.Update_Data_Entity_ShowEditMode((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool>) obj.ShowEditMode, phase);
                        this.Update_Data_Entity_Components((global::System.Collections.ObjectModel.ObservableCollection<string>) obj.Components, phase);
                        this.Update_Data_Entity_SelectedComponent((global::Dental.Utils.MVVM.ManagedProperties.AsyncUIPropertyC<string>) obj.SelectedComponent, phase);
                        this.Update_Data_Entity_FinishText((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyC<string>) obj.FinishText, phase);
                        this.Update_Data_Entity_StencilCommand((global::Dental.Utils.MVVM.RelayCommands.IRelayCommand) obj.StencilCommand, phase);
                        this.Update_Data_Entity_ShowLibrarySelection((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool>) obj.ShowLibrarySelection, phase);
                        this.Update_Data_Entity_SelectedLibrary((global::Dental.Utils.MVVM.ManagedProperties.AsyncUIPropertyC<global::Dental.CAD.LibraryReaders.AbutmentsLib.ItemLibrary>) obj.SelectedLibrary, phase);
                        this.Update_Data_Entity_ShowImplantTypeSelection((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool>) obj.ShowImplantTypeSelection, phase);
                        this.Update_Data_Entity_SelectedImplantType((global::Dental.Utils.MVVM.ManagedProperties.AsyncUIPropertyC<global::Dental.Utils.LibraryReaders.ImplantTypeConfig>) obj.SelectedImplantType, phase);
                        this.Update_Data_Entity_ShowImplantSubTypeSelection((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool>) obj.ShowImplantSubTypeSelection, phase);
                        this.Update_Data_Entity_SelectedImplantSubType((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyC<global::Dental.Utils.LibraryReaders.ImplantSubtypeConfig>) obj.SelectedImplantSubType, phase);
                        this.Update_Data_Entity_CanPlatformSwitch((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool>) obj.CanPlatformSwitch, phase);
                        this.Update_Data_Entity_PlatformSwitchImplantDiameter((global::System.Collections.ObjectModel.ObservableCollection<int>) obj.PlatformSwitchImplantDiameter, phase);
                        this.Update_Data_Entity_SelectedIndexPlatformSwitchImplantDiameter((global::Dental.Utils.MVVM.ManagedProperties.AsyncUIPropertyS<int>) obj.SelectedIndexPlatformSwitchImplantDiameter, phase);
                        this.Update_Data_Entity_PlatformSwitched((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool>) obj.PlatformSwitched, phase);
                        this.Update_Data_Entity_ResetRotationCommand((global::Dental.Utils.MVVM.RelayCommands.IRelayCommand) obj.ResetRotationCommand, phase);
                        this.Update_Data_Entity_BindingRotationParameter((global::Dental.Utils.Parameters.SingleRangeParameter[]) obj.BindingRotationParameter, phase);
                        this.Update_Data_Entity_AbutmentDiameters((global::System.Collections.ObjectModel.ObservableCollection<uint>) obj.AbutmentDiameters, phase);
                        this.Update_Data_Entity_SelectedIndexAbutmentDiameter((global::Dental.Utils.MVVM.ManagedProperties.AsyncUIPropertyS<int>) obj.SelectedIndexAbutmentDiameter, phase);
                        this.Update_Data_Entity_AbutmentHeights((global::System.Collections.ObjectModel.ObservableCollection<int>) obj.AbutmentHeights, phase);
                        this.Update_Data_Entity_SelectedIndexAbutmentHeight((global::Dental.Utils.MVVM.ManagedProperties.AsyncUIPropertyS<int>) obj.SelectedIndexAbutmentHeight, phase);
                        this.Update_Data_Entity_ImplantDiameters((global::System.Collections.ObjectModel.ObservableCollection<int>) obj.ImplantDiameters, phase);
                        this.Update_Data_Entity_SelectedIndexImplantDiameter((global::Dental.Utils.MVVM.ManagedProperties.AsyncUIPropertyS<int>) obj.SelectedIndexImplantDiameter, phase);
                        this.Update_Data_Entity_LikelihoodCode((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<float>) obj.LikelihoodCode, phase);
                        this.Update_Data_Entity_LikelihoodRadius((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<float>) obj.LikelihoodRadius, phase);
                        this.Update_Data_Entity_LikelihoodSystem((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<float>) obj.LikelihoodSystem, phase);
                        this.Update_Data_Entity_CurrentAbutmentCode((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyC<string>) obj.CurrentAbutmentCode, phase);
                        this.Update_Data_Entity_ScrewSystem((global::Dental.Utils.MVVM.ManagedProperties.AsyncUIPropertyS<global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel.ScrewSystems>) obj.ScrewSystem, phase);
                        this.Update_Data_Entity_SkipCommand((global::Dental.Utils.MVVM.RelayCommands.IRelayCommand) obj.SkipCommand, phase);
                        this.Update_Data_Entity_ShowSelectAbutmentMode((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool>) obj.ShowSelectAbutmentMode, phase);
                        this.Update_Data_Entity_ShowToothNotSelectedWarning((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool>) obj.ShowToothNotSelectedWarning, phase);
                        this.Update_Data_Entity_ToothPaddingThickness((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<global::Microsoft.UI.Xaml.Thickness>) obj.ToothPaddingThickness, phase);
                        this.Update_Data_Entity_ToothBorderThickness((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<global::Microsoft.UI.Xaml.Thickness>) obj.ToothBorderThickness, phase);
                    }
                    if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                    {
                        this.Update_Data_Entity_TeethOverviewVM((global::Dental.CAD.ViewModels.Encode.EncodeTeethOverviewViewModel) obj.TeethOverviewVM, phase);
                    }
                }
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Margin(this.obj26, this.LookupConverter("MR").Convert(obj, typeof(global::Microsoft.UI.Xaml.Thickness), "G", null).As<global::Microsoft.UI.Xaml.Thickness>());
                }
            }
            private void Update_Data_Entity_WizardWidth(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<double> obj, int phase)
            {
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_Data_Entity_WizardWidth_Value((double) ((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<double>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_WizardWidth_Value(double obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Width(this.obj2, obj);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Width(this.obj15, obj);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Width(this.obj17, obj);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Width(this.obj45, obj);
                }
            }
            private void Update_Data_Entity_IsStandAloneMode(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
            {
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_Data_Entity_IsStandAloneMode_Value((bool) ((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<bool>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_IsStandAloneMode_Value(bool obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj3, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj7, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "!", null));
                }
            }
            private void Update_Data_Entity_ShowFinishMode(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
            {
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_Data_Entity_ShowFinishMode_Value((bool) ((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<bool>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_ShowFinishMode_Value(bool obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj4, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "!", null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj15, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_Data_Entity_CurrentSelectedToothText(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyC<string> obj, int phase)
            {
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_Data_Entity_CurrentSelectedToothText_Value((string) ((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<string>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_CurrentSelectedToothText_Value(string obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj5, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj6, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "!", null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj51, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj52, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_Data_Entity_ShowEditMode(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
            {
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_Data_Entity_ShowEditMode_Value((bool) ((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<bool>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_ShowEditMode_Value(bool obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj8, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj9, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj10, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj11, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj12, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj13, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj14, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj53, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), "!", null));
                }
            }
            private void Update_Data_SourceType(global::System.Type obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_Header(this.obj12, this.LookupConverter("RC").Convert(obj, typeof(object), "Encode_ComboBox_ComponentsHeader", null), null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj17, this.LookupConverter("RC").Convert(obj, typeof(object), "Wizard_SelectAbutment_Button_Stencil_Content", null), null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_Header(this.obj18, this.LookupConverter("RC").Convert(obj, typeof(object), "Encode_ComboBox_LibrariesHeader", null), null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_Header(this.obj19, this.LookupConverter("RC").Convert(obj, typeof(object), "Encode_ComboBox_ImplantTypeHeader", null), null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_Header(this.obj20, this.LookupConverter("RC").Convert(obj, typeof(object), "Encode_ComboBox_ImplantSubTypeHeader", null), null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_Header(this.obj21, this.LookupConverter("RC").Convert(obj, typeof(object), "Encode_ComboBox_PlatformSwitchingHeader", null), null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj22, (string) this.LookupConverter("RC").Convert(obj, typeof(string), "Encode_Textblock_PlatformSwitching", null), null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj23, (string) this.LookupConverter("RC").Convert(obj, typeof(string), "Wizard_SelectAbutment_TextBlock_Rotate_Text", null), null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj27, (string) this.LookupConverter("RC").Convert(obj, typeof(string), "Wizard_SelectAbutment_Diameter_Text", null), null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj28, (string) this.LookupConverter("RC").Convert(obj, typeof(string), "Wizard_SelectAbutment_Height_Text", null), null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj29, (string) this.LookupConverter("RC").Convert(obj, typeof(string), "Wizard_SelectAbutment_ImplantDiameter_Text", null), null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj33, (string) this.LookupConverter("RC").Convert(obj, typeof(string), "Wizard_SelectAbutment_Reliability_Text", null), null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj34, (string) this.LookupConverter("RC").Convert(obj, typeof(string), "Wizard_SelectAbutment_Reliability_Code_Text", null), null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj36, (string) this.LookupConverter("RC").Convert(obj, typeof(string), "Wizard_SelectAbutment_Reliability_Radius_Text", null), null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj38, (string) this.LookupConverter("RC").Convert(obj, typeof(string), "Wizard_SelectAbutment_Reliability_System_Text", null), null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj40, (string) this.LookupConverter("RC").Convert(obj, typeof(string), "Wizard_SelectAbutment_Abutment_Code", null), null);
                    XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Text(this.obj42, (string) this.LookupConverter("RC").Convert(obj, typeof(string), "Wizard_SelectAbutment_ExHex_Text", null), null);
                    XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Text(this.obj43, (string) this.LookupConverter("RC").Convert(obj, typeof(string), "Wizard_SelectAbutment_Certain_Text", null), null);
                    XamlBindingSetters.Set_Dental_Utils_Controls_IconButtonBase_Text(this.obj44, (string) this.LookupConverter("RC").Convert(obj, typeof(string), "Wizard_SelectAbutment_TSV_Text", null), null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj45, this.LookupConverter("RC").Convert(obj, typeof(object), "Wizard_SelectAbutment_Button_Skip_Content", null), null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj46, (string) this.LookupConverter("RC").Convert(obj, typeof(string), "Wizard_SelectAbutment_SelectTooth_Text", null), null);
                    XamlBindingSetters.Set_Dental_Utils_UserControls_WarningLabel_Text(this.obj47, (string) this.LookupConverter("RC").Convert(obj, typeof(string), "Wizard_SelectAbutment_NoToothSelectedWarning_Text", null), null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj48, (string) this.LookupConverter("RC").Convert(obj, typeof(string), "Wizard_SelectAbutment_SelectAnAbutment_Text", null), null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Documents_Run_Text(this.obj49, (string) this.LookupConverter("RC").Convert(obj, typeof(string), "Wizard_SelectAbutment_SelectImplant_Text", null), null);
                }
            }
            private void Update_Data_Entity_Components(global::System.Collections.ObjectModel.ObservableCollection<string> obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_Data_Entity_Components(obj);
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj12, obj, null);
                }
            }
            private void Update_Data_Entity_SelectedComponent(global::Dental.Utils.MVVM.ManagedProperties.AsyncUIPropertyC<string> obj, int phase)
            {
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_Data_Entity_SelectedComponent_Value((string) ((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<string>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_SelectedComponent_Value(string obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedItem(this.obj12, obj, null);
                }
            }
            private void Update_Data_Entity_FinishText(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyC<string> obj, int phase)
            {
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_Data_Entity_FinishText_Value((string) ((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<string>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_FinishText_Value(string obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj16, obj, null);
                }
            }
            private void Update_Data_Entity_StencilCommand(global::Dental.Utils.MVVM.RelayCommands.IRelayCommand obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(this.obj17, obj, null);
                }
            }
            private void Update_Data_Entity_ShowLibrarySelection(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
            {
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_Data_Entity_ShowLibrarySelection_Value((bool) ((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<bool>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_ShowLibrarySelection_Value(bool obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj18, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_Data_Entity_SelectedLibrary(global::Dental.Utils.MVVM.ManagedProperties.AsyncUIPropertyC<global::Dental.CAD.LibraryReaders.AbutmentsLib.ItemLibrary> obj, int phase)
            {
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_Data_Entity_SelectedLibrary_Values((global::System.Collections.ObjectModel.ObservableCollection<global::Dental.CAD.LibraryReaders.AbutmentsLib.ItemLibrary>) ((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<global::Dental.CAD.LibraryReaders.AbutmentsLib.ItemLibrary>)obj).Values, phase);
                        this.Update_Data_Entity_SelectedLibrary_Value((global::Dental.CAD.LibraryReaders.AbutmentsLib.ItemLibrary) ((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<global::Dental.CAD.LibraryReaders.AbutmentsLib.ItemLibrary>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_SelectedLibrary_Values(global::System.Collections.ObjectModel.ObservableCollection<global::Dental.CAD.LibraryReaders.AbutmentsLib.ItemLibrary> obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_Data_Entity_SelectedLibrary_Values(obj);
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj18, obj, null);
                }
            }
            private void Update_Data_Entity_SelectedLibrary_Value(global::Dental.CAD.LibraryReaders.AbutmentsLib.ItemLibrary obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedItem(this.obj18, obj, null);
                }
            }
            private void Update_Data_Entity_ShowImplantTypeSelection(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
            {
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_Data_Entity_ShowImplantTypeSelection_Value((bool) ((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<bool>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_ShowImplantTypeSelection_Value(bool obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj19, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_Data_Entity_SelectedImplantType(global::Dental.Utils.MVVM.ManagedProperties.AsyncUIPropertyC<global::Dental.Utils.LibraryReaders.ImplantTypeConfig> obj, int phase)
            {
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_Data_Entity_SelectedImplantType_Values((global::System.Collections.ObjectModel.ObservableCollection<global::Dental.Utils.LibraryReaders.ImplantTypeConfig>) ((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<global::Dental.Utils.LibraryReaders.ImplantTypeConfig>)obj).Values, phase);
                        this.Update_Data_Entity_SelectedImplantType_Value((global::Dental.Utils.LibraryReaders.ImplantTypeConfig) ((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<global::Dental.Utils.LibraryReaders.ImplantTypeConfig>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_SelectedImplantType_Values(global::System.Collections.ObjectModel.ObservableCollection<global::Dental.Utils.LibraryReaders.ImplantTypeConfig> obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_Data_Entity_SelectedImplantType_Values(obj);
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj19, obj, null);
                }
            }
            private void Update_Data_Entity_SelectedImplantType_Value(global::Dental.Utils.LibraryReaders.ImplantTypeConfig obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedItem(this.obj19, obj, null);
                }
            }
            private void Update_Data_Entity_ShowImplantSubTypeSelection(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
            {
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_Data_Entity_ShowImplantSubTypeSelection_Value((bool) ((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<bool>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_ShowImplantSubTypeSelection_Value(bool obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj20, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_Data_Entity_SelectedImplantSubType(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyC<global::Dental.Utils.LibraryReaders.ImplantSubtypeConfig> obj, int phase)
            {
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_Data_Entity_SelectedImplantSubType_Values((global::System.Collections.ObjectModel.ObservableCollection<global::Dental.Utils.LibraryReaders.ImplantSubtypeConfig>) ((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<global::Dental.Utils.LibraryReaders.ImplantSubtypeConfig>)obj).Values, phase);
                        this.Update_Data_Entity_SelectedImplantSubType_Value((global::Dental.Utils.LibraryReaders.ImplantSubtypeConfig) ((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<global::Dental.Utils.LibraryReaders.ImplantSubtypeConfig>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_SelectedImplantSubType_Values(global::System.Collections.ObjectModel.ObservableCollection<global::Dental.Utils.LibraryReaders.ImplantSubtypeConfig> obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_Data_Entity_SelectedImplantSubType_Values(obj);
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj20, obj, null);
                }
            }
            private void Update_Data_Entity_SelectedImplantSubType_Value(global::Dental.Utils.LibraryReaders.ImplantSubtypeConfig obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_Data_Entity_SelectedImplantSubType_Value(obj);
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedItem(this.obj20, obj, null);
                }
            }
            private void Update_Data_Entity_CanPlatformSwitch(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
            {
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_Data_Entity_CanPlatformSwitch_Value((bool) ((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<bool>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_CanPlatformSwitch_Value(bool obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj21, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_Data_Entity_PlatformSwitchImplantDiameter(global::System.Collections.ObjectModel.ObservableCollection<int> obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_Data_Entity_PlatformSwitchImplantDiameter(obj);
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj21, obj, null);
                }
            }
            private void Update_Data_Entity_SelectedIndexPlatformSwitchImplantDiameter(global::Dental.Utils.MVVM.ManagedProperties.AsyncUIPropertyS<int> obj, int phase)
            {
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_Data_Entity_SelectedIndexPlatformSwitchImplantDiameter_Value((int) ((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<int>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_SelectedIndexPlatformSwitchImplantDiameter_Value(int obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(this.obj21, obj);
                }
            }
            private void Update_Data_Entity_PlatformSwitched(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
            {
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_Data_Entity_PlatformSwitched_Value((bool) ((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<bool>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_PlatformSwitched_Value(bool obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    this.Update_Data_Entity_PlatformSwitched_Value_Cast_Value_To_Visibility((obj) ? global::Microsoft.UI.Xaml.Visibility.Visible : global::Microsoft.UI.Xaml.Visibility.Collapsed, phase);
                }
            }
            private void Update_Data_Entity_PlatformSwitched_Value_Cast_Value_To_Visibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj22, obj);
                }
            }
            private void Update_Data_Entity_ResetRotationCommand(global::Dental.Utils.MVVM.RelayCommands.IRelayCommand obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(this.obj24, obj, null);
                }
            }
            private void Update_Data_Entity_BindingRotationParameter(global::Dental.Utils.Parameters.SingleRangeParameter[] obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Dental_Utils_Controls_ParameterList_Parameters(this.obj25, obj, null);
                }
            }
            private void Update_Data_Entity_AbutmentDiameters(global::System.Collections.ObjectModel.ObservableCollection<uint> obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_Data_Entity_AbutmentDiameters(obj);
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj30, obj, null);
                }
            }
            private void Update_Data_Entity_SelectedIndexAbutmentDiameter(global::Dental.Utils.MVVM.ManagedProperties.AsyncUIPropertyS<int> obj, int phase)
            {
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_Data_Entity_SelectedIndexAbutmentDiameter_Value((int) ((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<int>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_SelectedIndexAbutmentDiameter_Value(int obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(this.obj30, obj);
                }
            }
            private void Update_Data_Entity_AbutmentHeights(global::System.Collections.ObjectModel.ObservableCollection<int> obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_Data_Entity_AbutmentHeights(obj);
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj31, obj, null);
                }
            }
            private void Update_Data_Entity_SelectedIndexAbutmentHeight(global::Dental.Utils.MVVM.ManagedProperties.AsyncUIPropertyS<int> obj, int phase)
            {
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_Data_Entity_SelectedIndexAbutmentHeight_Value((int) ((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<int>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_SelectedIndexAbutmentHeight_Value(int obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(this.obj31, obj);
                }
            }
            private void Update_Data_Entity_ImplantDiameters(global::System.Collections.ObjectModel.ObservableCollection<int> obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_Data_Entity_ImplantDiameters(obj);
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj32, obj, null);
                }
            }
            private void Update_Data_Entity_SelectedIndexImplantDiameter(global::Dental.Utils.MVVM.ManagedProperties.AsyncUIPropertyS<int> obj, int phase)
            {
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_Data_Entity_SelectedIndexImplantDiameter_Value((int) ((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<int>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_SelectedIndexImplantDiameter_Value(int obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(this.obj32, obj);
                }
            }
            private void Update_Data_Entity_LikelihoodCode(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<float> obj, int phase)
            {
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_Data_Entity_LikelihoodCode_Value((float) ((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<float>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_LikelihoodCode_Value(float obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Foreground(this.obj35, (global::Microsoft.UI.Xaml.Media.Brush) this.LookupConverter("ReliabilityToColorConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Media.Brush), null, null), null);
                }
            }
            private void Update_Data_Entity_LikelihoodRadius(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<float> obj, int phase)
            {
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_Data_Entity_LikelihoodRadius_Value((float) ((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<float>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_LikelihoodRadius_Value(float obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Foreground(this.obj37, (global::Microsoft.UI.Xaml.Media.Brush) this.LookupConverter("ReliabilityToColorConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Media.Brush), null, null), null);
                }
            }
            private void Update_Data_Entity_LikelihoodSystem(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<float> obj, int phase)
            {
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_Data_Entity_LikelihoodSystem_Value((float) ((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<float>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_LikelihoodSystem_Value(float obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Foreground(this.obj39, (global::Microsoft.UI.Xaml.Media.Brush) this.LookupConverter("ReliabilityToColorConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Media.Brush), null, null), null);
                }
            }
            private void Update_Data_Entity_CurrentAbutmentCode(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyC<string> obj, int phase)
            {
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_Data_Entity_CurrentAbutmentCode_Value((string) ((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<string>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_CurrentAbutmentCode_Value(string obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj41, obj, null);
                }
            }
            private void Update_Data_Entity_ScrewSystem(global::Dental.Utils.MVVM.ManagedProperties.AsyncUIPropertyS<global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel.ScrewSystems> obj, int phase)
            {
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_Data_Entity_ScrewSystem_Value((global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel.ScrewSystems) ((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel.ScrewSystems>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_ScrewSystem_Value(global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel.ScrewSystems obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(this.obj42, (bool) this.LookupConverter("DEEC").Convert(obj, typeof(bool), "ExHex", null));
                    XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(this.obj43, (bool) this.LookupConverter("DEEC").Convert(obj, typeof(bool), "Certain", null));
                    XamlBindingSetters.Set_Dental_Utils_Controls_IconToggleButton_IsChecked(this.obj44, (bool) this.LookupConverter("DEEC").Convert(obj, typeof(bool), "TSV", null));
                }
            }
            private void Update_Data_Entity_SkipCommand(global::Dental.Utils.MVVM.RelayCommands.IRelayCommand obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(this.obj45, obj, null);
                }
            }
            private void Update_Data_Entity_ShowSelectAbutmentMode(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
            {
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_Data_Entity_ShowSelectAbutmentMode_Value((bool) ((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<bool>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_ShowSelectAbutmentMode_Value(bool obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj45, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj46, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj48, (global::Microsoft.UI.Xaml.Visibility) this.LookupConverter("SetVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_Data_Entity_ShowToothNotSelectedWarning(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<bool> obj, int phase)
            {
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_Data_Entity_ShowToothNotSelectedWarning_Value((bool) ((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<bool>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_ShowToothNotSelectedWarning_Value(bool obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Dental_Utils_UserControls_WarningLabel_Show(this.obj47, obj);
                }
            }
            private void Update_Data_Entity_ToothPaddingThickness(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<global::Microsoft.UI.Xaml.Thickness> obj, int phase)
            {
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_Data_Entity_ToothPaddingThickness_Value((global::Microsoft.UI.Xaml.Thickness) ((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<global::Microsoft.UI.Xaml.Thickness>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_ToothPaddingThickness_Value(global::Microsoft.UI.Xaml.Thickness obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Border_Padding(this.obj50, obj);
                }
            }
            private void Update_Data_Entity_ToothBorderThickness(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyS<global::Microsoft.UI.Xaml.Thickness> obj, int phase)
            {
                if (obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_Data_Entity_ToothBorderThickness_Value((global::Microsoft.UI.Xaml.Thickness) ((global::Dental.Utils.MVVM.ManagedProperties.UIPropertyBase<global::Microsoft.UI.Xaml.Thickness>)obj).Value, phase);
                    }
                }
            }
            private void Update_Data_Entity_ToothBorderThickness_Value(global::Microsoft.UI.Xaml.Thickness obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Border_BorderThickness(this.obj50, obj);
                }
            }
            private void Update_Data_Entity_TeethOverviewVM(global::Dental.CAD.ViewModels.Encode.EncodeTeethOverviewViewModel obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    XamlBindingSetters.Set_Dental_Utils_Controls_TypedUserControl_1_Dental_CAD_ViewModels_ToothSchemaBase__TypedDataContext(this.obj53, obj, null);
                }
            }
            private void UpdateTwoWay_12_SelectedItem() 
            {
                if(this.initialized == false) { 
                    return;
                }
                if(this.dataRoot == default(global::Dental.CAD.Views.Encode.SelectAbutmentView)) { 
                    return;
                }
                if(this.dataRoot.Data == default(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel>)) { 
                    return;
                }
                if(this.dataRoot.Data.Entity == default(global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel)) { 
                    return;
                }
                if(this.dataRoot.Data.Entity.SelectedComponent == default(global::Dental.Utils.MVVM.ManagedProperties.AsyncUIPropertyC<string>)) { 
                    return;
                }
                this.dataRoot.Data.Entity.SelectedComponent.Value = (string) this.obj12.SelectedItem;
            }
            private void UpdateTwoWay_18_SelectedItem() 
            {
                if(this.initialized == false) { 
                    return;
                }
                if(this.dataRoot == default(global::Dental.CAD.Views.Encode.SelectAbutmentView)) { 
                    return;
                }
                if(this.dataRoot.Data == default(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel>)) { 
                    return;
                }
                if(this.dataRoot.Data.Entity == default(global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel)) { 
                    return;
                }
                if(this.dataRoot.Data.Entity.SelectedLibrary == default(global::Dental.Utils.MVVM.ManagedProperties.AsyncUIPropertyC<global::Dental.CAD.LibraryReaders.AbutmentsLib.ItemLibrary>)) { 
                    return;
                }
                this.dataRoot.Data.Entity.SelectedLibrary.Value = (global::Dental.CAD.LibraryReaders.AbutmentsLib.ItemLibrary) this.obj18.SelectedItem;
            }
            private void UpdateTwoWay_19_SelectedItem() 
            {
                if(this.initialized == false) { 
                    return;
                }
                if(this.dataRoot == default(global::Dental.CAD.Views.Encode.SelectAbutmentView)) { 
                    return;
                }
                if(this.dataRoot.Data == default(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel>)) { 
                    return;
                }
                if(this.dataRoot.Data.Entity == default(global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel)) { 
                    return;
                }
                if(this.dataRoot.Data.Entity.SelectedImplantType == default(global::Dental.Utils.MVVM.ManagedProperties.AsyncUIPropertyC<global::Dental.Utils.LibraryReaders.ImplantTypeConfig>)) { 
                    return;
                }
                this.dataRoot.Data.Entity.SelectedImplantType.Value = (global::Dental.Utils.LibraryReaders.ImplantTypeConfig) this.obj19.SelectedItem;
            }
            private void UpdateTwoWay_20_SelectedItem() 
            {
                if(this.initialized == false) { 
                    return;
                }
                if(this.dataRoot == default(global::Dental.CAD.Views.Encode.SelectAbutmentView)) { 
                    return;
                }
                if(this.dataRoot.Data == default(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel>)) { 
                    return;
                }
                if(this.dataRoot.Data.Entity == default(global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel)) { 
                    return;
                }
                if(this.dataRoot.Data.Entity.SelectedImplantSubType == default(global::Dental.Utils.MVVM.ManagedProperties.UIPropertyC<global::Dental.Utils.LibraryReaders.ImplantSubtypeConfig>)) { 
                    return;
                }
                this.dataRoot.Data.Entity.SelectedImplantSubType.Value = (global::Dental.Utils.LibraryReaders.ImplantSubtypeConfig) this.obj20.SelectedItem;
            }
            private void UpdateTwoWay_21_SelectedIndex() 
            {
                if(this.initialized == false) { 
                    return;
                }
                if(this.dataRoot == default(global::Dental.CAD.Views.Encode.SelectAbutmentView)) { 
                    return;
                }
                if(this.dataRoot.Data == default(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel>)) { 
                    return;
                }
                if(this.dataRoot.Data.Entity == default(global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel)) { 
                    return;
                }
                if(this.dataRoot.Data.Entity.SelectedIndexPlatformSwitchImplantDiameter == default(global::Dental.Utils.MVVM.ManagedProperties.AsyncUIPropertyS<int>)) { 
                    return;
                }
                this.dataRoot.Data.Entity.SelectedIndexPlatformSwitchImplantDiameter.Value = this.obj21.SelectedIndex;
            }
            private void UpdateTwoWay_30_SelectedIndex() 
            {
                if(this.initialized == false) { 
                    return;
                }
                if(this.dataRoot == default(global::Dental.CAD.Views.Encode.SelectAbutmentView)) { 
                    return;
                }
                if(this.dataRoot.Data == default(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel>)) { 
                    return;
                }
                if(this.dataRoot.Data.Entity == default(global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel)) { 
                    return;
                }
                if(this.dataRoot.Data.Entity.SelectedIndexAbutmentDiameter == default(global::Dental.Utils.MVVM.ManagedProperties.AsyncUIPropertyS<int>)) { 
                    return;
                }
                this.dataRoot.Data.Entity.SelectedIndexAbutmentDiameter.Value = this.obj30.SelectedIndex;
            }
            private void UpdateTwoWay_31_SelectedIndex() 
            {
                if(this.initialized == false) { 
                    return;
                }
                if(this.dataRoot == default(global::Dental.CAD.Views.Encode.SelectAbutmentView)) { 
                    return;
                }
                if(this.dataRoot.Data == default(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel>)) { 
                    return;
                }
                if(this.dataRoot.Data.Entity == default(global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel)) { 
                    return;
                }
                if(this.dataRoot.Data.Entity.SelectedIndexAbutmentHeight == default(global::Dental.Utils.MVVM.ManagedProperties.AsyncUIPropertyS<int>)) { 
                    return;
                }
                this.dataRoot.Data.Entity.SelectedIndexAbutmentHeight.Value = this.obj31.SelectedIndex;
            }
            private void UpdateTwoWay_32_SelectedIndex() 
            {
                if(this.initialized == false) { 
                    return;
                }
                if(this.dataRoot == default(global::Dental.CAD.Views.Encode.SelectAbutmentView)) { 
                    return;
                }
                if(this.dataRoot.Data == default(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel>)) { 
                    return;
                }
                if(this.dataRoot.Data.Entity == default(global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel)) { 
                    return;
                }
                if(this.dataRoot.Data.Entity.SelectedIndexImplantDiameter == default(global::Dental.Utils.MVVM.ManagedProperties.AsyncUIPropertyS<int>)) { 
                    return;
                }
                this.dataRoot.Data.Entity.SelectedIndexImplantDiameter.Value = this.obj32.SelectedIndex;
            }
            private void UpdateTwoWay_42_IsChecked() 
            {
                if(this.initialized == false) { 
                    return;
                }
                if(this.dataRoot == default(global::Dental.CAD.Views.Encode.SelectAbutmentView)) { 
                    return;
                }
                if(this.dataRoot.Data == default(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel>)) { 
                    return;
                }
                if(this.dataRoot.Data.Entity == default(global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel)) { 
                    return;
                }
                if(this.dataRoot.Data.Entity.ScrewSystem == default(global::Dental.Utils.MVVM.ManagedProperties.AsyncUIPropertyS<global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel.ScrewSystems>)) { 
                    return;
                }
                this.dataRoot.Data.Entity.ScrewSystem.Value = (global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel.ScrewSystems) this.LookupConverter("DEEC").ConvertBack(this.obj42.IsChecked, typeof(global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel.ScrewSystems), "ExHex", null);
            }
            private void UpdateTwoWay_43_IsChecked() 
            {
                if(this.initialized == false) { 
                    return;
                }
                if(this.dataRoot == default(global::Dental.CAD.Views.Encode.SelectAbutmentView)) { 
                    return;
                }
                if(this.dataRoot.Data == default(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel>)) { 
                    return;
                }
                if(this.dataRoot.Data.Entity == default(global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel)) { 
                    return;
                }
                if(this.dataRoot.Data.Entity.ScrewSystem == default(global::Dental.Utils.MVVM.ManagedProperties.AsyncUIPropertyS<global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel.ScrewSystems>)) { 
                    return;
                }
                this.dataRoot.Data.Entity.ScrewSystem.Value = (global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel.ScrewSystems) this.LookupConverter("DEEC").ConvertBack(this.obj43.IsChecked, typeof(global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel.ScrewSystems), "Certain", null);
            }
            private void UpdateTwoWay_44_IsChecked() 
            {
                if(this.initialized == false) { 
                    return;
                }
                if(this.dataRoot == default(global::Dental.CAD.Views.Encode.SelectAbutmentView)) { 
                    return;
                }
                if(this.dataRoot.Data == default(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel>)) { 
                    return;
                }
                if(this.dataRoot.Data.Entity == default(global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel)) { 
                    return;
                }
                if(this.dataRoot.Data.Entity.ScrewSystem == default(global::Dental.Utils.MVVM.ManagedProperties.AsyncUIPropertyS<global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel.ScrewSystems>)) { 
                    return;
                }
                this.dataRoot.Data.Entity.ScrewSystem.Value = (global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel.ScrewSystems) this.LookupConverter("DEEC").ConvertBack(this.obj44.IsChecked, typeof(global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel.ScrewSystems), "TSV", null);
            }

            /// <summary>
            /// SelectAbutmentView_obj1_BindingsTracking
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private class SelectAbutmentView_obj1_BindingsTracking
            {
                private global::System.WeakReference<SelectAbutmentView_obj1_Bindings> weakRefToBindingObj;

                private global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel> cache_Data = null;
                private global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel cache_Data_Entity = null;
                private global::System.Collections.ObjectModel.ObservableCollection<string> cache_Data_Entity_Components = null;
                private global::System.Collections.ObjectModel.ObservableCollection<global::Dental.CAD.LibraryReaders.AbutmentsLib.ItemLibrary> cache_Data_Entity_SelectedLibrary_Values = null;
                private global::System.Collections.ObjectModel.ObservableCollection<global::Dental.Utils.LibraryReaders.ImplantTypeConfig> cache_Data_Entity_SelectedImplantType_Values = null;
                private global::System.Collections.ObjectModel.ObservableCollection<global::Dental.Utils.LibraryReaders.ImplantSubtypeConfig> cache_Data_Entity_SelectedImplantSubType_Values = null;
                private global::Dental.Utils.LibraryReaders.ImplantSubtypeConfig cache_Data_Entity_SelectedImplantSubType_Value = null;
                private global::System.Collections.ObjectModel.ObservableCollection<int> cache_Data_Entity_PlatformSwitchImplantDiameter = null;
                private global::System.Collections.ObjectModel.ObservableCollection<uint> cache_Data_Entity_AbutmentDiameters = null;
                private global::System.Collections.ObjectModel.ObservableCollection<int> cache_Data_Entity_AbutmentHeights = null;
                private global::System.Collections.ObjectModel.ObservableCollection<int> cache_Data_Entity_ImplantDiameters = null;

                public SelectAbutmentView_obj1_BindingsTracking(SelectAbutmentView_obj1_Bindings obj)
                {
                    this.weakRefToBindingObj = new global::System.WeakReference<SelectAbutmentView_obj1_Bindings>(obj);
                }

                public SelectAbutmentView_obj1_Bindings TryGetBindingObject()
                {
                    SelectAbutmentView_obj1_Bindings bindingObj = null;
                    if(this.weakRefToBindingObj != null)
                    {
                        this.weakRefToBindingObj.TryGetTarget(out bindingObj);
                        if(bindingObj == null)
                        {
                            this.weakRefToBindingObj = null;
                            this.ReleaseAllListeners();
                        }
                    }
                    return bindingObj;
                }

                public void ReleaseAllListeners()
                {
                    this.UpdateChildListeners_Data(null);
                    this.UpdateChildListeners_Data_Entity(null);
                    this.UpdateChildListeners_Data_Entity_Components(null);
                    this.UpdateChildListeners_Data_Entity_SelectedLibrary_Values(null);
                    this.UpdateChildListeners_Data_Entity_SelectedImplantType_Values(null);
                    this.UpdateChildListeners_Data_Entity_SelectedImplantSubType_Values(null);
                    this.UpdateChildListeners_Data_Entity_SelectedImplantSubType_Value(null);
                    this.UpdateChildListeners_Data_Entity_PlatformSwitchImplantDiameter(null);
                    this.UpdateChildListeners_Data_Entity_AbutmentDiameters(null);
                    this.UpdateChildListeners_Data_Entity_AbutmentHeights(null);
                    this.UpdateChildListeners_Data_Entity_ImplantDiameters(null);
                }

                public void PropertyChanged_Data(
                    object sender,
                    global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    if (this.TryGetBindingObject() is SelectAbutmentView_obj1_Bindings bindings)
                    {
                        string propName = e.PropertyName;
                        global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel> casted = sender as global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel>;
                        if (string.IsNullOrEmpty(propName))
                        {
                            if (casted != null)
                            {
                                bindings.Update_Data_Entity(casted.Entity, DATA_CHANGED);
                                bindings.Update_Data_SourceType(casted.SourceType, DATA_CHANGED);
                                
                            }
                            return;
                        }

                        switch (propName)
                        {
                            case "Entity":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity(casted.Entity, DATA_CHANGED);
                                }
                                break;
                            
                            case "SourceType":
                                if (casted != null)
                                {
                                    bindings.Update_Data_SourceType(casted.SourceType, DATA_CHANGED);
                                }
                                break;
                        
                            default:
                                break;
                        }
                    }
                }
                public void UpdateChildListeners_Data(global::Dental.Utils.MVVM.Wrapper<global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel> obj)
                {
                    if (obj != this.cache_Data)
                    {
                        if (this.cache_Data != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)this.cache_Data).PropertyChanged -= this.PropertyChanged_Data;
                            this.cache_Data = null;
                        }
                        if (obj != null)
                        {
                            this.cache_Data = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += this.PropertyChanged_Data;
                        }
                    }
                }
                public void PropertyChanged_Data_Entity(
                    object sender,
                    global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    if (this.TryGetBindingObject() is SelectAbutmentView_obj1_Bindings bindings)
                    {
                        string propName = e.PropertyName;
                        global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel casted = sender as global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel;
                        if (string.IsNullOrEmpty(propName))
                        {
                            if (casted != null)
                            {
                                bindings.Update_Data_Entity_WizardWidth(casted.WizardWidth, DATA_CHANGED);
                                bindings.Update_Data_Entity_IsStandAloneMode(casted.IsStandAloneMode, DATA_CHANGED);
                                bindings.Update_Data_Entity_ShowFinishMode(casted.ShowFinishMode, DATA_CHANGED);
                                bindings.Update_Data_Entity_CurrentSelectedToothText(casted.CurrentSelectedToothText, DATA_CHANGED);
                                bindings.Update_Data_Entity_ShowEditMode(casted.ShowEditMode, DATA_CHANGED);
                                bindings.Update_Data_Entity_Components(casted.Components, DATA_CHANGED);
                                bindings.Update_Data_Entity_SelectedComponent(casted.SelectedComponent, DATA_CHANGED);
                                bindings.Update_Data_Entity_FinishText(casted.FinishText, DATA_CHANGED);
                                bindings.Update_Data_Entity_StencilCommand(casted.StencilCommand, DATA_CHANGED);
                                bindings.Update_Data_Entity_ShowLibrarySelection(casted.ShowLibrarySelection, DATA_CHANGED);
                                bindings.Update_Data_Entity_SelectedLibrary(casted.SelectedLibrary, DATA_CHANGED);
                                bindings.Update_Data_Entity_ShowImplantTypeSelection(casted.ShowImplantTypeSelection, DATA_CHANGED);
                                bindings.Update_Data_Entity_SelectedImplantType(casted.SelectedImplantType, DATA_CHANGED);
                                bindings.Update_Data_Entity_ShowImplantSubTypeSelection(casted.ShowImplantSubTypeSelection, DATA_CHANGED);
                                bindings.Update_Data_Entity_SelectedImplantSubType(casted.SelectedImplantSubType, DATA_CHANGED);
                                bindings.Update_Data_Entity_CanPlatformSwitch(casted.CanPlatformSwitch, DATA_CHANGED);
                                bindings.Update_Data_Entity_PlatformSwitchImplantDiameter(casted.PlatformSwitchImplantDiameter, DATA_CHANGED);
                                bindings.Update_Data_Entity_SelectedIndexPlatformSwitchImplantDiameter(casted.SelectedIndexPlatformSwitchImplantDiameter, DATA_CHANGED);
                                bindings.Update_Data_Entity_PlatformSwitched(casted.PlatformSwitched, DATA_CHANGED);
                                bindings.Update_Data_Entity_ResetRotationCommand(casted.ResetRotationCommand, DATA_CHANGED);
                                bindings.Update_Data_Entity_BindingRotationParameter(casted.BindingRotationParameter, DATA_CHANGED);
                                bindings.Update_Data_Entity_AbutmentDiameters(casted.AbutmentDiameters, DATA_CHANGED);
                                bindings.Update_Data_Entity_SelectedIndexAbutmentDiameter(casted.SelectedIndexAbutmentDiameter, DATA_CHANGED);
                                bindings.Update_Data_Entity_AbutmentHeights(casted.AbutmentHeights, DATA_CHANGED);
                                bindings.Update_Data_Entity_SelectedIndexAbutmentHeight(casted.SelectedIndexAbutmentHeight, DATA_CHANGED);
                                bindings.Update_Data_Entity_ImplantDiameters(casted.ImplantDiameters, DATA_CHANGED);
                                bindings.Update_Data_Entity_SelectedIndexImplantDiameter(casted.SelectedIndexImplantDiameter, DATA_CHANGED);
                                bindings.Update_Data_Entity_LikelihoodCode(casted.LikelihoodCode, DATA_CHANGED);
                                bindings.Update_Data_Entity_LikelihoodRadius(casted.LikelihoodRadius, DATA_CHANGED);
                                bindings.Update_Data_Entity_LikelihoodSystem(casted.LikelihoodSystem, DATA_CHANGED);
                                bindings.Update_Data_Entity_CurrentAbutmentCode(casted.CurrentAbutmentCode, DATA_CHANGED);
                                bindings.Update_Data_Entity_ScrewSystem(casted.ScrewSystem, DATA_CHANGED);
                                bindings.Update_Data_Entity_SkipCommand(casted.SkipCommand, DATA_CHANGED);
                                bindings.Update_Data_Entity_ShowSelectAbutmentMode(casted.ShowSelectAbutmentMode, DATA_CHANGED);
                                bindings.Update_Data_Entity_ShowToothNotSelectedWarning(casted.ShowToothNotSelectedWarning, DATA_CHANGED);
                                bindings.Update_Data_Entity_ToothPaddingThickness(casted.ToothPaddingThickness, DATA_CHANGED);
                                bindings.Update_Data_Entity_ToothBorderThickness(casted.ToothBorderThickness, DATA_CHANGED);
                                
                            }
                            return;
                        }

                        switch (propName)
                        {
                            case "WizardWidth":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_WizardWidth(casted.WizardWidth, DATA_CHANGED);
                                }
                                break;
                            case "IsStandAloneMode":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_IsStandAloneMode(casted.IsStandAloneMode, DATA_CHANGED);
                                }
                                break;
                            case "ShowFinishMode":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_ShowFinishMode(casted.ShowFinishMode, DATA_CHANGED);
                                }
                                break;
                            case "CurrentSelectedToothText":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_CurrentSelectedToothText(casted.CurrentSelectedToothText, DATA_CHANGED);
                                }
                                break;
                            case "ShowEditMode":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_ShowEditMode(casted.ShowEditMode, DATA_CHANGED);
                                }
                                break;
                            case "Components":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_Components(casted.Components, DATA_CHANGED);
                                }
                                break;
                            case "SelectedComponent":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_SelectedComponent(casted.SelectedComponent, DATA_CHANGED);
                                }
                                break;
                            case "FinishText":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_FinishText(casted.FinishText, DATA_CHANGED);
                                }
                                break;
                            case "StencilCommand":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_StencilCommand(casted.StencilCommand, DATA_CHANGED);
                                }
                                break;
                            case "ShowLibrarySelection":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_ShowLibrarySelection(casted.ShowLibrarySelection, DATA_CHANGED);
                                }
                                break;
                            case "SelectedLibrary":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_SelectedLibrary(casted.SelectedLibrary, DATA_CHANGED);
                                }
                                break;
                            case "ShowImplantTypeSelection":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_ShowImplantTypeSelection(casted.ShowImplantTypeSelection, DATA_CHANGED);
                                }
                                break;
                            case "SelectedImplantType":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_SelectedImplantType(casted.SelectedImplantType, DATA_CHANGED);
                                }
                                break;
                            case "ShowImplantSubTypeSelection":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_ShowImplantSubTypeSelection(casted.ShowImplantSubTypeSelection, DATA_CHANGED);
                                }
                                break;
                            case "SelectedImplantSubType":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_SelectedImplantSubType(casted.SelectedImplantSubType, DATA_CHANGED);
                                }
                                break;
                            case "CanPlatformSwitch":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_CanPlatformSwitch(casted.CanPlatformSwitch, DATA_CHANGED);
                                }
                                break;
                            case "PlatformSwitchImplantDiameter":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_PlatformSwitchImplantDiameter(casted.PlatformSwitchImplantDiameter, DATA_CHANGED);
                                }
                                break;
                            case "SelectedIndexPlatformSwitchImplantDiameter":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_SelectedIndexPlatformSwitchImplantDiameter(casted.SelectedIndexPlatformSwitchImplantDiameter, DATA_CHANGED);
                                }
                                break;
                            case "PlatformSwitched":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_PlatformSwitched(casted.PlatformSwitched, DATA_CHANGED);
                                }
                                break;
                            case "ResetRotationCommand":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_ResetRotationCommand(casted.ResetRotationCommand, DATA_CHANGED);
                                }
                                break;
                            case "BindingRotationParameter":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_BindingRotationParameter(casted.BindingRotationParameter, DATA_CHANGED);
                                }
                                break;
                            case "AbutmentDiameters":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_AbutmentDiameters(casted.AbutmentDiameters, DATA_CHANGED);
                                }
                                break;
                            case "SelectedIndexAbutmentDiameter":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_SelectedIndexAbutmentDiameter(casted.SelectedIndexAbutmentDiameter, DATA_CHANGED);
                                }
                                break;
                            case "AbutmentHeights":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_AbutmentHeights(casted.AbutmentHeights, DATA_CHANGED);
                                }
                                break;
                            case "SelectedIndexAbutmentHeight":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_SelectedIndexAbutmentHeight(casted.SelectedIndexAbutmentHeight, DATA_CHANGED);
                                }
                                break;
                            case "ImplantDiameters":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_ImplantDiameters(casted.ImplantDiameters, DATA_CHANGED);
                                }
                                break;
                            case "SelectedIndexImplantDiameter":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_SelectedIndexImplantDiameter(casted.SelectedIndexImplantDiameter, DATA_CHANGED);
                                }
                                break;
                            case "LikelihoodCode":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_LikelihoodCode(casted.LikelihoodCode, DATA_CHANGED);
                                }
                                break;
                            case "LikelihoodRadius":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_LikelihoodRadius(casted.LikelihoodRadius, DATA_CHANGED);
                                }
                                break;
                            case "LikelihoodSystem":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_LikelihoodSystem(casted.LikelihoodSystem, DATA_CHANGED);
                                }
                                break;
                            case "CurrentAbutmentCode":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_CurrentAbutmentCode(casted.CurrentAbutmentCode, DATA_CHANGED);
                                }
                                break;
                            case "ScrewSystem":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_ScrewSystem(casted.ScrewSystem, DATA_CHANGED);
                                }
                                break;
                            case "SkipCommand":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_SkipCommand(casted.SkipCommand, DATA_CHANGED);
                                }
                                break;
                            case "ShowSelectAbutmentMode":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_ShowSelectAbutmentMode(casted.ShowSelectAbutmentMode, DATA_CHANGED);
                                }
                                break;
                            case "ShowToothNotSelectedWarning":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_ShowToothNotSelectedWarning(casted.ShowToothNotSelectedWarning, DATA_CHANGED);
                                }
                                break;
                            case "ToothPaddingThickness":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_ToothPaddingThickness(casted.ToothPaddingThickness, DATA_CHANGED);
                                }
                                break;
                            case "ToothBorderThickness":
                                if (casted != null)
                                {
                                    bindings.Update_Data_Entity_ToothBorderThickness(casted.ToothBorderThickness, DATA_CHANGED);
                                }
                                break;
                        
                            default:
                                break;
                        }
                    }
                }
                public void UpdateChildListeners_Data_Entity(global::Dental.CAD.ViewModels.Encode.SelectAbutmentViewModel obj)
                {
                    if (obj != this.cache_Data_Entity)
                    {
                        if (this.cache_Data_Entity != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)this.cache_Data_Entity).PropertyChanged -= this.PropertyChanged_Data_Entity;
                            this.cache_Data_Entity = null;
                        }
                        if (obj != null)
                        {
                            this.cache_Data_Entity = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += this.PropertyChanged_Data_Entity;
                        }
                    }
                }
                public void PropertyChanged_Data_Entity_Components(
                    object sender,
                    global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    if (this.TryGetBindingObject() is SelectAbutmentView_obj1_Bindings bindings)
                    {
                        string propName = e.PropertyName;
                        global::System.Collections.ObjectModel.ObservableCollection<string> casted = sender as global::System.Collections.ObjectModel.ObservableCollection<string>;
                        if (string.IsNullOrEmpty(propName))
                        {
                            return;
                        }
                        else
                        {
                            switch (propName)
                        {
                        
                            default:
                                break;
                        }
                        }
                    }
                }

                public void CollectionChanged_Data_Entity_Components(
                    object sender,
                    global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
                {
                    if (this.TryGetBindingObject() is SelectAbutmentView_obj1_Bindings bindings)
                    {
                        global::System.Collections.ObjectModel.ObservableCollection<string> casted = sender as global::System.Collections.ObjectModel.ObservableCollection<string>;
                    }
                }
                public void UpdateChildListeners_Data_Entity_Components(global::System.Collections.ObjectModel.ObservableCollection<string> obj)
                {
                    if (obj != this.cache_Data_Entity_Components)
                    {
                        if (this.cache_Data_Entity_Components != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)this.cache_Data_Entity_Components).PropertyChanged -= this.PropertyChanged_Data_Entity_Components;
                            this.cache_Data_Entity_Components.CollectionChanged -= this.CollectionChanged_Data_Entity_Components;
                            this.cache_Data_Entity_Components = null;
                        }
                        if (obj != null)
                        {
                            this.cache_Data_Entity_Components = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += this.PropertyChanged_Data_Entity_Components;
                            obj.CollectionChanged += this.CollectionChanged_Data_Entity_Components;
                        }
                    }
                }
                public void PropertyChanged_Data_Entity_SelectedLibrary_Values(
                    object sender,
                    global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    if (this.TryGetBindingObject() is SelectAbutmentView_obj1_Bindings bindings)
                    {
                        string propName = e.PropertyName;
                        global::System.Collections.ObjectModel.ObservableCollection<global::Dental.CAD.LibraryReaders.AbutmentsLib.ItemLibrary> casted = sender as global::System.Collections.ObjectModel.ObservableCollection<global::Dental.CAD.LibraryReaders.AbutmentsLib.ItemLibrary>;
                        if (string.IsNullOrEmpty(propName))
                        {
                            return;
                        }
                        else
                        {
                            switch (propName)
                        {
                        
                            default:
                                break;
                        }
                        }
                    }
                }

                public void CollectionChanged_Data_Entity_SelectedLibrary_Values(
                    object sender,
                    global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
                {
                    if (this.TryGetBindingObject() is SelectAbutmentView_obj1_Bindings bindings)
                    {
                        global::System.Collections.ObjectModel.ObservableCollection<global::Dental.CAD.LibraryReaders.AbutmentsLib.ItemLibrary> casted = sender as global::System.Collections.ObjectModel.ObservableCollection<global::Dental.CAD.LibraryReaders.AbutmentsLib.ItemLibrary>;
                    }
                }
                public void UpdateChildListeners_Data_Entity_SelectedLibrary_Values(global::System.Collections.ObjectModel.ObservableCollection<global::Dental.CAD.LibraryReaders.AbutmentsLib.ItemLibrary> obj)
                {
                    if (obj != this.cache_Data_Entity_SelectedLibrary_Values)
                    {
                        if (this.cache_Data_Entity_SelectedLibrary_Values != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)this.cache_Data_Entity_SelectedLibrary_Values).PropertyChanged -= this.PropertyChanged_Data_Entity_SelectedLibrary_Values;
                            this.cache_Data_Entity_SelectedLibrary_Values.CollectionChanged -= this.CollectionChanged_Data_Entity_SelectedLibrary_Values;
                            this.cache_Data_Entity_SelectedLibrary_Values = null;
                        }
                        if (obj != null)
                        {
                            this.cache_Data_Entity_SelectedLibrary_Values = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += this.PropertyChanged_Data_Entity_SelectedLibrary_Values;
                            obj.CollectionChanged += this.CollectionChanged_Data_Entity_SelectedLibrary_Values;
                        }
                    }
                }
                public void PropertyChanged_Data_Entity_SelectedImplantType_Values(
                    object sender,
                    global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    if (this.TryGetBindingObject() is SelectAbutmentView_obj1_Bindings bindings)
                    {
                        string propName = e.PropertyName;
                        global::System.Collections.ObjectModel.ObservableCollection<global::Dental.Utils.LibraryReaders.ImplantTypeConfig> casted = sender as global::System.Collections.ObjectModel.ObservableCollection<global::Dental.Utils.LibraryReaders.ImplantTypeConfig>;
                        if (string.IsNullOrEmpty(propName))
                        {
                            return;
                        }
                        else
                        {
                            switch (propName)
                        {
                        
                            default:
                                break;
                        }
                        }
                    }
                }

                public void CollectionChanged_Data_Entity_SelectedImplantType_Values(
                    object sender,
                    global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
                {
                    if (this.TryGetBindingObject() is SelectAbutmentView_obj1_Bindings bindings)
                    {
                        global::System.Collections.ObjectModel.ObservableCollection<global::Dental.Utils.LibraryReaders.ImplantTypeConfig> casted = sender as global::System.Collections.ObjectModel.ObservableCollection<global::Dental.Utils.LibraryReaders.ImplantTypeConfig>;
                    }
                }
                public void UpdateChildListeners_Data_Entity_SelectedImplantType_Values(global::System.Collections.ObjectModel.ObservableCollection<global::Dental.Utils.LibraryReaders.ImplantTypeConfig> obj)
                {
                    if (obj != this.cache_Data_Entity_SelectedImplantType_Values)
                    {
                        if (this.cache_Data_Entity_SelectedImplantType_Values != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)this.cache_Data_Entity_SelectedImplantType_Values).PropertyChanged -= this.PropertyChanged_Data_Entity_SelectedImplantType_Values;
                            this.cache_Data_Entity_SelectedImplantType_Values.CollectionChanged -= this.CollectionChanged_Data_Entity_SelectedImplantType_Values;
                            this.cache_Data_Entity_SelectedImplantType_Values = null;
                        }
                        if (obj != null)
                        {
                            this.cache_Data_Entity_SelectedImplantType_Values = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += this.PropertyChanged_Data_Entity_SelectedImplantType_Values;
                            obj.CollectionChanged += this.CollectionChanged_Data_Entity_SelectedImplantType_Values;
                        }
                    }
                }
                public void PropertyChanged_Data_Entity_SelectedImplantSubType_Values(
                    object sender,
                    global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    if (this.TryGetBindingObject() is SelectAbutmentView_obj1_Bindings bindings)
                    {
                        string propName = e.PropertyName;
                        global::System.Collections.ObjectModel.ObservableCollection<global::Dental.Utils.LibraryReaders.ImplantSubtypeConfig> casted = sender as global::System.Collections.ObjectModel.ObservableCollection<global::Dental.Utils.LibraryReaders.ImplantSubtypeConfig>;
                        if (string.IsNullOrEmpty(propName))
                        {
                            return;
                        }
                        else
                        {
                            switch (propName)
                        {
                        
                            default:
                                break;
                        }
                        }
                    }
                }

                public void CollectionChanged_Data_Entity_SelectedImplantSubType_Values(
                    object sender,
                    global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
                {
                    if (this.TryGetBindingObject() is SelectAbutmentView_obj1_Bindings bindings)
                    {
                        global::System.Collections.ObjectModel.ObservableCollection<global::Dental.Utils.LibraryReaders.ImplantSubtypeConfig> casted = sender as global::System.Collections.ObjectModel.ObservableCollection<global::Dental.Utils.LibraryReaders.ImplantSubtypeConfig>;
                    }
                }
                public void UpdateChildListeners_Data_Entity_SelectedImplantSubType_Values(global::System.Collections.ObjectModel.ObservableCollection<global::Dental.Utils.LibraryReaders.ImplantSubtypeConfig> obj)
                {
                    if (obj != this.cache_Data_Entity_SelectedImplantSubType_Values)
                    {
                        if (this.cache_Data_Entity_SelectedImplantSubType_Values != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)this.cache_Data_Entity_SelectedImplantSubType_Values).PropertyChanged -= this.PropertyChanged_Data_Entity_SelectedImplantSubType_Values;
                            this.cache_Data_Entity_SelectedImplantSubType_Values.CollectionChanged -= this.CollectionChanged_Data_Entity_SelectedImplantSubType_Values;
                            this.cache_Data_Entity_SelectedImplantSubType_Values = null;
                        }
                        if (obj != null)
                        {
                            this.cache_Data_Entity_SelectedImplantSubType_Values = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += this.PropertyChanged_Data_Entity_SelectedImplantSubType_Values;
                            obj.CollectionChanged += this.CollectionChanged_Data_Entity_SelectedImplantSubType_Values;
                        }
                    }
                }
                public void PropertyChanged_Data_Entity_SelectedImplantSubType_Value(
                    object sender,
                    global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    if (this.TryGetBindingObject() is SelectAbutmentView_obj1_Bindings bindings)
                    {
                        string propName = e.PropertyName;
                        global::Dental.Utils.LibraryReaders.ImplantSubtypeConfig casted = sender as global::Dental.Utils.LibraryReaders.ImplantSubtypeConfig;
                        if (string.IsNullOrEmpty(propName))
                        {
                            return;
                        }
                        else
                        {
                            switch (propName)
                        {
                        
                            default:
                                break;
                        }
                        }
                    }
                }
                public void UpdateChildListeners_Data_Entity_SelectedImplantSubType_Value(global::Dental.Utils.LibraryReaders.ImplantSubtypeConfig obj)
                {
                    if (obj != this.cache_Data_Entity_SelectedImplantSubType_Value)
                    {
                        if (this.cache_Data_Entity_SelectedImplantSubType_Value != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)this.cache_Data_Entity_SelectedImplantSubType_Value).PropertyChanged -= this.PropertyChanged_Data_Entity_SelectedImplantSubType_Value;
                            this.cache_Data_Entity_SelectedImplantSubType_Value = null;
                        }
                        if (obj != null)
                        {
                            this.cache_Data_Entity_SelectedImplantSubType_Value = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += this.PropertyChanged_Data_Entity_SelectedImplantSubType_Value;
                        }
                    }
                }
                public void PropertyChanged_Data_Entity_PlatformSwitchImplantDiameter(
                    object sender,
                    global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    if (this.TryGetBindingObject() is SelectAbutmentView_obj1_Bindings bindings)
                    {
                        string propName = e.PropertyName;
                        global::System.Collections.ObjectModel.ObservableCollection<int> casted = sender as global::System.Collections.ObjectModel.ObservableCollection<int>;
                        if (string.IsNullOrEmpty(propName))
                        {
                            return;
                        }
                        else
                        {
                            switch (propName)
                        {
                        
                            default:
                                break;
                        }
                        }
                    }
                }

                public void CollectionChanged_Data_Entity_PlatformSwitchImplantDiameter(
                    object sender,
                    global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
                {
                    if (this.TryGetBindingObject() is SelectAbutmentView_obj1_Bindings bindings)
                    {
                        global::System.Collections.ObjectModel.ObservableCollection<int> casted = sender as global::System.Collections.ObjectModel.ObservableCollection<int>;
                    }
                }
                public void UpdateChildListeners_Data_Entity_PlatformSwitchImplantDiameter(global::System.Collections.ObjectModel.ObservableCollection<int> obj)
                {
                    if (obj != this.cache_Data_Entity_PlatformSwitchImplantDiameter)
                    {
                        if (this.cache_Data_Entity_PlatformSwitchImplantDiameter != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)this.cache_Data_Entity_PlatformSwitchImplantDiameter).PropertyChanged -= this.PropertyChanged_Data_Entity_PlatformSwitchImplantDiameter;
                            this.cache_Data_Entity_PlatformSwitchImplantDiameter.CollectionChanged -= this.CollectionChanged_Data_Entity_PlatformSwitchImplantDiameter;
                            this.cache_Data_Entity_PlatformSwitchImplantDiameter = null;
                        }
                        if (obj != null)
                        {
                            this.cache_Data_Entity_PlatformSwitchImplantDiameter = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += this.PropertyChanged_Data_Entity_PlatformSwitchImplantDiameter;
                            obj.CollectionChanged += this.CollectionChanged_Data_Entity_PlatformSwitchImplantDiameter;
                        }
                    }
                }
                public void PropertyChanged_Data_Entity_AbutmentDiameters(
                    object sender,
                    global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    if (this.TryGetBindingObject() is SelectAbutmentView_obj1_Bindings bindings)
                    {
                        string propName = e.PropertyName;
                        global::System.Collections.ObjectModel.ObservableCollection<uint> casted = sender as global::System.Collections.ObjectModel.ObservableCollection<uint>;
                        if (string.IsNullOrEmpty(propName))
                        {
                            return;
                        }
                        else
                        {
                            switch (propName)
                        {
                        
                            default:
                                break;
                        }
                        }
                    }
                }

                public void CollectionChanged_Data_Entity_AbutmentDiameters(
                    object sender,
                    global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
                {
                    if (this.TryGetBindingObject() is SelectAbutmentView_obj1_Bindings bindings)
                    {
                        global::System.Collections.ObjectModel.ObservableCollection<uint> casted = sender as global::System.Collections.ObjectModel.ObservableCollection<uint>;
                    }
                }
                public void UpdateChildListeners_Data_Entity_AbutmentDiameters(global::System.Collections.ObjectModel.ObservableCollection<uint> obj)
                {
                    if (obj != this.cache_Data_Entity_AbutmentDiameters)
                    {
                        if (this.cache_Data_Entity_AbutmentDiameters != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)this.cache_Data_Entity_AbutmentDiameters).PropertyChanged -= this.PropertyChanged_Data_Entity_AbutmentDiameters;
                            this.cache_Data_Entity_AbutmentDiameters.CollectionChanged -= this.CollectionChanged_Data_Entity_AbutmentDiameters;
                            this.cache_Data_Entity_AbutmentDiameters = null;
                        }
                        if (obj != null)
                        {
                            this.cache_Data_Entity_AbutmentDiameters = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += this.PropertyChanged_Data_Entity_AbutmentDiameters;
                            obj.CollectionChanged += this.CollectionChanged_Data_Entity_AbutmentDiameters;
                        }
                    }
                }
                public void PropertyChanged_Data_Entity_AbutmentHeights(
                    object sender,
                    global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    if (this.TryGetBindingObject() is SelectAbutmentView_obj1_Bindings bindings)
                    {
                        string propName = e.PropertyName;
                        global::System.Collections.ObjectModel.ObservableCollection<int> casted = sender as global::System.Collections.ObjectModel.ObservableCollection<int>;
                        if (string.IsNullOrEmpty(propName))
                        {
                            return;
                        }
                        else
                        {
                            switch (propName)
                        {
                        
                            default:
                                break;
                        }
                        }
                    }
                }

                public void CollectionChanged_Data_Entity_AbutmentHeights(
                    object sender,
                    global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
                {
                    if (this.TryGetBindingObject() is SelectAbutmentView_obj1_Bindings bindings)
                    {
                        global::System.Collections.ObjectModel.ObservableCollection<int> casted = sender as global::System.Collections.ObjectModel.ObservableCollection<int>;
                    }
                }
                public void UpdateChildListeners_Data_Entity_AbutmentHeights(global::System.Collections.ObjectModel.ObservableCollection<int> obj)
                {
                    if (obj != this.cache_Data_Entity_AbutmentHeights)
                    {
                        if (this.cache_Data_Entity_AbutmentHeights != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)this.cache_Data_Entity_AbutmentHeights).PropertyChanged -= this.PropertyChanged_Data_Entity_AbutmentHeights;
                            this.cache_Data_Entity_AbutmentHeights.CollectionChanged -= this.CollectionChanged_Data_Entity_AbutmentHeights;
                            this.cache_Data_Entity_AbutmentHeights = null;
                        }
                        if (obj != null)
                        {
                            this.cache_Data_Entity_AbutmentHeights = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += this.PropertyChanged_Data_Entity_AbutmentHeights;
                            obj.CollectionChanged += this.CollectionChanged_Data_Entity_AbutmentHeights;
                        }
                    }
                }
                public void PropertyChanged_Data_Entity_ImplantDiameters(
                    object sender,
                    global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    if (this.TryGetBindingObject() is SelectAbutmentView_obj1_Bindings bindings)
                    {
                        string propName = e.PropertyName;
                        global::System.Collections.ObjectModel.ObservableCollection<int> casted = sender as global::System.Collections.ObjectModel.ObservableCollection<int>;
                        if (string.IsNullOrEmpty(propName))
                        {
                            return;
                        }
                        else
                        {
                            switch (propName)
                        {
                        
                            default:
                                break;
                        }
                        }
                    }
                }

                public void CollectionChanged_Data_Entity_ImplantDiameters(
                    object sender,
                    global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
                {
                    if (this.TryGetBindingObject() is SelectAbutmentView_obj1_Bindings bindings)
                    {
                        global::System.Collections.ObjectModel.ObservableCollection<int> casted = sender as global::System.Collections.ObjectModel.ObservableCollection<int>;
                    }
                }
                public void UpdateChildListeners_Data_Entity_ImplantDiameters(global::System.Collections.ObjectModel.ObservableCollection<int> obj)
                {
                    if (obj != this.cache_Data_Entity_ImplantDiameters)
                    {
                        if (this.cache_Data_Entity_ImplantDiameters != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)this.cache_Data_Entity_ImplantDiameters).PropertyChanged -= this.PropertyChanged_Data_Entity_ImplantDiameters;
                            this.cache_Data_Entity_ImplantDiameters.CollectionChanged -= this.CollectionChanged_Data_Entity_ImplantDiameters;
                            this.cache_Data_Entity_ImplantDiameters = null;
                        }
                        if (obj != null)
                        {
                            this.cache_Data_Entity_ImplantDiameters = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += this.PropertyChanged_Data_Entity_ImplantDiameters;
                            obj.CollectionChanged += this.CollectionChanged_Data_Entity_ImplantDiameters;
                        }
                    }
                }
                public void RegisterTwoWayListener_12(global::Microsoft.UI.Xaml.Controls.ComboBox sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.Selector.SelectedItemProperty, (s, p) =>
                    {
                        if (this.TryGetBindingObject() is SelectAbutmentView_obj1_Bindings bindings)
                        {
                            bindings.UpdateTwoWay_12_SelectedItem();
                        }
                    });
                }
                public void RegisterTwoWayListener_18(global::Microsoft.UI.Xaml.Controls.ComboBox sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.Selector.SelectedItemProperty, (s, p) =>
                    {
                        if (this.TryGetBindingObject() is SelectAbutmentView_obj1_Bindings bindings)
                        {
                            bindings.UpdateTwoWay_18_SelectedItem();
                        }
                    });
                }
                public void RegisterTwoWayListener_19(global::Microsoft.UI.Xaml.Controls.ComboBox sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.Selector.SelectedItemProperty, (s, p) =>
                    {
                        if (this.TryGetBindingObject() is SelectAbutmentView_obj1_Bindings bindings)
                        {
                            bindings.UpdateTwoWay_19_SelectedItem();
                        }
                    });
                }
                public void RegisterTwoWayListener_20(global::Microsoft.UI.Xaml.Controls.ComboBox sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.Selector.SelectedItemProperty, (s, p) =>
                    {
                        if (this.TryGetBindingObject() is SelectAbutmentView_obj1_Bindings bindings)
                        {
                            bindings.UpdateTwoWay_20_SelectedItem();
                        }
                    });
                }
                public void RegisterTwoWayListener_21(global::Microsoft.UI.Xaml.Controls.ComboBox sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.Selector.SelectedIndexProperty, (s, p) =>
                    {
                        if (this.TryGetBindingObject() is SelectAbutmentView_obj1_Bindings bindings)
                        {
                            bindings.UpdateTwoWay_21_SelectedIndex();
                        }
                    });
                }
                public void RegisterTwoWayListener_30(global::Microsoft.UI.Xaml.Controls.ComboBox sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.Selector.SelectedIndexProperty, (s, p) =>
                    {
                        if (this.TryGetBindingObject() is SelectAbutmentView_obj1_Bindings bindings)
                        {
                            bindings.UpdateTwoWay_30_SelectedIndex();
                        }
                    });
                }
                public void RegisterTwoWayListener_31(global::Microsoft.UI.Xaml.Controls.ComboBox sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.Selector.SelectedIndexProperty, (s, p) =>
                    {
                        if (this.TryGetBindingObject() is SelectAbutmentView_obj1_Bindings bindings)
                        {
                            bindings.UpdateTwoWay_31_SelectedIndex();
                        }
                    });
                }
                public void RegisterTwoWayListener_32(global::Microsoft.UI.Xaml.Controls.ComboBox sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.Selector.SelectedIndexProperty, (s, p) =>
                    {
                        if (this.TryGetBindingObject() is SelectAbutmentView_obj1_Bindings bindings)
                        {
                            bindings.UpdateTwoWay_32_SelectedIndex();
                        }
                    });
                }
                public void RegisterTwoWayListener_42(global::Dental.Utils.Controls.IconToggleButton sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Dental.Utils.Controls.IconToggleButton.IsCheckedProperty, (s, p) =>
                    {
                        if (this.TryGetBindingObject() is SelectAbutmentView_obj1_Bindings bindings)
                        {
                            bindings.UpdateTwoWay_42_IsChecked();
                        }
                    });
                }
                public void RegisterTwoWayListener_43(global::Dental.Utils.Controls.IconToggleButton sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Dental.Utils.Controls.IconToggleButton.IsCheckedProperty, (s, p) =>
                    {
                        if (this.TryGetBindingObject() is SelectAbutmentView_obj1_Bindings bindings)
                        {
                            bindings.UpdateTwoWay_43_IsChecked();
                        }
                    });
                }
                public void RegisterTwoWayListener_44(global::Dental.Utils.Controls.IconToggleButton sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Dental.Utils.Controls.IconToggleButton.IsCheckedProperty, (s, p) =>
                    {
                        if (this.TryGetBindingObject() is SelectAbutmentView_obj1_Bindings bindings)
                        {
                            bindings.UpdateTwoWay_44_IsChecked();
                        }
                    });
                }
            }
        }

        /// <summary>
        /// ISelectAbutmentView_Bindings
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
        private interface ISelectAbutmentView_Bindings
        {
            void Initialize();
            void Update();
            void StopTracking();
            void DisconnectUnloadedObject(int connectionId);
        }
        private interface ISelectAbutmentView_BindingsScopeConnector
        {
            global::System.WeakReference Parent { get; set; }
            bool ContainsElement(int connectionId);
            void RegisterForElementConnection(int connectionId, global::Microsoft.UI.Xaml.Markup.IComponentConnector connector);
        }
    }
}


#pragma warning restore 1591
