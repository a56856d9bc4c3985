#pragma warning disable 1591

namespace Dental.CAD.Dental_CAD_XamlTypeInfo
{
    partial class XamlTypeInfoProvider
    {

        /// <summary>
        /// The cast of the value to Object is an identity conversion, so any value, null included,
        /// is stored as given. Only the instance cast can fail: a non-TabView throws
        /// InvalidCastException, and a null instance passes the cast but throws
        /// NullReferenceException at the assignment.
        /// </summary>
        private void set_356_TabView_TabStripFooter(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.TabView that = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            that.TabStripFooter = (global::System.Object)Value;
        }
        /// <summary>
        /// Returns the footer template as a plain object, and a null template comes back as null.
        /// </summary>
        private object get_357_TabView_TabStripFooterTemplate(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.TabView that = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            return that.TabStripFooterTemplate;
        }
        /// <summary>
        /// The DataTemplate cast lets null through, so a template can be cleared this way. A value
        /// of any other type, such as a string, throws InvalidCastException before the property is
        /// touched.
        /// </summary>
        private void set_357_TabView_TabStripFooterTemplate(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.TabView that = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            that.TabStripFooterTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        /// <summary>
        /// Mirrors the footer getter above for the header slot on the opposite side of the tab
        /// strip.
        /// </summary>
        private object get_358_TabView_TabStripHeader(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.TabView that = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            return that.TabStripHeader;
        }
        /// <summary>
        /// As with the footer, the Object cast accepts anything, so content of any type or null is
        /// assigned unchanged.
        /// </summary>
        private void set_358_TabView_TabStripHeader(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.TabView that = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            that.TabStripHeader = (global::System.Object)Value;
        }
        /// <summary>
        /// Returns the header template, with the same null handling as the footer template getter.
        /// </summary>
        private object get_359_TabView_TabStripHeaderTemplate(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.TabView that = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            return that.TabStripHeaderTemplate;
        }
        /// <summary>
        /// Same DataTemplate rule as set_357: null clears the template, and any other type throws.
        /// </summary>
        private void set_359_TabView_TabStripHeaderTemplate(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.TabView that = (global::Microsoft.UI.Xaml.Controls.TabView)instance;
            that.TabStripHeaderTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        /// <summary>
        /// IsClosable is a bool, so the return boxes it, and each call yields a new box holding an
        /// equal value.
        /// </summary>
        private object get_360_TabViewItem_IsClosable(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.TabViewItem that = (global::Microsoft.UI.Xaml.Controls.TabViewItem)instance;
            return that.IsClosable;
        }
        /// <summary>
        /// Unboxing to Boolean needs a boxed bool. A null value throws NullReferenceException, and
        /// a boxed string such as "true" throws InvalidCastException, so text must already be
        /// converted to bool before it gets here.
        /// </summary>
        private void set_360_TabViewItem_IsClosable(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.TabViewItem that = (global::Microsoft.UI.Xaml.Controls.TabViewItem)instance;
            that.IsClosable = (global::System.Boolean)Value;
        }
        /// <summary>
        /// Same member name as the TabView template properties, but the instance must be a
        /// TabViewItem; passing the TabView itself throws InvalidCastException.
        /// </summary>
        private object get_361_TabViewItem_HeaderTemplate(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.TabViewItem that = (global::Microsoft.UI.Xaml.Controls.TabViewItem)instance;
            return that.HeaderTemplate;
        }
        /// <summary>
        /// Null is accepted and clears the item's header template; a non-DataTemplate value throws.
        /// </summary>
        private void set_361_TabViewItem_HeaderTemplate(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.TabViewItem that = (global::Microsoft.UI.Xaml.Controls.TabViewItem)instance;
            that.HeaderTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        /// <summary>
        /// Returns whatever object was set as the tab item's header, without any conversion.
        /// </summary>
        private object get_362_TabViewItem_Header(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.TabViewItem that = (global::Microsoft.UI.Xaml.Controls.TabViewItem)instance;
            return that.Header;
        }
        /// <summary>
        /// The identity cast means strings, controls or null are all stored as given on the tab
        /// item.
        /// </summary>
        private void set_362_TabViewItem_Header(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.TabViewItem that = (global::Microsoft.UI.Xaml.Controls.TabViewItem)instance;
            that.Header = (global::System.Object)Value;
        }
        /// <summary>
        /// Returns the item's IconSource reference, or null when no icon is set.
        /// </summary>
        private object get_363_TabViewItem_IconSource(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.TabViewItem that = (global::Microsoft.UI.Xaml.Controls.TabViewItem)instance;
            return that.IconSource;
        }
        /// <summary>
        /// The cast accepts IconSource and any subclass of it, as well as null; other types throw
        /// InvalidCastException.
        /// </summary>
        private void set_363_TabViewItem_IconSource(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.TabViewItem that = (global::Microsoft.UI.Xaml.Controls.TabViewItem)instance;
            that.IconSource = (global::Microsoft.UI.Xaml.Controls.IconSource)Value;
        }
        /// <summary>
        /// No set method follows this getter, so TabViewTemplateSettings is only read through these
        /// accessors.
        /// </summary>
        private object get_364_TabViewItem_TabViewTemplateSettings(object instance)
        {
            global::Microsoft.UI.Xaml.Controls.TabViewItem that = (global::Microsoft.UI.Xaml.Controls.TabViewItem)instance;
            return that.TabViewTemplateSettings;
        }
        /// <summary>
        /// The instance cast names the closed type TypedUserControl&lt;BreadcrumbViewModel&gt;. A
        /// type argument is part of the runtime class, so a TypedUserControl over any other view
        /// model fails this cast, while a class that derives from this closed type passes. That is
        /// why each view model further down comes with its own accessor pair.
        /// </summary>
        private object get_365_TypedUserControl_TypedDataContext(object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.BreadcrumbViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.BreadcrumbViewModel>)instance;
            return that.TypedDataContext;
        }
        /// <summary>
        /// Reads back the strongly typed view model held by the breadcrumb control.
        /// </summary>
        private void set_365_TypedUserControl_TypedDataContext(object instance, object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.BreadcrumbViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.BreadcrumbViewModel>)instance;
            // Accepts a BreadcrumbViewModel, a subclass of it, or null; any other view model
            // throws InvalidCastException even if it has the same shape.
            that.TypedDataContext = (global::Dental.CAD.ViewModels.BreadcrumbViewModel)Value;
        }
        /// <summary>
        /// No set method follows for Data at this index. The value is handed back as object
        /// whatever its declared type.
        /// </summary>
        private object get_366_TypedUserControl_Data(object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.BreadcrumbViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.CAD.ViewModels.BreadcrumbViewModel>)instance;
            return that.Data;
        }
        /// <summary>
        /// MaxIndex is not a plain int but an ISyncPropertyByType&lt;int&gt; object, so the getter
        /// returns that wrapper reference rather than a number.
        /// </summary>
        private object get_367_FlipControl_MaxIndex(object instance)
        {
            global::Dental.Utils.Controls.FlipControl that = (global::Dental.Utils.Controls.FlipControl)instance;
            return that.MaxIndex;
        }
        /// <summary>
        /// The cast targets an interface, so any object implementing ISyncPropertyByType&lt;int&gt;
        /// is accepted, as is null. A boxed int such as 5 does not implement it and throws
        /// InvalidCastException.
        /// </summary>
        private void set_367_FlipControl_MaxIndex(object instance, object Value)
        {
            global::Dental.Utils.Controls.FlipControl that = (global::Dental.Utils.Controls.FlipControl)instance;
            that.MaxIndex = (global::Dental.Utils.MVVM.ManagedProperties.ISyncPropertyByType<int>)Value;
        }
        /// <summary>
        /// Returns the wrapper object for the selected index, not the index value itself.
        /// </summary>
        private object get_368_FlipControl_SelectedIndex(object instance)
        {
            global::Dental.Utils.Controls.FlipControl that = (global::Dental.Utils.Controls.FlipControl)instance;
            return that.SelectedIndex;
        }
        /// <summary>
        /// SelectedIndex is typed as IAsyncPropertyByType&lt;int&gt;, unlike MaxIndex's synchronous
        /// interface. An object that implements only ISyncPropertyByType&lt;int&gt; passes set_367
        /// but fails this cast.
        /// </summary>
        private void set_368_FlipControl_SelectedIndex(object instance, object Value)
        {
            global::Dental.Utils.Controls.FlipControl that = (global::Dental.Utils.Controls.FlipControl)instance;
            that.SelectedIndex = (global::Dental.Utils.MVVM.ManagedProperties.IAsyncPropertyByType<int>)Value;
        }
        /// <summary>
        /// Returns the string wrapper behind the label text, not a string.
        /// </summary>
        private object get_369_FlipControl_TextLabel(object instance)
        {
            global::Dental.Utils.Controls.FlipControl that = (global::Dental.Utils.Controls.FlipControl)instance;
            return that.TextLabel;
        }
        /// <summary>
        /// The value must implement ISyncPropertyByType&lt;string&gt; or be null; a raw string such
        /// as "Step" throws here, unlike set_376 below.
        /// </summary>
        private void set_369_FlipControl_TextLabel(object instance, object Value)
        {
            global::Dental.Utils.Controls.FlipControl that = (global::Dental.Utils.Controls.FlipControl)instance;
            that.TextLabel = (global::Dental.Utils.MVVM.ManagedProperties.ISyncPropertyByType<global::System.String>)Value;
        }
        /// <summary>
        /// Boxes the control's AllowReiteration flag on each call.
        /// </summary>
        private object get_370_FlipControl_AllowReiteration(object instance)
        {
            global::Dental.Utils.Controls.FlipControl that = (global::Dental.Utils.Controls.FlipControl)instance;
            return that.AllowReiteration;
        }
        /// <summary>
        /// A boxed bool is required; null throws NullReferenceException at the unbox.
        /// </summary>
        private void set_370_FlipControl_AllowReiteration(object instance, object Value)
        {
            global::Dental.Utils.Controls.FlipControl that = (global::Dental.Utils.Controls.FlipControl)instance;
            that.AllowReiteration = (global::System.Boolean)Value;
        }
        /// <summary>
        /// Boxes the SupportNoSelection flag for the caller.
        /// </summary>
        private object get_371_FlipControl_SupportNoSelection(object instance)
        {
            global::Dental.Utils.Controls.FlipControl that = (global::Dental.Utils.Controls.FlipControl)instance;
            return that.SupportNoSelection;
        }
        /// <summary>
        /// Same unboxing rule as the other bool setters: only a boxed bool works, and null or a
        /// string throws.
        /// </summary>
        private void set_371_FlipControl_SupportNoSelection(object instance, object Value)
        {
            global::Dental.Utils.Controls.FlipControl that = (global::Dental.Utils.Controls.FlipControl)instance;
            that.SupportNoSelection = (global::System.Boolean)Value;
        }
        /// <summary>
        /// Boxes the CanSwitch flag for the caller.
        /// </summary>
        private object get_372_FlipControl_CanSwitch(object instance)
        {
            global::Dental.Utils.Controls.FlipControl that = (global::Dental.Utils.Controls.FlipControl)instance;
            return that.CanSwitch;
        }
        /// <summary>
        /// Same unboxing rule as the other FlipControl flags.
        /// </summary>
        private void set_372_FlipControl_CanSwitch(object instance, object Value)
        {
            global::Dental.Utils.Controls.FlipControl that = (global::Dental.Utils.Controls.FlipControl)instance;
            that.CanSwitch = (global::System.Boolean)Value;
        }
        /// <summary>
        /// Returns the FlipControlTranslator reference, or null if none is assigned.
        /// </summary>
        private object get_373_FlipControl_Translator(object instance)
        {
            global::Dental.Utils.Controls.FlipControl that = (global::Dental.Utils.Controls.FlipControl)instance;
            return that.Translator;
        }
        /// <summary>
        /// Accepts a FlipControlTranslator or a subclass of it, or null; other types throw
        /// InvalidCastException.
        /// </summary>
        private void set_373_FlipControl_Translator(object instance, object Value)
        {
            global::Dental.Utils.Controls.FlipControl that = (global::Dental.Utils.Controls.FlipControl)instance;
            that.Translator = (global::Dental.Utils.Controls.FlipControlTranslator)Value;
        }
        /// <summary>
        /// No set method follows, so the previous command is only read through this accessor and is
        /// returned as object.
        /// </summary>
        private object get_374_FlipControl_PrevCmd(object instance)
        {
            global::Dental.Utils.Controls.FlipControl that = (global::Dental.Utils.Controls.FlipControl)instance;
            return that.PrevCmd;
        }
        /// <summary>
        /// Like PrevCmd, only a getter appears for NextCmd.
        /// </summary>
        private object get_375_FlipControl_NextCmd(object instance)
        {
            global::Dental.Utils.Controls.FlipControl that = (global::Dental.Utils.Controls.FlipControl)instance;
            return that.NextCmd;
        }
        /// <summary>
        /// TextField is a plain string, unlike TextLabel, which is held in a property wrapper.
        /// </summary>
        private object get_376_FlipControl_TextField(object instance)
        {
            global::Dental.Utils.Controls.FlipControl that = (global::Dental.Utils.Controls.FlipControl)instance;
            return that.TextField;
        }
        /// <summary>
        /// A string such as "Name" assigns directly here, while passing the same string to set_369
        /// throws. Null is allowed by the cast.
        /// </summary>
        private void set_376_FlipControl_TextField(object instance, object Value)
        {
            global::Dental.Utils.Controls.FlipControl that = (global::Dental.Utils.Controls.FlipControl)instance;
            that.TextField = (global::System.String)Value;
        }
        /// <summary>
        /// The instance must be the application's own MainWindow type, and the title comes back as
        /// a string boxed in object.
        /// </summary>
        private object get_377_MainWindow_Title(object instance)
        {
            global::Dental.CAD.MainWindow that = (global::Dental.CAD.MainWindow)instance;
            return that.Title;
        }
        /// <summary>
        /// The string cast accepts null; a non-string value such as a number throws
        /// InvalidCastException.
        /// </summary>
        private void set_377_MainWindow_Title(object instance, object Value)
        {
            global::Dental.CAD.MainWindow that = (global::Dental.CAD.MainWindow)instance;
            that.Title = (global::System.String)Value;
        }
        /// <summary>
        /// TypedPage is a separate generic type from TypedUserControl, and this cast requires
        /// exactly TypedPage closed over ModuleSelectionViewModel, or a class derived from it.
        /// </summary>
        private object get_378_TypedPage_Data(object instance)
        {
            global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.ModuleSelectionViewModel> that = (global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.ModuleSelectionViewModel>)instance;
            return that.Data;
        }
        /// <summary>
        /// Returns the module selection page's view model as object.
        /// </summary>
        private object get_379_TypedPage_TypedDataContext(object instance)
        {
            global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.ModuleSelectionViewModel> that = (global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.ModuleSelectionViewModel>)instance;
            return that.TypedDataContext;
        }
        /// <summary>
        /// Only a ModuleSelectionViewModel, a subclass of it, or null is accepted.
        /// </summary>
        private void set_379_TypedPage_TypedDataContext(object instance, object Value)
        {
            global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.ModuleSelectionViewModel> that = (global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.ModuleSelectionViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.ModuleSelectionViewModel)Value;
        }
        /// <summary>
        /// Boxes the warning label's Show flag for the caller.
        /// </summary>
        private object get_380_WarningLabel_Show(object instance)
        {
            global::Dental.Utils.UserControls.WarningLabel that = (global::Dental.Utils.UserControls.WarningLabel)instance;
            return that.Show;
        }
        /// <summary>
        /// Unboxes to bool, so null or non-bool values throw before visibility changes.
        /// </summary>
        private void set_380_WarningLabel_Show(object instance, object Value)
        {
            global::Dental.Utils.UserControls.WarningLabel that = (global::Dental.Utils.UserControls.WarningLabel)instance;
            that.Show = (global::System.Boolean)Value;
        }
        /// <summary>
        /// Returns the warning text, which may be null.
        /// </summary>
        private object get_381_WarningLabel_Text(object instance)
        {
            global::Dental.Utils.UserControls.WarningLabel that = (global::Dental.Utils.UserControls.WarningLabel)instance;
            return that.Text;
        }
        /// <summary>
        /// The string cast accepts null; any other non-string type throws.
        /// </summary>
        private void set_381_WarningLabel_Text(object instance, object Value)
        {
            global::Dental.Utils.UserControls.WarningLabel that = (global::Dental.Utils.UserControls.WarningLabel)instance;
            that.Text = (global::System.String)Value;
        }
        /// <summary>
        /// The same page pattern as index 378, closed over ActivationPageViewModel; a module
        /// selection page instance fails this cast.
        /// </summary>
        private object get_382_TypedPage_Data(object instance)
        {
            global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.ActivationPageViewModel> that = (global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.ActivationPageViewModel>)instance;
            return that.Data;
        }
        /// <summary>
        /// Returns the activation page's typed view model.
        /// </summary>
        private object get_383_TypedPage_TypedDataContext(object instance)
        {
            global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.ActivationPageViewModel> that = (global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.ActivationPageViewModel>)instance;
            return that.TypedDataContext;
        }
        /// <summary>
        /// The value must be an ActivationPageViewModel or null.
        /// </summary>
        private void set_383_TypedPage_TypedDataContext(object instance, object Value)
        {
            global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.ActivationPageViewModel> that = (global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.ActivationPageViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.ActivationPageViewModel)Value;
        }
        /// <summary>
        /// This user control is closed over AccountActivationViewModel from
        /// Dental.Utils.ViewModels, while the activation page above uses ActivationPageViewModel
        /// from Dental.CAD.ViewModels, so the two need separate accessors.
        /// </summary>
        private object get_384_TypedUserControl_TypedDataContext(object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.AccountActivationViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.AccountActivationViewModel>)instance;
            return that.TypedDataContext;
        }
        /// <summary>
        /// Returns the account activation control's view model.
        /// </summary>
        private void set_384_TypedUserControl_TypedDataContext(object instance, object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.AccountActivationViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.AccountActivationViewModel>)instance;
            // Any view model type other than AccountActivationViewModel or a subclass of it throws
            // InvalidCastException.
            that.TypedDataContext = (global::Dental.Utils.ViewModels.AccountActivationViewModel)Value;
        }
        /// <summary>
        /// Getter only, as with the other Data members.
        /// </summary>
        private object get_385_TypedUserControl_Data(object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.AccountActivationViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.AccountActivationViewModel>)instance;
            return that.Data;
        }
        /// <summary>
        /// Login page over LoginPageViewModel; the cast fails for pages closed over any other view
        /// model.
        /// </summary>
        private object get_386_TypedPage_Data(object instance)
        {
            global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.LoginPageViewModel> that = (global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.LoginPageViewModel>)instance;
            return that.Data;
        }
        /// <summary>
        /// Returns the login page's view model.
        /// </summary>
        private object get_387_TypedPage_TypedDataContext(object instance)
        {
            global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.LoginPageViewModel> that = (global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.LoginPageViewModel>)instance;
            return that.TypedDataContext;
        }
        /// <summary>
        /// The value must be a LoginPageViewModel or null.
        /// </summary>
        private void set_387_TypedPage_TypedDataContext(object instance, object Value)
        {
            global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.LoginPageViewModel> that = (global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.LoginPageViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.LoginPageViewModel)Value;
        }
        /// <summary>
        /// The login user control is closed over DefaultLoginViewModel, a different type from the
        /// page's LoginPageViewModel.
        /// </summary>
        private object get_388_TypedUserControl_TypedDataContext(object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.DefaultLoginViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.DefaultLoginViewModel>)instance;
            return that.TypedDataContext;
        }
        /// <summary>
        /// Returns the login control's view model.
        /// </summary>
        private void set_388_TypedUserControl_TypedDataContext(object instance, object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.DefaultLoginViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.DefaultLoginViewModel>)instance;
            // A LoginPageViewModel here throws InvalidCastException unless it also derives from
            // DefaultLoginViewModel.
            that.TypedDataContext = (global::Dental.Utils.ViewModels.DefaultLoginViewModel)Value;
        }
        /// <summary>
        /// Getter only, as with the other Data members.
        /// </summary>
        private object get_389_TypedUserControl_Data(object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.DefaultLoginViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.DefaultLoginViewModel>)instance;
            return that.Data;
        }
        /// <summary>
        /// Registration page over RegistrationPageViewModel.
        /// </summary>
        private object get_390_TypedPage_Data(object instance)
        {
            global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.RegistrationPageViewModel> that = (global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.RegistrationPageViewModel>)instance;
            return that.Data;
        }
        /// <summary>
        /// Returns the registration page's view model.
        /// </summary>
        private object get_391_TypedPage_TypedDataContext(object instance)
        {
            global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.RegistrationPageViewModel> that = (global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.RegistrationPageViewModel>)instance;
            return that.TypedDataContext;
        }
        /// <summary>
        /// The value must be a RegistrationPageViewModel or null.
        /// </summary>
        private void set_391_TypedPage_TypedDataContext(object instance, object Value)
        {
            global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.RegistrationPageViewModel> that = (global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.RegistrationPageViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.RegistrationPageViewModel)Value;
        }
        /// <summary>
        /// Registration user control over RegistrationViewModel from Dental.Utils.ViewModels.
        /// </summary>
        private object get_392_TypedUserControl_TypedDataContext(object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.RegistrationViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.RegistrationViewModel>)instance;
            return that.TypedDataContext;
        }
        /// <summary>
        /// Returns the registration control's view model.
        /// </summary>
        private void set_392_TypedUserControl_TypedDataContext(object instance, object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.RegistrationViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.RegistrationViewModel>)instance;
            // Only a RegistrationViewModel, a subclass of it, or null is accepted.
            that.TypedDataContext = (global::Dental.Utils.ViewModels.RegistrationViewModel)Value;
        }
        /// <summary>
        /// Getter only, as with the other Data members.
        /// </summary>
        private object get_393_TypedUserControl_Data(object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.RegistrationViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.RegistrationViewModel>)instance;
            return that.Data;
        }
        /// <summary>
        /// Reset-password page over ResetPasswordPageViewModel.
        /// </summary>
        private object get_394_TypedPage_Data(object instance)
        {
            global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.ResetPasswordPageViewModel> that = (global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.ResetPasswordPageViewModel>)instance;
            return that.Data;
        }
        /// <summary>
        /// Returns the reset-password page's view model.
        /// </summary>
        private object get_395_TypedPage_TypedDataContext(object instance)
        {
            global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.ResetPasswordPageViewModel> that = (global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.ResetPasswordPageViewModel>)instance;
            return that.TypedDataContext;
        }
        /// <summary>
        /// The value must be a ResetPasswordPageViewModel or null.
        /// </summary>
        private void set_395_TypedPage_TypedDataContext(object instance, object Value)
        {
            global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.ResetPasswordPageViewModel> that = (global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.ResetPasswordPageViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.ResetPasswordPageViewModel)Value;
        }
        /// <summary>
        /// Reset-password user control over ResetPasswordViewModel.
        /// </summary>
        private object get_396_TypedUserControl_TypedDataContext(object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.ResetPasswordViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.ResetPasswordViewModel>)instance;
            return that.TypedDataContext;
        }
        /// <summary>
        /// Returns the reset-password control's view model.
        /// </summary>
        private void set_396_TypedUserControl_TypedDataContext(object instance, object Value)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.ResetPasswordViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.ResetPasswordViewModel>)instance;
            // Only a ResetPasswordViewModel, a subclass of it, or null is accepted.
            that.TypedDataContext = (global::Dental.Utils.ViewModels.ResetPasswordViewModel)Value;
        }
        /// <summary>
        /// Getter only, as with the other Data members.
        /// </summary>
        private object get_397_TypedUserControl_Data(object instance)
        {
            global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.ResetPasswordViewModel> that = (global::Dental.Utils.Controls.TypedUserControl<global::Dental.Utils.ViewModels.ResetPasswordViewModel>)instance;
            return that.Data;
        }
        /// <summary>
        /// Settings page closed over the concrete SettingsViewModel; compare index 411, which is
        /// closed over SettingsViewModelBase.
        /// </summary>
        private object get_398_TypedPage_Data(object instance)
        {
            global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.SettingsViewModel> that = (global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.SettingsViewModel>)instance;
            return that.Data;
        }
        /// <summary>
        /// Returns the settings page's view model.
        /// </summary>
        private object get_399_TypedPage_TypedDataContext(object instance)
        {
            global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.SettingsViewModel> that = (global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.SettingsViewModel>)instance;
            return that.TypedDataContext;
        }
        /// <summary>
        /// The value must be a SettingsViewModel or null.
        /// </summary>
        private void set_399_TypedPage_TypedDataContext(object instance, object Value)
        {
            global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.SettingsViewModel> that = (global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.SettingsViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.SettingsViewModel)Value;
        }
        /// <summary>
        /// Page closed over SettingsPSExportViewModel, a separate closed type from the other
        /// settings pages.
        /// </summary>
        private object get_400_TypedPage_Data(object instance)
        {
            global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.SettingsPSExportViewModel> that = (global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.SettingsPSExportViewModel>)instance;
            return that.Data;
        }
        /// <summary>
        /// Returns the export settings page's view model.
        /// </summary>
        private object get_401_TypedPage_TypedDataContext(object instance)
        {
            global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.SettingsPSExportViewModel> that = (global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.SettingsPSExportViewModel>)instance;
            return that.TypedDataContext;
        }
        /// <summary>
        /// The value must be a SettingsPSExportViewModel or null.
        /// </summary>
        private void set_401_TypedPage_TypedDataContext(object instance, object Value)
        {
            global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.SettingsPSExportViewModel> that = (global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.SettingsPSExportViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.SettingsPSExportViewModel)Value;
        }
        /// <summary>
        /// Orientation is an enum, so the getter returns it boxed.
        /// </summary>
        private object get_402_WrapPanel_Orientation(object instance)
        {
            global::CommunityToolkit.WinUI.Controls.WrapPanel that = (global::CommunityToolkit.WinUI.Controls.WrapPanel)instance;
            return that.Orientation;
        }
        /// <summary>
        /// Unboxing to Orientation fails on null with NullReferenceException and on unrelated boxed
        /// types with InvalidCastException.
        /// </summary>
        private void set_402_WrapPanel_Orientation(object instance, object Value)
        {
            global::CommunityToolkit.WinUI.Controls.WrapPanel that = (global::CommunityToolkit.WinUI.Controls.WrapPanel)instance;
            that.Orientation = (global::Microsoft.UI.Xaml.Controls.Orientation)Value;
        }
        /// <summary>
        /// HorizontalSpacing is a double and is returned boxed.
        /// </summary>
        private object get_403_WrapPanel_HorizontalSpacing(object instance)
        {
            global::CommunityToolkit.WinUI.Controls.WrapPanel that = (global::CommunityToolkit.WinUI.Controls.WrapPanel)instance;
            return that.HorizontalSpacing;
        }
        /// <summary>
        /// Unboxing needs exactly a boxed double. A boxed int 8 throws InvalidCastException, while
        /// 8.0 assigns 8 pixels of spacing.
        /// </summary>
        private void set_403_WrapPanel_HorizontalSpacing(object instance, object Value)
        {
            global::CommunityToolkit.WinUI.Controls.WrapPanel that = (global::CommunityToolkit.WinUI.Controls.WrapPanel)instance;
            that.HorizontalSpacing = (global::System.Double)Value;
        }
        /// <summary>
        /// Boxes the vertical spacing value.
        /// </summary>
        private object get_404_WrapPanel_VerticalSpacing(object instance)
        {
            global::CommunityToolkit.WinUI.Controls.WrapPanel that = (global::CommunityToolkit.WinUI.Controls.WrapPanel)instance;
            return that.VerticalSpacing;
        }
        /// <summary>
        /// Same exact-double rule as set_403.
        /// </summary>
        private void set_404_WrapPanel_VerticalSpacing(object instance, object Value)
        {
            global::CommunityToolkit.WinUI.Controls.WrapPanel that = (global::CommunityToolkit.WinUI.Controls.WrapPanel)instance;
            that.VerticalSpacing = (global::System.Double)Value;
        }
        /// <summary>
        /// Thickness is a struct, so the caller gets a boxed copy. Changing a side on the unboxed
        /// copy leaves the panel unchanged until the copy is passed back through set_405.
        /// </summary>
        private object get_405_WrapPanel_Padding(object instance)
        {
            global::CommunityToolkit.WinUI.Controls.WrapPanel that = (global::CommunityToolkit.WinUI.Controls.WrapPanel)instance;
            return that.Padding;
        }
        /// <summary>
        /// Unboxing needs a boxed Thickness; null or another type throws.
        /// </summary>
        private void set_405_WrapPanel_Padding(object instance, object Value)
        {
            global::CommunityToolkit.WinUI.Controls.WrapPanel that = (global::CommunityToolkit.WinUI.Controls.WrapPanel)instance;
            that.Padding = (global::Microsoft.UI.Xaml.Thickness)Value;
        }
        /// <summary>
        /// StretchChild is the toolkit enum type that shares its name with the property, and it is
        /// returned boxed.
        /// </summary>
        private object get_406_WrapPanel_StretchChild(object instance)
        {
            global::CommunityToolkit.WinUI.Controls.WrapPanel that = (global::CommunityToolkit.WinUI.Controls.WrapPanel)instance;
            return that.StretchChild;
        }
        /// <summary>
        /// The value must unbox as CommunityToolkit.WinUI.Controls.StretchChild; null throws
        /// NullReferenceException.
        /// </summary>
        private void set_406_WrapPanel_StretchChild(object instance, object Value)
        {
            global::CommunityToolkit.WinUI.Controls.WrapPanel that = (global::CommunityToolkit.WinUI.Controls.WrapPanel)instance;
            that.StretchChild = (global::CommunityToolkit.WinUI.Controls.StretchChild)Value;
        }
        /// <summary>
        /// Boxes the success label's Show flag for the caller.
        /// </summary>
        private object get_407_SuccessLabel_Show(object instance)
        {
            global::Dental.Utils.UserControls.SuccessLabel that = (global::Dental.Utils.UserControls.SuccessLabel)instance;
            return that.Show;
        }
        /// <summary>
        /// Same bool unboxing rule as WarningLabel.Show.
        /// </summary>
        private void set_407_SuccessLabel_Show(object instance, object Value)
        {
            global::Dental.Utils.UserControls.SuccessLabel that = (global::Dental.Utils.UserControls.SuccessLabel)instance;
            that.Show = (global::System.Boolean)Value;
        }
        /// <summary>
        /// Returns the success text, which may be null.
        /// </summary>
        private object get_408_SuccessLabel_Text(object instance)
        {
            global::Dental.Utils.UserControls.SuccessLabel that = (global::Dental.Utils.UserControls.SuccessLabel)instance;
            return that.Text;
        }
        /// <summary>
        /// The string cast accepts null; any other non-string type throws.
        /// </summary>
        private void set_408_SuccessLabel_Text(object instance, object Value)
        {
            global::Dental.Utils.UserControls.SuccessLabel that = (global::Dental.Utils.UserControls.SuccessLabel)instance;
            that.Text = (global::System.String)Value;
        }
        /// <summary>
        /// Project selection page over ProjectSelectionViewModel.
        /// </summary>
        private object get_409_TypedPage_Data(object instance)
        {
            global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.ProjectSelectionViewModel> that = (global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.ProjectSelectionViewModel>)instance;
            return that.Data;
        }
        /// <summary>
        /// Returns the project selection page's view model.
        /// </summary>
        private object get_410_TypedPage_TypedDataContext(object instance)
        {
            global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.ProjectSelectionViewModel> that = (global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.ProjectSelectionViewModel>)instance;
            return that.TypedDataContext;
        }
        /// <summary>
        /// The value must be a ProjectSelectionViewModel or null.
        /// </summary>
        private void set_410_TypedPage_TypedDataContext(object instance, object Value)
        {
            global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.ProjectSelectionViewModel> that = (global::Dental.Utils.Controls.TypedPage<global::Dental.CAD.ViewModels.ProjectSelectionViewModel>)instance;
            that.TypedDataContext = (global::Dental.CAD.ViewModels.ProjectSelectionViewModel)Value;
        }
        /// <summary>
        /// Closed over SettingsViewModelBase. Generic classes are invariant, so a
        /// TypedPage&lt;SettingsViewModel&gt; instance fails this cast even if SettingsViewModel
        /// derives from SettingsViewModelBase.
        /// </summary>
        private object get_411_TypedPage_Data(object instance)
        {
            global::Dental.Utils.Controls.TypedPage<global::Dental.Utils.ViewModels.SettingsViewModelBase> that = (global::Dental.Utils.Controls.TypedPage<global::Dental.Utils.ViewModels.SettingsViewModelBase>)instance;
            return that.Data;
        }
        /// <summary>
        /// Returns the view model typed as the settings base class.
        /// </summary>
        private object get_412_TypedPage_TypedDataContext(object instance)
        {
            global::Dental.Utils.Controls.TypedPage<global::Dental.Utils.ViewModels.SettingsViewModelBase> that = (global::Dental.Utils.Controls.TypedPage<global::Dental.Utils.ViewModels.SettingsViewModelBase>)instance;
            return that.TypedDataContext;
        }
        /// <summary>
        /// Unlike the instance cast, the value cast accepts SettingsViewModelBase or any derived
        /// view model, and also null.
        /// </summary>
        private void set_412_TypedPage_TypedDataContext(object instance, object Value)
        {
            global::Dental.Utils.Controls.TypedPage<global::Dental.Utils.ViewModels.SettingsViewModelBase> that = (global::Dental.Utils.Controls.TypedPage<global::Dental.Utils.ViewModels.SettingsViewModelBase>)instance;
            that.TypedDataContext = (global::Dental.Utils.ViewModels.SettingsViewModelBase)Value;
        }
        /// <summary>
        /// IconPath is held as a string and returned as such.
        /// </summary>
        private object get_413_BreadcrumbButton_IconPath(object instance)
        {
            global::Dental.Utils.Controls.BreadcrumbButton that = (global::Dental.Utils.Controls.BreadcrumbButton)instance;
            return that.IconPath;
        }
        /// <summary>
        /// Any string, null included, is stored; non-strings throw InvalidCastException.
        /// </summary>
        private void set_413_BreadcrumbButton_IconPath(object instance, object Value)
        {
            global::Dental.Utils.Controls.BreadcrumbButton that = (global::Dental.Utils.Controls.BreadcrumbButton)instance;
            that.IconPath = (global::System.String)Value;
        }
        /// <summary>
        /// Boxes the Executed flag for the caller.
        /// </summary>
        private object get_414_BreadcrumbButton_Executed(object instance)
        {
            global::Dental.Utils.Controls.BreadcrumbButton that = (global::Dental.Utils.Controls.BreadcrumbButton)instance;
            return that.Executed;
        }
        /// <summary>
        /// The value must be a boxed bool.
        /// </summary>
        private void set_414_BreadcrumbButton_Executed(object instance, object Value)
        {
            global::Dental.Utils.Controls.BreadcrumbButton that = (global::Dental.Utils.Controls.BreadcrumbButton)instance;
            that.Executed = (global::System.Boolean)Value;
        }
        /// <summary>
        /// Boxes the IsCurrentStep flag for the caller.
        /// </summary>
        private object get_415_BreadcrumbButton_IsCurrentStep(object instance)
        {
            global::Dental.Utils.Controls.BreadcrumbButton that = (global::Dental.Utils.Controls.BreadcrumbButton)instance;
            return that.IsCurrentStep;
        }
        /// <summary>
        /// Same bool unboxing rule as set_414.
        /// </summary>
        private void set_415_BreadcrumbButton_IsCurrentStep(object instance, object Value)
        {
            global::Dental.Utils.Controls.BreadcrumbButton that = (global::Dental.Utils.Controls.BreadcrumbButton)instance;
            that.IsCurrentStep = (global::System.Boolean)Value;
        }
        /// <summary>
        /// The background is held as a string, not a brush.
        /// </summary>
        private object get_416_BreadcrumbButton_RootGridBackground(object instance)
        {
            global::Dental.Utils.Controls.BreadcrumbButton that = (global::Dental.Utils.Controls.BreadcrumbButton)instance;
            return that.RootGridBackground;
        }
        /// <summary>
        /// Because the target is String, passing a Brush or Color object throws
        /// InvalidCastException; only string values or null fit.
        /// </summary>
        private void set_416_BreadcrumbButton_RootGridBackground(object instance, object Value)
        {
            global::Dental.Utils.Controls.BreadcrumbButton that = (global::Dental.Utils.Controls.BreadcrumbButton)instance;
            that.RootGridBackground = (global::System.String)Value;
        }
        /// <summary>
        /// The foreground is likewise held as a string.
        /// </summary>
        private object get_417_BreadcrumbButton_ContextTextForeground(object instance)
        {
            global::Dental.Utils.Controls.BreadcrumbButton that = (global::Dental.Utils.Controls.BreadcrumbButton)instance;
            return that.ContextTextForeground;
        }
        /// <summary>
        /// Same string-only rule as set_416.
        /// </summary>
        private void set_417_BreadcrumbButton_ContextTextForeground(object instance, object Value)
        {
            global::Dental.Utils.Controls.BreadcrumbButton that = (global::Dental.Utils.Controls.BreadcrumbButton)instance;
            that.ContextTextForeground = (global::System.String)Value;
        }
        /// <summary>
        /// The path color is also held as a string.
        /// </summary>
        private object get_418_BreadcrumbButton_ContentPicturePathColor(object instance)
        {
            global::Dental.Utils.Controls.BreadcrumbButton that = (global::Dental.Utils.Controls.BreadcrumbButton)instance;
            return that.ContentPicturePathColor;
        }
        /// <summary>
        /// Same string-only rule as set_416.
        /// </summary>
        private void set_418_BreadcrumbButton_ContentPicturePathColor(object instance, object Value)
        {
            global::Dental.Utils.Controls.BreadcrumbButton that = (global::Dental.Utils.Controls.BreadcrumbButton)instance;
            that.ContentPicturePathColor = (global::System.String)Value;
        }
        /// <summary>
        /// Constraints is the EConstraints enum nested in D3DApp, and it is returned boxed.
        /// </summary>
        private object get_419_ConstraintsSelector_Constraints(object instance)
        {
            global::Dental.CAD.UserControls.ConstraintsSelector that = (global::Dental.CAD.UserControls.ConstraintsSelector)instance;
            return that.Constraints;
        }
        /// <summary>
        /// Unboxing to EConstraints fails on null with NullReferenceException, and on unrelated
        /// boxed types with InvalidCastException.
        /// </summary>
        private void set_419_ConstraintsSelector_Constraints(object instance, object Value)
        {
            global::Dental.CAD.UserControls.ConstraintsSelector that = (global::Dental.CAD.UserControls.ConstraintsSelector)instance;
            that.Constraints = (global::Dental.VisLibPP.Application3D.D3DApp.EConstraints)Value;
        }
        /// <summary>
        /// TypedContentDialog is a third generic base type, closed here over
        /// EncodeMissingTeethDetectionsDialogViewModel, and only a Data getter appears for it.
        /// </summary>
        private object get_420_TypedContentDialog_Data(object instance)
        {
            global::Dental.Utils.Controls.TypedContentDialog<global::Dental.CAD.ViewModels.EncodeMissingTeethDetectionsDialogViewModel> that = (global::Dental.Utils.Controls.TypedContentDialog<global::Dental.CAD.ViewModels.EncodeMissingTeethDetectionsDialogViewModel>)instance;
            return that.Data;
        }
    }
}
#pragma warning restore 1591
