/*
 * Templated control that exposes an arbitrary Parameters object and a TypeTemplateSelector for its
 * style to present items with. Both setters go through the Set helper of AdvancedControlBase.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace Dental.Utils.Controls;

public sealed class ParameterList : AdvancedControlBase
{
    public ParameterList()
    {
        DefaultStyleKey = typeof(ParameterList);
    }
    public object Parameters
    {
        get => GetValue(ParametersProperty);
        set => Set(ParametersProperty, value);
    }

    public TypeTemplateSelector ItemTemplateSelector
    {
        get => (TypeTemplateSelector)GetValue(ItemTemplateSelectorProperty);
        set => Set(ItemTemplateSelectorProperty, value);
    }


    public static readonly DependencyProperty ParametersProperty =
        DependencyProperty.Register(nameof(Parameters), typeof(object), typeof(ParameterList), new PropertyMetadata(null));

    /// <summary>
    /// The default selector is created once in the metadata, so every ParameterList that does not
    /// set its own shares that single instance.
    /// </summary>
    public static readonly DependencyProperty ItemTemplateSelectorProperty =
        DependencyProperty.Register(nameof(ItemTemplateSelector), typeof(TypeTemplateSelector), typeof(ParameterList), new PropertyMetadata(new TypeTemplateSelector()));
}
