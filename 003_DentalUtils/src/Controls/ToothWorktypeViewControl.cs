/*
 * Draws one tooth as stacked vector layers chosen by its treatments, or as a bridge connector.
 * InitCacheAsync parses one XAML resource file into the static Cache, which maps each tag to a
 * Grid holding every element carrying that tag. Setting SelectedTooth unhooks the old tooth, hooks
 * the new one's events and redraws. Every draw builds a key from the tooth number and a layer
 * name, loads the cached markup, recolors and mirrors it, and collects the results by layer
 * number. The results replace the children of the template grid, so nothing shows until
 * OnApplyTemplate has found that grid.
 */
#region

using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Data;
using System.Text;
using System.Xml.Linq;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM;
using Dental.Utils.WorkTypes.Json;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Windows.UI;
using Path = Microsoft.UI.Xaml.Shapes.Path;

#endregion

namespace Dental.Utils.Controls;

[TemplatePart(Name = _contentPresenter, Type = typeof(Grid))]
public class ToothWorktypeViewControl : Control
{
    #region --------------------------- Variables ---------------------

    /// <summary>
    /// Name of the template Grid whose children are cleared and rebuilt on every draw.
    /// </summary>
    private const string _contentPresenter = "PART_Grid";
    private Grid? _container;

    /// <summary>
    /// Copied from the tooth in ApplyEvent and read only by DrawConnector, while DrawToothPath
    /// reads SelectedTooth.Number directly.
    /// </summary>
    private int _toothNumber;

    /// <summary>
    /// Static and shared by every instance. The key is one tag from an element's Tag attribute, and
    /// the value is interned markup of a Grid wrapping all elements with that tag. When a key is
    /// missing, GetToothUIByWorktyp falls back to Resources.
    /// </summary>
    public static Dictionary<string, string> Cache = new();

    /// <summary>
    /// A change runs onPropertyChanged, which moves the event handlers to the new tooth and then
    /// redraws through OnApplyTemplate.
    /// </summary>
    public static readonly DependencyProperty SelectedToothProperty = DependencyProperty.Register("SelectedTooth",
        typeof(Tooth),
        typeof(ToothWorktypeViewControl),
        new PropertyMetadata(null, onPropertyChanged));

    /// <summary>
    /// If show connector of bridge, set to True
    /// </summary>
    public static readonly DependencyProperty ShowConnectorProperty =
        DependencyProperty.Register("ShowConnector", typeof(bool), typeof(ToothWorktypeViewControl), null);

    #endregion

    #region --------------------- Constructor & Destructor ------

    /// <summary>
    /// The default style must supply a template with a Grid named PART_Grid, otherwise _container
    /// stays null and draws add nothing.
    /// </summary>
    public ToothWorktypeViewControl() =>
        DefaultStyleKey = typeof(ToothWorktypeViewControl);

    /// <summary>
    /// On any exception, loading stops and is only logged, so Cache keeps whatever tags were
    /// finished before the failure.
    /// </summary>
    public static async Task InitCacheAsync()
    {
        try
        {
            var workTypeForToothViewFile =
                await LTSFile.TryGetFileFromPathAsync(
                    Legacy.PrependIfNotRooted("AppResources\\Theme\\Default\\Images\\WorkTypeForToothView\\WorkTypeView.xaml"));
            if (workTypeForToothViewFile != null)
            {
                var Xml = await DataStorage.ReadTextFileAsync(workTypeForToothViewFile);

                var tags = new Dictionary<string, List<string>>();
                var fileContents = new Dictionary<string, string>();

                foreach (var element in XDocument.Parse(Xml).Root.Elements())
                {
                    var key = string.Empty;

                    if (element != null)
                    {
                        var content = element.ToString();
                        // The key is read from the serialized element text, not from attributes.
                        // The token x:Key="NaturalCrown_21" splits on '=' to "NaturalCrown_21" and
                        // loses its quotes. First throws when no token matches, which ends the
                        // whole load through the catch.
                        var val = content?.Split(' ')?.First(s => s.Trim().StartsWith("x:Key="));
                        if (!string.IsNullOrEmpty(val))
                        {
                            key = val.Trim().Split('=')?[1].TrimEnd('\"').TrimStart('\"');
                            if (content != null)
                                fileContents[key] = content;
                            // A keyed element without a Tag attribute makes Value throw and ends
                            // loading. Tags are comma-separated, and surrounding spaces are
                            // trimmed.
                            foreach (var tag in element.Attribute("Tag").Value.Split(',').ToList())
                            {
                                var sortTag = tag.Trim().TrimEnd(',');
                                if (tags.Keys.Contains(sortTag))
                                {
                                    // The same key listed twice under one tag is stored only once.
                                    if (!tags[sortTag].Contains(key))
                                        tags[sortTag].Add(key);
                                }
                                else
                                    tags[sortTag] = [key];
                            }
                        }
                    }
                }

                foreach (var keyBlockPair in tags)
                {
                    // The order of the keys becomes the child order in the Grid, so keys that sort
                    // later are drawn on top of earlier ones.
                    keyBlockPair.Value.Sort(SortKeyListByLastCharacter);
                    var xamlStringBuilder = new StringBuilder();

                    // Each tag's elements are wrapped in one Grid declaring the XAML namespaces,
                    // so XamlReader.Load can parse the block on its own.
                    xamlStringBuilder.AppendLine(
                        "<Grid xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">");
                    foreach (var key in keyBlockPair.Value)
                        xamlStringBuilder.AppendLine(fileContents[key]);

                    xamlStringBuilder.AppendLine("</Grid>");
                    Cache[keyBlockPair.Key] = StringInterner.Instance.Intern(xamlStringBuilder.ToString());
                }
            }
        }
        catch (Exception e)
        {
            RunningLog.Instance.LogException(e);
        }
    }

    /// <summary>
    /// Comparison sorts null first, then by the final character alone. "Root_21" and "Crown_11"
    /// compare equal because both end in '1'. An empty string makes Last() throw.
    /// </summary>
    private static int SortKeyListByLastCharacter(string x, string y)
    {
        if (x == null)
        {
            if (y == null)
                return 0;
            return -1;
        }

        if (y == null)
            return 1;

        var aChar = x.Last();
        var bChar = y.Last();

        return aChar.CompareTo(bChar);
    }

    #endregion

    #region ---------------------- Methods ---------------------

    /// <summary>
    /// Also called directly after every SelectedTooth change, so it serves as the redraw entry
    /// point, with the tooth passed as the event sender.
    /// </summary>
    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        if (Template != null)
        {
            _container = GetTemplateChild(_contentPresenter) as Grid;
            if (_container != null && SelectedTooth != null)
                TWVC_UpdateView(SelectedTooth, EventArgs.Empty);
        }
    }
    #endregion

    #region -------------------------Properties----------------------

    public Tooth SelectedTooth
    {
        get => (Tooth)GetValue(SelectedToothProperty);
        set => SetValue(SelectedToothProperty, value);
    }

    public bool ShowConnector
    {
        get => (bool)GetValue(ShowConnectorProperty);
        set => SetValue(ShowConnectorProperty, value);
    }
    #endregion


    private static void onPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d as ToothWorktypeViewControl is { } control)
        {
            // Rewiring runs before drawing, so the new tooth is hooked before its first render.
            control.ApplyEvent(e);
            control.OnApplyTemplate();
        }
    }

    /// <summary>
    /// Removing a handler that was never added does nothing, so all three are detached from the old
    /// tooth. ShowConnector is read only here, so it must be set before SelectedTooth for the right
    /// event to be hooked.
    /// </summary>
    public void ApplyEvent(DependencyPropertyChangedEventArgs e)
    {
        if (e.OldValue is Tooth oldTooth)
        {
            oldTooth.ConnectorChanged -= ToothWorktypeViewControl_ConnectorChanged;
            if (oldTooth.Treatments != null)
                oldTooth.Treatments.CollectionChanged -= ToothWorktypeViewControl_CollectionChanged;
            oldTooth.UpdateView -= TWVC_UpdateView;
        }

        if (e.NewValue is not Tooth newTooth)
            return;

        _toothNumber = newTooth.Number;
        // A tooth gets either connector events or treatment-list events, never both; UpdateView is
        // always hooked.
        if (ShowConnector)
            newTooth.ConnectorChanged += ToothWorktypeViewControl_ConnectorChanged;
        else if (newTooth.Treatments != null)
            newTooth.Treatments.CollectionChanged += ToothWorktypeViewControl_CollectionChanged;
        newTooth.UpdateView += TWVC_UpdateView;
    }

    private void TWVC_UpdateView(object sender, EventArgs e)
    {
        try
        {
            // Treatments must be non-null even for connector drawing, otherwise nothing is
            // redrawn.
            if ((sender as Tooth)?.Treatments != null)
            {
                if (ShowConnector)
                    DrawConnector((Tooth)sender);
                else
                    DrawToothPath((sender as Tooth)?.Treatments);
            }
        }
        catch (Exception ex)
        {
            RunningLog.Instance.LogException(ex);
        }
    }

    #region Events

    private void ToothWorktypeViewControl_ConnectorChanged(object sender, EventArgs e)
    {
        try
        {
            var tooth = (Tooth)sender;
            DrawConnector(tooth);
        }
        catch (Exception ex)
        {
            RunningLog.Instance.LogException(ex);
        }
    }

    /// <summary>
    /// When the connector is unset or tooth is null, uiLayers stays empty and the container is
    /// simply cleared.
    /// </summary>
    private void DrawConnector(Tooth tooth)
    {
        var uiLayers = new Dictionary<int, UIElement>();

        if (tooth != null && tooth.IsConnectorSet)
        {
            // For tooth 23, number is 3 and 23 / 10 = 2 gives "2", so the key is Connector_23. For
            // tooth 46 the key is Connector_36, and quadrant 4 is mirrored later.
            var number = _toothNumber % 10;
            var relToothNr = _toothNumber / 10 <= 2 ? "2" : "3";

            var pathKey = $"Connector_{relToothNr}{number}";
            GetToothUIByWorktyp(1, pathKey, _toothNumber / 10, "Connector", tooth.ConnectorOpacity,
                tooth.ConnectorColor, uiLayers);
        }

        // Children are added in ascending layer number, so higher layers render above lower ones.
        _container?.Children.Clear();
        foreach (var ui in uiLayers.OrderBy(ui => ui.Key))
            _container?.Children.Add(ui.Value);

        _container?.InvalidateArrange();
    }

    private void ToothWorktypeViewControl_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        try
        {
            var treatments = (ObservableCollection<Treatment>)sender;
            // Only Add, Remove and Reset redraw; Replace and Move leave the current drawing
            // unchanged.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Reset:
                    DrawToothPath(treatments);
                    break;
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    break;
            }
        }
        catch (Exception ex)
        {
            RunningLog.Instance.LogException(ex);
        }
    }

    #endregion

    /// <summary>
    /// Starts from a natural root (layer 1, 50% opacity) and crown (layer 8, full opacity).
    /// Treatment layers with the same number go into the same dictionary slot through AddOrReplace.
    /// </summary>
    private void DrawToothPath(ObservableCollection<Treatment> treatments)
    {
        // SelectedTooth must be set, otherwise this throws; both callers catch and log the
        // exception.
        var tooth = SelectedTooth;

        var number = tooth.Number % 10;
        var relToothNr = tooth.Number / 10 <= 2 ? "2" : "3";

        var uiLayers = new Dictionary<int, UIElement>();

        var pathKey = $"NaturalRoot_{relToothNr}{number}";
        GetToothUIByWorktyp(1, pathKey, tooth.Number / 10, "DefaultRoot", 50, null, uiLayers);
        pathKey = $"NaturalCrown_{relToothNr}{number}";
        GetToothUIByWorktyp(8, pathKey, tooth.Number / 10, "DefaultCrown", 100, null, uiLayers);
        // Clears a tint left by an earlier draw, since only layerless work types set the
        // background below.
        if (_container != null)
            _container.Background = null;

        foreach (var treatment in treatments)
            if (treatment?.WorkType != null)
            {
                if (treatment.WorkType.Layers?.Count > 0)
                {
                    if (_container != null)
                    {
                        // Treatments are processed in list order, so a later treatment's layer
                        // with the same number takes the slot from an earlier one.
                        foreach (var layer in treatment.WorkType.Layers.OrderBy(l => l.Key))
                        {
                            // A dependent layer is drawn only if a boolean parameter with that
                            // short name exists and its DefaultValue is true; a missing parameter
                            // skips the layer.
                            if (!string.IsNullOrEmpty(layer.Value.DependenceBooleanFieldShortName))
                            {
                                var boolVal = treatment.BooleanParameters.FirstOrDefault(f => f.ShortName == layer.Value.DependenceBooleanFieldShortName)?.DefaultValue;
                                if (!(boolVal ?? false))
                                    continue;
                            }

                            pathKey =
                                $"{layer.Value.Name}_{relToothNr}{number}";
                            if (!string.IsNullOrEmpty(pathKey))
                            {
                                var fillColor = string.Empty;
                                // Gingiva keeps the color from its markup; other layers take the
                                // material color, and an empty value leaves the markup fill
                                // unchanged.
                                if (!layer.Value.Name.Equals("Gingiva"))
                                    fillColor = treatment.Material?.Color?.Value;
                                GetToothUIByWorktyp(layer.Key, pathKey, tooth.Number / 10, layer.Key.ToString(),
                                    layer.Value.Opacity, fillColor, uiLayers);
                            }
                        }
                    }
                }
                else if (_container != null)
                {
                    // A work type without layers tints the whole container instead. When several
                    // such treatments exist, the last one wins. A color that fails to parse gives
                    // the default Color value.
                    _container.Background = new SolidColorBrush() { Color = treatment.WorkType.Color.Value.ToColor().GetValueOrDefault() };
                }
            }

        _container?.Children.Clear();
        foreach (var ui in uiLayers.OrderBy(ui => ui.Key))
            _container?.Children.Add(ui.Value);

        _container?.InvalidateArrange();
    }

    /// <summary>
    /// Adds nothing when pathKey is in neither Cache nor Resources, so the slot keeps any element
    /// already placed there. Exceptions are only logged.
    /// </summary>
    private static void GetToothUIByWorktyp(int layerNumber, string pathKey, int quadrant, string name,
        double opacity, string? fillColor,
        Dictionary<int, UIElement> uiLayers)
    {
        try
        {
            var appTheme = Themer.Instance.GetAppTheme();

            if (Cache != null && Cache.Keys.Contains(pathKey))
            {
                // Each call parses the markup again, so every tooth gets its own element
                // instances.
                if (XamlReader.Load(Cache[pathKey].ToString()) is Grid grid)
                {
                    // Set theme for XAML nodes
                    grid.RequestedTheme = appTheme;

                    if (!string.IsNullOrEmpty(name))
                        grid.Name = name;

                    foreach (var child in grid.Children)
                        if (child is Path path)
                        {
                            // Every Path in the grid gets the same name, pathKey.
                            path.Name = pathKey;

                            if (!string.IsNullOrEmpty(fillColor))
                            {
                                var b = new SolidColorBrush();
                                b.Color = fillColor.ToColor().GetValueOrDefault();
                                path.Fill = b;
                            }

                            // The dark-theme inversion keeps the channel spread but flips
                            // lightness. For (200,100,50), min is 50 and max is 200, giving
                            // (205,105,55). White becomes black and gray 100 becomes 155. Results
                            // stay between 255-max and 255-min, so the byte casts cannot wrap.
                            if (appTheme == ElementTheme.Dark && path.Fill != null)
                            {
                                if (path.Fill is SolidColorBrush fillBrush)
                                {
                                    Color color = fillBrush.Color;

                                    int min = Math.Min(color.R, Math.Min(color.G, color.B));
                                    int max = Math.Max(color.R, Math.Max(color.G, color.B));

                                    path.Fill = new SolidColorBrush(Windows.UI.Color.FromArgb(
                                        color.A,
                                        (byte)(255 - max + (color.R - min)),
                                        (byte)(255 - max + (color.G - min)),
                                        (byte)(255 - max + (color.B - min))));
                                }
                            }

                            // The same lightness inversion is applied to the stroke brush.
                            if (appTheme == ElementTheme.Dark && path.Stroke != null)
                            {
                                if (path.Stroke is SolidColorBrush strokeBrush)
                                {
                                    Color color = strokeBrush.Color;

                                    int min = Math.Min(color.R, Math.Min(color.G, color.B));
                                    int max = Math.Max(color.R, Math.Max(color.G, color.B));

                                    path.Stroke = new SolidColorBrush(Windows.UI.Color.FromArgb(
                                        color.A,
                                        (byte)(255 - max + (color.R - min)),
                                        (byte)(255 - max + (color.G - min)),
                                        (byte)(255 - max + (color.B - min))));
                                }
                            }

                            // Opacity is given in percent, so 50 becomes 0.5 on the final fill
                            // brush, after any recoloring.
                            if (path.Fill != null)
                                path.Fill.Opacity = opacity / 100.0;
                        }

                    // Quadrant 1 is flipped horizontally, 3 vertically and 4 both ways, all around
                    // the center; 2 and any other value keep the markup orientation.
                    switch (quadrant)
                    {
                        case 1:
                            grid.RenderTransformOrigin = new Windows.Foundation.Point(0.5, 0.5);
                            grid.RenderTransform = new CompositeTransform { ScaleX = -1 };
                            break;
                        case 3:
                            grid.RenderTransformOrigin = new Windows.Foundation.Point(0.5, 0.5);
                            grid.RenderTransform = new CompositeTransform { ScaleY = -1 };
                            break;
                        case 4:
                            grid.RenderTransformOrigin = new Windows.Foundation.Point(0.5, 0.5);
                            grid.RenderTransform = new CompositeTransform { ScaleY = -1, ScaleX = -1 };
                            break;
                    }

                    uiLayers.AddOrReplace(layerNumber, grid);
                }
            }
            else if (!string.IsNullOrWhiteSpace(Dental.Utils.Resources.GetResource(pathKey)))
            {
                var imagex = new ImageLoader();
                // Unlike cached grids, which use the layer name, the image is named by its layer
                // number.
                imagex.Name = layerNumber.ToString();
                imagex.Source = Dental.Utils.Resources.GetResource(pathKey);

                // Set theme for XAML
                imagex.RequestedTheme = appTheme;

                // Fallback images are only flipped horizontally, for quadrants 1 and 4; they are
                // never flipped vertically.
                if (quadrant is 1 or 4)
                {
                    imagex.RenderTransformOrigin = new Windows.Foundation.Point(0.5, 0.5);
                    imagex.RenderTransform = new ScaleTransform { ScaleX = -1 };
                }

                uiLayers.AddOrReplace(layerNumber, imagex);
            }
        }
        catch (Exception ex)
        {
            RunningLog.Instance.LogException(ex);
        }
    }
}
