/*
 * Resolves an image source string and shows it inside PartBorder as a decoded bitmap, a parsed
 * XAML element, or a rescaled copy of a named vector Path. It can also render the result once into
 * a SoftwareBitmapSource that other controls with the same key reuse. InitCacheAsync must run
 * first: it fills the static caches from the color theme folder and then the default folder, and
 * loads the named paths. Setting Source runs Set and then LoadImage, which picks a route from the
 * form of the string. Slow work runs as jobs on the shared static Queue, and UI changes are
 * collected in PendingActions and flushed when the last queued job finalizes. Rasterization holds
 * one completion source per key so that later requests wait for the first render, and Clear resets
 * those entries and disposes the bitmaps.
 */
using CommunityToolkit.WinUI;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.Dispatching;
using Dental.Utils.Core.IO;
using Dental.Utils.Graphics;
using Dental.Utils.MVVM;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Nito.AsyncEx;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using Path = Microsoft.UI.Xaml.Shapes.Path;

namespace Dental.Utils.Controls;

public partial class ImageLoader : UserControl
{
    /// <summary>
    /// Shared by every instance. Each job receives an isLastOne flag and passes it to
    /// PendingActions.FinalizeAsync in a finally block, so collected UI work is flushed after the
    /// final job even when a job throws.
    /// </summary>
    private static readonly UnsafeAsyncTaskDispatcher Queue = new();                                                                                               // Queue for image parsing.
    /// <summary>
    /// Queued jobs never touch PartBorder directly. They add closures here, and those closures run
    /// when a finalize call flushes them, so all visual changes go through this one collection.
    /// </summary>
    private static readonly PendingActions PendingActions = new();                                                                                                 // Pending actions to execute on dispatcher thread when the queue is finalized.
    /// <summary>
    /// Keys are lowercased "images/..." paths produced by FormatPath. Values are the XAML text for
    /// .xaml files and the LTSFile handle for every other file, which are the two shapes
    /// AttachImage accepts.
    /// </summary>
    private static readonly ConcurrentDictionary<string, object> StaticCache = new();                                                                              // Static cache for the default images.
    /// <summary>
    /// Keyed by the lowercased source string. Every request for the same source shares the stored
    /// task. A task that yields null is removed in LoadImage, so a later request tries the lookup
    /// again.
    /// </summary>
    private static readonly ConcurrentDictionary<string, Task<object>> DynamicCache = new();                                                                       // Additional static cache for dynamic images.
    /// <summary>
    /// Keys are lower-invariant names from Paths.xaml. These Path instances are never placed in the
    /// UI; MakePathCopy and GetPathGeometry build new geometry from them.
    /// </summary>
    private static readonly ConcurrentDictionary<string, Path> Paths = new();                                                                                      // Loaded path from the paths.xaml file.
    /// <summary>
    /// Whether the value comes from a binding or from the CLR setter, the change reaches the Source
    /// setter and therefore Set, so every change starts a load.
    /// </summary>
    public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(string), typeof(ImageLoader), new PropertyMetadata(null, (d, e) => { if (d is ImageLoader obj) obj.Source = e.NewValue as string; }));
    /// <summary>
    /// A bound Windows.UI.Color is wrapped in a SolidColorBrush. Any other value that is not a
    /// Brush becomes null, which the PathColor setter replaces with a transparent brush.
    /// </summary>
    public static readonly DependencyProperty PathColorProperty = DependencyProperty.Register("PathColor", typeof(Brush), typeof(ImageLoader), new PropertyMetadata(null, (d, e) => { if (d is ImageLoader obj) obj.PathColor = e.NewValue is Windows.UI.Color color ? new SolidColorBrush(color) : e.NewValue as Brush; }));
    public static readonly DependencyProperty UseAdditionalPropertiesProperty = DependencyProperty.Register("UseAdditionalProperties", typeof(bool), typeof(ImageLoader), new PropertyMetadata(false, static (d, e) => { if (d is ImageLoader obj) obj.UseAdditionalProperties = (bool)e.NewValue; }));
    public static readonly DependencyProperty DisplayOptimizationProperty = DependencyProperty.Register("DisplayOptimization", typeof(bool), typeof(ImageLoader), new PropertyMetadata(false, static (d, e) => { if (d is ImageLoader obj) obj.DisplayOptimization = (bool)e.NewValue; }));
    /// <summary>
    /// The value is stored only. It is read when a load begins, so it has to be set before Source
    /// to affect that load.
    /// </summary>
    public static readonly DependencyProperty RasterizeAsProperty = DependencyProperty.Register("RasterizeAs", typeof(string), typeof(ImageLoader), new PropertyMetadata(null, (d, e) => { if (d is ImageLoader obj) obj.RasterizeAs = e.NewValue as string; }));
    /// <summary>
    /// Keys are RasterizeAs followed by the source string. An entry is created before loading
    /// starts and completes with the rendered bitmap, or with null when rendering fails, the entry
    /// is released, or Clear runs.
    /// </summary>
    private static readonly ConcurrentDictionary<string, TaskCompletionSource<SoftwareBitmapSource>> Rasterization = new();                                        // Keeps the same image from being loaded multiple times.
    /// <summary>
    /// Every SoftwareBitmap created in RasterizeNoWait is added here and stays alive until Clear
    /// disposes it.
    /// </summary>
    private static readonly ConcurrentBag<SoftwareBitmap> Disposals = [];                                                                                          // Bitmaps disposed on clearing, so none leak.
    /// <summary>
    /// Search order for FindImageAsync: the color theme folder first, then the default folder. It
    /// stays null until InitCacheAsync has run.
    /// </summary>
    private static LTSFolder[] _folderList;
    /// <summary>
    /// Paths that UpdateChildren recolors with PathColor. This list is filled by ParseXAML,
    /// MakePathCopy and the UseAdditionalProperties setter.
    /// </summary>
    private readonly List<Path> _childElements = [];
    /// <summary>
    /// An element that has been built but not placed in PartBorder. RasterizeNoWait renders it off
    /// screen and shows the bitmap instead.
    /// </summary>
    private FrameworkElement _rasterize = null;
    /// <summary>
    /// Queued jobs read this when they run, not when they are queued, so a control that was
    /// unloaded in the meantime skips its work. It starts as true unless DisplayOptimization is
    /// turned on.
    /// </summary>
    private bool _active = true;

    public ImageLoader()
    {
        InitializeComponent();
    }

    #region Properties
    /// <summary>
    /// Gets or sets a string that describes the path of the image that will be loaded into this control.
    /// </summary>
    public string Source
    {
        get => (string)GetValue(SourceProperty);
        set
        {
            SetValue(SourceProperty, value);
            // Set resolves an "@" indirection and lowercases the result before loading.
            Set();
        }
    }

    /// <summary>
    /// Gets or sets the brush that will be applied to all the path fill properties, overriding their values. This is a designed property.
    /// </summary>
    public Brush PathColor
    {
        get => GetValue(PathColorProperty) is not Brush brush ? new SolidColorBrush(Windows.UI.Color.FromArgb(0, 0, 0, 0)) : brush; // Force non-null brush to be able to add Paths at runtime.
        set
        {
            SetValue(PathColorProperty, value ?? new SolidColorBrush(Windows.UI.Color.FromArgb(0, 0, 0, 0)));                           // Force non-null brush to be able to add Paths at runtime.
            // Update recolors the tracked paths only when UseAdditionalProperties is true.
            Update();
        }
    }

    /// <summary>
    /// Gets or sets a boolean indicating whether the <see cref="PathColor"/> should be applied to the paths of the loaded image.
    /// </summary>
    public bool UseAdditionalProperties
    {
        get => (bool)GetValue(UseAdditionalPropertiesProperty);
        set
        {
            bool oldValue = UseAdditionalProperties;

            SetValue(UseAdditionalPropertiesProperty, value);

            // When the flag turns on and no paths are tracked yet, the Path descendants already
            // inside PartBorder are collected, so later PathColor changes can reach content that
            // was loaded before the flag was set.
            if (!oldValue && value && _childElements.Count == 0)
            {
                _childElements.Clear();
                _childElements.AddRange(PartBorder.FindChildren().OfType<Path>());
            }

            Update();
        }
    }

    /// <summary>
    /// Gets or sets a boolean that determines whether images are only loaded while the control is loaded.
    /// </summary>
    public bool DisplayOptimization
    {
        get => (bool)GetValue(DisplayOptimizationProperty);
        set
        {
            SetValue(DisplayOptimizationProperty, value);

            // Turning this on switches the control to load-only-while-loaded mode: _active stays
            // false until Loaded, and Unloaded sets it back to false.
            if (value)
            {
                _active = false;
                Loaded += OnLoaded;
                Unloaded += OnUnloaded;
            }
        }
    }

    /// <summary>
    /// Gets or sets the key under which to store the picture. If specified, the <see cref="Image"/> will have a second rasterized version with the sizes specified as optimization.
    /// </summary>
    public string RasterizeAs
    {
        get => GetValue(RasterizeAsProperty) as string;
        // Setting this does not trigger a reload.
        set => SetValue(RasterizeAsProperty, value);
    }
    #endregion

    #region Events
    /// <summary>
    /// Handles the loading of the <see cref="ImageLoader"/> instance; note that we're ignoring passed parameters and consume the event, because we don't care;
    /// this event is only needed for cache dependent scenarios, because during loading these can contain invalid data.
    /// </summary>
    /// <param name="sender">The <see cref="object"/> instance that is invoking the event handler.</param>
    /// <param name="e">Provides data for the event.</param>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Loads that arrived while the control was inactive were skipped, so the current Source is
        // loaded again now.
        _active = true;
        Set();
    }

    /// <summary>
    /// Handles the unloading of the <see cref="ImageLoader"/> instance; note that we're ignoring passed parameters and consume the event, because we don't care;
    /// this event is only needed for cache dependent scenarios, because during loading these can contain invalid data.
    /// </summary>
    /// <param name="sender">The <see cref="object"/> instance that is invoking the event handler.</param>
    /// <param name="e">Provides data for the event.</param>
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        // Content that is already attached stays. Only jobs that run later see the control as
        // inactive and skip their work.
        _active = false;
    }
    #endregion

    #region Helpers
    /// <summary>
    /// Loads the image and starts the load process.
    /// </summary>
    private void Set()
    {
        string resource = Source;

        // A value such as "@Logo" is looked up with Resources.GetResource("Logo"), and the
        // returned string becomes the actual source.
        if (!string.IsNullOrWhiteSpace(resource) && resource.StartsWith("@")) // We got the resource from a control instead of a static resource.
        {
            resource = resource.Substring(1);
            resource = Dental.Utils.Resources.GetResource(resource);
        }

        // Lowercasing makes the source match the lowercase keys in StaticCache and DynamicCache. A
        // null resource passes through as null and LoadImage returns early.
        LoadImage(resource?.ToLower());
    }

    private void Update()
    {
        if (!UseAdditionalProperties)
        {
            return;
        }

        UpdateChildren();
    }
    #endregion

    #region Static Load
    public static async Task InitCacheAsync()
    {
        // Both folders are resolved against the app folder when they are not rooted. The theme
        // segment comes from the current app theme.
        string globalPath = Legacy.PrependIfNotRooted("AppResources\\Theme\\Default\\Images");
        string colorThemePath = Legacy.PrependIfNotRooted($@"AppResources\Theme\{Themer.Instance.GetAppTheme()}\Images");
        LTSFolder defaultThemeFolder = await LTSFolder.GetFolderFromPathAsync(globalPath);
        LTSFolder colorThemeFolder = await LTSFolder.GetFolderFromPathAsync(colorThemePath);

        // Define order of importance, i.e. files in [colorThemePath] take precedence over files in [globalPath]
        _folderList = [colorThemeFolder, defaultThemeFolder];

        // Both caches are emptied before refilling, so a repeated call does not keep entries from
        // an earlier scan.
        DynamicCache.Clear();
        StaticCache.Clear();

        // The merged dictionary already prefers color theme files over default files that have the
        // same key.
        foreach (KeyValuePair<string, object> kvp in await BuildCacheAsync(defaultThemeFolder, colorThemeFolder))                               // Load both color theme and default theme cache
        {
            if (kvp.Value is not null)                                                                                                          // Prevent concurrency issues
            {
                StaticCache.TryAdd(kvp.Key, kvp.Value);
            }
        }

        // Named paths are reloaded, and only from Paths.xaml in the default theme folder.
        Paths.Clear();

        LTSFile pathFile = await defaultThemeFolder.TryGetFileAsync("Paths.xaml");

        if (pathFile is not null)
        {
            // Relative commands in every Path Data attribute are rewritten as absolute ones before
            // XamlReader parses the text.
            string content = ToAbsolutePath(await DataStorage.ReadTextFileAsync(pathFile, true, false, UnicodeEncoding.Utf8));

            // XamlReader.Load creates UI objects, so it runs through RunInUIAsync on the UI
            // thread.
            await AsyncTasks.RunInUIAsync(() =>
            {
                ResourceDictionary resources = XamlReader.Load(content) as ResourceDictionary;

                foreach (KeyValuePair<object, object> kvp in resources)
                {
                    // Entries whose key is not a non-blank string, or whose value is not a Path,
                    // are skipped. Keys are lowercased to match the lowercased lookups in
                    // LoadImage and GetPathGeometry.
                    if (kvp.Key is string key && !string.IsNullOrWhiteSpace(key) && kvp.Value is Path path)
                    {
                        Paths.TryAdd(key.ToLowerInvariant(), path);
                    }
                }

                return;
            });
        }
    }

    /// <summary>
    /// Build the cache of the default theme and the color theme.
    /// </summary>
    /// <param name="defaultThemeFolder">Folder of the default theme.</param>
    /// <param name="colorThemeFolder">Folder of the color theme.</param>
    /// <returns><see cref="Task"/> managing the action.</returns>
    private static async Task<Dictionary<string, object>> BuildCacheAsync(LTSFolder defaultThemeFolder, LTSFolder colorThemeFolder)
    {
        // Both folder trees are scanned concurrently and awaited together.
        Task<Dictionary<string, object>> globalTask = BuildCacheAsync(defaultThemeFolder);
        Task<Dictionary<string, object>> themeTask = BuildCacheAsync(colorThemeFolder);

        Dictionary<string, object>[] tasks = await Extensions.WhenAllNonNull<Dictionary<string, object>>([globalTask, themeTask]);

        // The color theme entries (the second task) come first in the concatenation, and GroupBy
        // keeps encounter order, so First picks the color theme value. For example,
        // "images/logo.png" found in both folders maps to the color theme file.
        return tasks[1].Concat(tasks[0])
                     .GroupBy(x => x.Key, x => x.Value)
                     .ToDictionary(g => g.Key, g => g.First());                                                                                 // Prefer color theme over default theme setting
    }

    /// <summary>
    /// Find the image file in the app content folder.
    /// </summary>
    /// <param name="keyword">Keyword to find.</param>
    /// <returns><see cref="object"/> describing the content.</returns>
    private async Task<object> FindImageAsync(string keyword)
    {
        // A null or empty keyword yields null, and LoadImage treats that as a failed load.
        if (string.IsNullOrEmpty(keyword))
        {
            return null;
        }

        // _folderList is only set by InitCacheAsync, so a lookup before that call logs and returns
        // null.
        if (_folderList is null)
        {
            // [SEVERE] This should never happen, as the folder list is initialized at startup. If this happens, we have a major issue.
            RunningLog.Instance.LogStacktrace($"{nameof(ImageLoader)}.{nameof(FindImageAsync)} *** SEVERE *** Uninitizalized folder structure '{keyword}'");
            return null;
        }

        foreach (LTSFolder folder in _folderList)
        {
            // The first seven characters, the length of "Images/", are cut off. For example,
            // "images/icons/a.png" becomes "icons/a.png", which is then looked up relative to each
            // theme folder in turn.
            string relativePath = keyword.Remove(0, "Images/".Length);              // Generalize relativePath. For projects this will be "Images/myImage.png". For packages this will be "Dental.Utils/Images/myImage.png".
            LTSFile file = await folder.TryGetFileAsync(relativePath);

            if (file is not null)
            {
                // The result has the same shape as the StaticCache values: raw text for .xaml
                // files and the file handle for everything else. The first folder that holds the
                // file wins.
                return keyword.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase) ? await DataStorage.ReadAsTextRawAsync(file, UnicodeEncoding.Utf8) : file;
            }
        }

        // Dont crash, just add the failed image. If this happens, we're missing files.
        RunningLog.Instance.LogStacktrace($"{nameof(ImageLoader)}.{nameof(FindImageAsync)} *** SEVERE *** Missed file '{keyword}'");
        // A placeholder is queued for this control. Returning null makes LoadImage remove the
        // DynamicCache entry, so a later load searches again.
        DefaultImage("MissingImage: " + keyword);

        return null;
    }

    /// <summary>
    /// Build the cache.
    /// </summary>
    /// <param name="source">Source to load.</param>
    /// <param name="data">Dictionary to write to - this can be used to merge caches.</param>
    /// <returns><see cref="Task"/> managing the action.</returns>
    private static async Task<Dictionary<string, object>> BuildCacheAsync(LTSFolder source, Dictionary<string, object> data = null)
    {
        // Recursive calls pass the same dictionary, so one result holds every file under the root.
        // A later file with the same key overwrites an earlier one.
        Dictionary<string, object> result = data ?? [];
        List<LTSFile> files = await source.GetFilesAsync();

        foreach (LTSFile file in files)
        {
            string path = file.Path;

            if (!path.EndsWith("ImagePaths.xaml", StringComparison.OrdinalIgnoreCase))  // Old file that should not be loaded, so skip it
            {
                try
                {
                    // XAML is read into text now. Other files are kept as handles and decoded only
                    // when attached.
                    if (path.ToLower().EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                    {
                        result[FormatPath(path)] = await DataStorage.ReadTextFileAsync(path, true, false, UnicodeEncoding.Utf8);
                    }
                    else
                    {
                        result[FormatPath(path)] = file;
                    }
                }
                catch
                {
                    // A file that fails to read or to format is logged and skipped, and the scan
                    // continues.
                    RunningLog.Instance.WriteLine("{0}.{1} *** SEVERE *** Failed to load file '{2}'", nameof(ImageLoader), nameof(BuildCacheAsync), path);
                }
            }
        }

        List<LTSFolder> folders = await source.GetFoldersAsync();

        // Each subfolder is scanned into the same dictionary. Because FormatPath keeps everything
        // after "Images/", keys keep the subfolder part, such as "images/icons/a.png".
        foreach (LTSFolder sub in folders)
        {
            try
            {
                LTSFolder target = await source.GetFolderAsync(sub.Name);

                await BuildCacheAsync(sub, result);
            }
            catch
            {
                // A failing subfolder is logged and skipped, and its siblings are still scanned.
                RunningLog.Instance.WriteLine("{0}.{1} *** SEVERE *** Failed to process folder '{2}'", nameof(ImageLoader), nameof(BuildCacheAsync), sub.Path);
            }
        }

        return result;
    }

    /// <summary>
    /// Loads the background images into static cache on a first-come basis.
    /// </summary>
    /// <param name="source">Source instance to load.</param>
    private void LoadImage(string source)
    {
        // The border stays hidden until one of the routes below attaches content. An empty source
        // or an inactive control leaves it collapsed.
        PartBorder.Visibility = Visibility.Collapsed;

        // Filter according to performance considerations.
        if (string.IsNullOrWhiteSpace(source)) // Prevent heavy loading of borderless images.
        {
            return;
        }

        if (!_active) // Prevent multiple image downloads when overlapping pages.
        {
            return;
        }

        // Without RasterizeAs the key stays null or empty and no rasterization happens. With
        // RasterizeAs "Small" and source "images/a.png", the key is "Smallimages/a.png".
        string key = RasterizeAs;

        if (!string.IsNullOrEmpty(key))
        {
            key += source;
        }

        try
        {
            // A rasterization of the same key already under way is awaited instead of starting another.
            if (!string.IsNullOrEmpty(key) && Rasterization.TryGetValue(key, out TaskCompletionSource<SoftwareBitmapSource> @lock))
            {
                // The queued job waits for the first render of this key. A null result means the
                // render failed or was released or cleared, and nothing is attached.
                Queue.Add(async (isLastOne, isLastInstanceOf) =>
                {
                    try
                    {
                        if (_active)
                        {
                            SoftwareBitmapSource image = await @lock.Task;

                            if (image is not null)
                            {
                                PendingActions.Add(() => AttachImage(image, key));
                            }
                        }
                    }
                    finally
                    {
                        // Runs in finally so the pending actions are flushed even when the await
                        // throws.
                        await PendingActions.FinalizeAsync(isLastOne);
                    }
                });
            }
            else if (source.StartsWith(System.IO.Path.VolumeSeparatorChar))
            {
                if (Paths.TryGetValue(source[1..].ToLowerInvariant(), out Path path))
                {
                    // The copy is built synchronously on the calling thread, with no queued job.
                    MakePathCopy(path, key);
                }
                else
                {
                    DefaultImage("MissingImage: " + source[1..]);
                }
            }
            else if (Legacy.IsPathRooted(source))                                                       // true for example: C:\xxx\Dental.Management\bin\x64\Debug\net8.0-windows10.0.26100.0\AppResources\Theme\Default\Images\AppAdmin.PNG
            {
                Queue.Add(async (isLastOne, isLastInstanceOf) =>
                {
                    try
                    {
                        if (_active)
                        {
                            LTSFile file = await LTSFile.TryGetFileFromPathAsync(source);

                            if (file is not null)
                            {
                                // The empty key means this content is never rasterized.
                                PendingActions.Add(() => AttachImage(file, string.Empty));
                            }
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        await PendingActions.FinalizeAsync(isLastOne);
                    }
                });
            }
            else                                                                                        // true for example: `/Images/AppAdmin.PNG`
            {
                // The entry is registered before any asynchronous work, so other controls that
                // load the same key afterwards take the first route and wait instead of loading
                // again.
                AddRasterizationEntry(key);

                // On a cache hit no job is queued. AttachImage runs before RasterizeNoWait because
                // AttachImage, through ParseXAML, sets _rasterize, which the render reads.
                if (StaticCache.TryGetValue(source, out object cached))
                {
                    PendingActions.Add(() =>
                    {
                        AttachImage(cached, key);
                        RasterizeNoWait(key);
                    });
                    // No queued job will supply an isLastOne flag for this closure, so the pending
                    // actions are flushed here through FinalizeNoWait.
                    PendingActions.FinalizeNoWait();
                }
                else
                {
                    Queue.Add(async (isLastOne, isLastInstanceOf) =>
                    {
                        try
                        {
                            // With a rasterization key the lookup proceeds even while the control
                            // is inactive, so controls waiting on that key still receive a result.
                            if (_active || !string.IsNullOrEmpty(key))
                            {
                                // AsyncLazy wraps FindImageAsync, and the stored task is shared by
                                // every request for this source.
                                Task<object> task = DynamicCache.GetOrAdd(source, _ => new AsyncLazy<object>(() => FindImageAsync(source)).Task);

                                if (task is null)
                                {
                                    RunningLog.Instance.WriteLine("{0}.{1} *** SEVERE *** Could not find image file '{2}'", nameof(ImageLoader), nameof(LoadImage), source);
                                }
                                else
                                {
                                    object o = await task;

                                    // On failure the cached task is removed, so the next request
                                    // retries. The rasterization entry is released so that waiting
                                    // controls complete with null.
                                    if (o is null)
                                    {
                                        RunningLog.Instance.WriteLine("{0}.{1} *** SEVERE *** Could not load image file '{2}'", nameof(ImageLoader), nameof(LoadImage), source);
                                        DynamicCache.TryRemove(source, out _);
                                        ReleaseRasterization(key);
                                    }
                                    else
                                    {
                                        PendingActions.Add(() =>
                                        {
                                            AttachImage(o, key);
                                            RasterizeNoWait(key);
                                        });
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // The second argument tells FinalizeAsync whether a rasterization key
                            // is involved in this load.
                            await PendingActions.FinalizeAsync(isLastOne, !string.IsNullOrEmpty(key));
                        }
                    });
                }
            }
        }
        catch (Exception ex)
        {
            // Exceptions thrown while choosing a route replace the content with a placeholder
            // whose tooltip shows the exception message.
            DefaultImage("ExceptionMessage: " + ex.Message);
        }
    }

    /// <summary>
    /// Builds a 256 by 256 canvas holding a new Path whose geometry copies the named one, centered
    /// and uniformly scaled to fit. The canvas is shown directly or handed to RasterizeNoWait.
    /// </summary>
    private void MakePathCopy(Path path, string key)
    {
        SolidColorBrush strokeBrush = new(Windows.UI.Color.FromArgb(0, 0, 0, 0));

        Canvas canvas = new Canvas
        {
            Width = 256,
            Height = 256,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center
        };

        // Get the current path geometry
        if (path.Data is not PathGeometry pathGeometry)
        {
            return;
        }

        // Add entry here, instead of the TryGet to fix issues with late and early calls by the queue.
        AddRasterizationEntry(key);

        // Example: bounds from (0,0) to (64,32) give a center of (32,16), scaleX 4 and scaleY 8.
        // The smaller factor, 4, keeps the aspect ratio and makes the wider side exactly 256.
        Rect bounds = path.Data.Bounds;
        double centerX = (bounds.Left + bounds.Right) / 2;
        double centerY = (bounds.Top + bounds.Bottom) / 2;
        double scaleX = 256d / bounds.Width;
        double scaleY = 256d / bounds.Height;      // Get the bounds of the path and scale to fit 256x256

        double scale = Math.Min(scaleX, scaleY);

        // A separate geometry is built, so the new Path does not hold the instance owned by the
        // Paths entry.
        PathGeometry duplicateGeometry = MakePathGeometryCopy(pathGeometry);

        // Copy most propeties, because lack of a Copy method.
        Path p = new()
        {
            Clip = path.Clip,
            Data = duplicateGeometry,
            Language = path.Language,
            Margin = path.Margin,
            Opacity = path.Opacity,
            Projection = path.Projection,
            Stretch = path.Stretch,
            Style = path.Style,
            Tag = path.Tag,
            Transitions = path.Transitions,
            FlowDirection = path.FlowDirection,
            RenderTransform = path.RenderTransform,
            StrokeThickness = path.StrokeThickness,
            RenderTransformOrigin = path.RenderTransformOrigin,
            StrokeDashCap = path.StrokeDashCap,
            StrokeDashOffset = path.StrokeDashOffset,
            StrokeLineJoin = path.StrokeLineJoin,
            StrokeMiterLimit = path.StrokeMiterLimit,
            StrokeEndLineCap = path.StrokeEndLineCap,
            StrokeStartLineCap = path.StrokeStartLineCap,
            Transform3D = path.Transform3D,
            HorizontalAlignment = path.HorizontalAlignment,
            VerticalAlignment = path.VerticalAlignment,
            FocusVisualMargin = path.FocusVisualMargin,
            Visibility = Visibility.Visible
        };

        // Copy Collections, can give foreach boundaries, because the default properties won't be null.
        foreach (double dash in path.StrokeDashArray)
        {
            p.StrokeDashArray.Add(dash);
        }

        foreach (XamlLight light in path.Lights)
        {
            p.Lights.Add(light);
        }

        foreach (var trigger in path.Triggers)
        {
            p.Triggers.Add(trigger);
        }

        // Manipulate transform
        var transformGroup = new TransformGroup();
        if (path.RenderTransform is not null)
        {
            transformGroup.Children.Add(path.RenderTransform);
        }
        transformGroup.Children.Add(new TranslateTransform { X = -centerX + 128, Y = -centerY + 128 }); // Center and shift
        transformGroup.Children.Add(new ScaleTransform { CenterX = 128, CenterY = 128, ScaleX = scale, ScaleY = scale }); // Scale from center

        // Set new transform to the path
        p.RenderTransform = transformGroup;
        // Stretch None leaves sizing to the transform alone. The fill takes PathColor and the
        // stroke is transparent.
        p.Stretch = Stretch.None;
        p.HorizontalAlignment = HorizontalAlignment.Center;
        p.VerticalAlignment = VerticalAlignment.Center;
        p.Fill = PathColor;
        p.Stroke = strokeBrush;

        canvas.Children.Add(p);
        canvas.InvalidateArrange();

        // Only this copy is tracked, so later PathColor changes recolor it through UpdateChildren.
        _childElements.Clear();
        _childElements.Add(p);

        // With a key the canvas is not shown. RasterizeNoWait renders it and places the resulting
        // Image in PartBorder.
        if (!string.IsNullOrEmpty(key))
        {
            _rasterize = canvas;
            RasterizeNoWait(key);
        }
        else
        {
            PartBorder.Child = canvas;
            PartBorder.InvalidateArrange();
            PartBorder.Visibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// Rebuilds the figures segment by segment for seven segment types, using independent type
    /// tests. A segment of any other type is not copied. Poly segments get their Points assigned
    /// from the source segment.
    /// </summary>
    private static PathGeometry MakePathGeometryCopy(PathGeometry data)
    {
        var copy = new PathGeometry
        {
            FillRule = data.FillRule,
            Transform = data.Transform
        };

        foreach (PathFigure figure in data.Figures)
        {
            var newFigure = new PathFigure
            {
                StartPoint = figure.StartPoint
            };

            foreach (PathSegment segment in figure.Segments)
            {
                if (segment is ArcSegment arcSegment)
                {
                    newFigure.Segments.Add(new ArcSegment
                    {
                        IsLargeArc = arcSegment.IsLargeArc,
                        Point = arcSegment.Point,
                        RotationAngle = arcSegment.RotationAngle,
                        Size = arcSegment.Size,
                        SweepDirection = arcSegment.SweepDirection
                    });
                }

                if (segment is BezierSegment bezierSegment)
                {
                    newFigure.Segments.Add(new BezierSegment
                    {
                        Point1 = bezierSegment.Point1,
                        Point2 = bezierSegment.Point2,
                        Point3 = bezierSegment.Point3
                    });
                }

                if (segment is LineSegment lineSegment)
                {
                    newFigure.Segments.Add(new LineSegment
                    {
                        Point = lineSegment.Point
                    });
                }

                if (segment is PolyBezierSegment polyBezierSegment)
                {
                    newFigure.Segments.Add(new PolyBezierSegment
                    {
                        Points = polyBezierSegment.Points
                    });
                }

                if (segment is PolyLineSegment polyLineSegment)
                {
                    newFigure.Segments.Add(new PolyLineSegment
                    {
                        Points = polyLineSegment.Points
                    });
                }

                if (segment is QuadraticBezierSegment quadraticBezierSegment)
                {
                    newFigure.Segments.Add(new QuadraticBezierSegment
                    {
                        Point1 = quadraticBezierSegment.Point1,
                        Point2 = quadraticBezierSegment.Point2
                    });
                }

                if (segment is PolyQuadraticBezierSegment polyQuadraticBezierSegment)
                {
                    newFigure.Segments.Add(new PolyQuadraticBezierSegment
                    {
                        Points = polyQuadraticBezierSegment.Points
                    });
                }
            }

            // Open or closed and filled flags are copied after the segments, per figure.
            newFigure.IsClosed = figure.IsClosed;
            newFigure.IsFilled = figure.IsFilled;

            copy.Figures.Add(newFigure);
        }

        return copy;
    }

    /// <summary>
    /// Use a default image instead of the missing image.
    /// </summary>
    /// <param name="messageShown">Message to show on hover.</param>
    private void DefaultImage(string messageShown)
    {
        // The placeholder, an "X" scaled by a Viewbox with the message as its tooltip, goes
        // through the queue like any other load and is skipped if the control is inactive when the
        // job runs.
        Queue.Add((isLastOne, isLastInstanceOf) =>
        {
            if (_active)
            {
                PendingActions.Add(() =>
                {
                    TextBlock textBlock = new()
                    {
                        Text = "X"
                    };

                    ToolTip tooltip = new()
                    {
                        Content = messageShown
                    };

                    ToolTipService.SetToolTip(textBlock, tooltip);

                    Viewbox viewbox = new()
                    {
                        Child = textBlock
                    };

                    PartBorder.Child = viewbox;
                });
            }

            // The job is not async, so it returns the finalize task directly to the queue.
            return PendingActions.FinalizeAsync(isLastOne);
        });
    }

    /// <summary>
    /// Loads the specified <see cref="object"/> into the target child UI.
    /// </summary>
    /// <param name="source">Source instance to load.</param>
    private void AttachImage(object source, string key)
    {
        // A ready SoftwareBitmapSource, as delivered to waiting controls by the first route, is
        // shown at once.
        if (source is SoftwareBitmapSource bitmapSource)
        {
            Image image = new()
            {
                Source = bitmapSource
            };

            PartBorder.Child = image;
            PartBorder.Visibility = Visibility.Visible;
            return;
        }

        if (source is null)
        {
            RunningLog.Instance.WriteLine("{0}.{1} *** SEVERE *** Failed to attach null", nameof(ImageLoader), nameof(AttachImage));
            PartBorder.Visibility = Visibility.Collapsed;
        }

        PartBorder.Visibility = Visibility.Visible;

        // The handling is chosen from the extension of Source, re-resolving "@" as Set does, not
        // from the runtime type of the object. For example, Source "@Logo" resolving to
        // "images/logo.xaml" expects string content.
        string resource = Source;

        if (!string.IsNullOrWhiteSpace(resource) && resource.StartsWith("@")) // We got the resource from a control instead of a static resource.
        {
            resource = resource[1..];
            resource = Dental.Utils.Resources.GetResource(resource);
        }

        // Lowercased so that ".PNG" and ".png" take the same branch.
        switch (Legacy.GetExtension(resource).ToLowerInvariant())
        {
            case ".xaml":
                if (source is string content)
                {
                    ParseXAML(content, key);
                }
                else
                {
                    RunningLog.Instance.WriteLine("{0}.{1} *** SEVERE *** We cannot work with something else than String ({2}).", nameof(ImageLoader), nameof(AttachImage), source);
                }
                break;
            case ".png":
            case ".jpg":
            case ".jpeg":
                // Cached and theme-folder loads supply an LTSFile. The StorageFile branch accepts
                // a storage file handle.
                if (source is LTSFile file)
                {
                    LoadLTSFile(file);
                }
                else if (source is StorageFile storageFile)
                {
                    LoadStorageFile(storageFile);
                }
                else
                {
                    RunningLog.Instance.WriteLine("{0}.{1} *** SEVERE *** We cannot work with something else than LTSFile ({2}).", nameof(ImageLoader), nameof(AttachImage), source);
                }
                break;
            default:
                // Any other extension, such as ".gif", shows the placeholder with the resolved
                // source in its tooltip.
                DefaultImage("Extension not found: " + resource);
                break;
        }
    }

    /// <summary>
    /// Loads the specified <see cref="StorageFile"/> into the target child UI.
    /// </summary>
    /// <param name="file">Source instance to load.</param>
    private void LoadStorageFile(StorageFile file)
    {
        // Decoding runs inside the queued job, and only placing the Image in PartBorder is
        // deferred to the pending actions.
        Queue.Add((async (isLastOne, isLastInstanceOf) =>
        {
            try
            {
                if (_active)
                {
                    ImageSource image = await BitmapHelper.GetImageAsync(file);
                    ImageSource syncDecodeWrBitmap = image;

                    PendingActions.Add(() =>
                    {
                        Image childElement = new()
                        {
                            Source = syncDecodeWrBitmap,
                        };

                        PartBorder.Child = childElement;
                        PartBorder.InvalidateArrange();
                    });
                }
            }
            finally
            {
                await PendingActions.FinalizeAsync(isLastOne);
            }
        }));
    }

    /// <summary>
    /// Loads the specified <see cref="LTSFile"/> into the target child UI.
    /// </summary>
    /// <param name="file">Source instance to load.</param>
    private void LoadLTSFile(LTSFile file)
    {
        // Same flow as LoadStorageFile, but for an LTSFile handle.
        Queue.Add((async (isLastOne, isLastInstanceOf) =>
        {
            try
            {
                if (_active)
                {
                    ImageSource image = await BitmapHelper.GetImageAsync(file);
                    ImageSource syncDecodeWrBitmap = image;

                    PendingActions.Add(() =>
                    {
                        Image childElement = new()
                        {
                            Source = syncDecodeWrBitmap,
                        };

                        PartBorder.Child = childElement;
                        PartBorder.InvalidateArrange();
                    });
                }
            }
            finally
            {
                await PendingActions.FinalizeAsync(isLastOne);
            }
        }));
    }

    /// <summary>
    /// Rewrites every Path Data attribute so that each relative command becomes absolute and every
    /// number is written with invariant culture. If any attribute fails, the original content is
    /// returned unchanged.
    /// </summary>
    private static string ToAbsolutePath(string content)
    {
        // The count must be a positive multiple of the group size. For example, L with 4 numbers
        // (two points) passes, while L with 3 numbers, or with none, throws.
        static void CheckArgumentCount(ICollection numbers, int count)
        {
            if (numbers.Count < count || numbers.Count % count != 0)
            {
                throw new ArgumentException("The input XAML cannot be parsed or fixed.");
            }
        }

        XElement xml = XElement.Parse(content);
        // Only Path elements in the default XAML presentation namespace are matched.
        XNamespace xns = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        foreach (XAttribute dataAttribute in xml.Descendants(xns + "Path").Attributes("Data"))
        {
            string originalData = dataAttribute.Value;
            string modifiedData = string.Empty;
            // start is the first point of the current subpath and is restored on Z. last is the
            // current point that relative offsets are added to.
            System.Numerics.Vector2? start = null;
            Vector2 last = Vector2.Zero;

            try
            {
                // Each match is one command letter followed by the run of digits, signs, dots,
                // exponents and separators after it.
                foreach (Match match in new Regex(@"([MmLlHhVvCcQqSsTtAaZz])([.,\-Ee\d\s]*)").Matches(originalData))
                {
                    List<float> numbers = [];

                    if (match.Groups.Count > 2)
                    {
                        // Separators are inserted where numbers touch. "10-5" becomes "10 -5", and
                        // "0.5.25" becomes "0.5 .25". Then the string is split on commas and
                        // spaces.
                        string[] substrings = Regex.Replace(Regex.Replace(match.Groups[2].Value, "(\\d)(-)", "$1 $2"), "(\\d+)(\\.)(\\d+)(\\.)", "$1$2$3 $4").Split([',', ' '], StringSplitOptions.RemoveEmptyEntries);
                        // An unparsable token throws, which the catch below turns into returning
                        // the original content.
                        numbers.AddRange(substrings.Select(substring => Convert.ToSingle(substring, CultureInfo.InvariantCulture)));
                    }

                    switch (match.Groups[1].Value)
                    {
                        // Absolute pairs are copied as they are. The current point becomes the
                        // final pair, and start is set only when no subpath is open.
                        case "M":
                            CheckArgumentCount(numbers, 2);
                            last.X = numbers[numbers.Count - 2];
                            last.Y = numbers[numbers.Count - 1];
                            start ??= new Vector2(numbers[0], numbers[1]);
                            modifiedData += "M ";

                            for (int i = 1; i < numbers.Count; i += 2)
                            {
                                modifiedData += Convert.ToString(numbers[i - 1], CultureInfo.InvariantCulture) + ", ";
                                modifiedData += Convert.ToString(numbers[i], CultureInfo.InvariantCulture) + " ";
                            }

                            break;
                        // Each pair is added to the running point. From (10,10), "m 5 5 2 0"
                        // becomes "M 15, 15 17, 15" and leaves the point at (17,15).
                        case "m":
                            CheckArgumentCount(numbers, 2);
                            modifiedData += "M ";

                            for (int i = 1; i < numbers.Count; i += 2)
                            {
                                modifiedData += Convert.ToString(last.X + numbers[i - 1], CultureInfo.InvariantCulture) + ", ";
                                modifiedData += Convert.ToString(last.Y + numbers[i], CultureInfo.InvariantCulture) + " ";
                                last.X += numbers[i - 1];
                                last.Y += numbers[i];
                            }

                            break;
                        // Same as M, except that start is not touched.
                        case "L":
                            CheckArgumentCount(numbers, 2);
                            last.X = numbers[numbers.Count - 2];
                            last.Y = numbers[numbers.Count - 1];
                            modifiedData += "L ";

                            for (int i = 1; i < numbers.Count; i += 2)
                            {
                                modifiedData += Convert.ToString(numbers[i - 1], CultureInfo.InvariantCulture) + ", ";
                                modifiedData += Convert.ToString(numbers[i], CultureInfo.InvariantCulture) + " ";
                            }

                            break;
                        // Each relative pair advances the running point, exactly as in the m case.
                        case "l":
                            CheckArgumentCount(numbers, 2);
                            modifiedData += "L ";

                            for (int i = 1; i < numbers.Count; i += 2)
                            {
                                modifiedData += Convert.ToString(last.X + numbers[i - 1], CultureInfo.InvariantCulture) + ", ";
                                modifiedData += Convert.ToString(last.Y + numbers[i], CultureInfo.InvariantCulture) + " ";
                                last.X += numbers[i - 1];
                                last.Y += numbers[i];
                            }

                            break;
                        // Only X changes. The current X becomes the last value.
                        case "H":
                            CheckArgumentCount(numbers, 1);
                            last.X = numbers[numbers.Count - 1];
                            modifiedData += "H ";

                            for (int i = 0; i < numbers.Count; i += 1)
                            {
                                modifiedData += Convert.ToString(numbers[i], CultureInfo.InvariantCulture) + " ";
                            }

                            break;
                        // From X 10, "h 5 5" becomes "H 15 20" and leaves X at 20.
                        case "h":
                            CheckArgumentCount(numbers, 1);
                            modifiedData += "H ";

                            for (int i = 0; i < numbers.Count; i += 1)
                            {
                                modifiedData += Convert.ToString(last.X + numbers[i], CultureInfo.InvariantCulture) + " ";
                                last.X += numbers[i];
                            }

                            break;
                        // Only Y changes. The current Y becomes the last value.
                        case "V":
                            CheckArgumentCount(numbers, 1);
                            last.Y = numbers[numbers.Count - 1];
                            modifiedData += "V ";

                            for (int i = 0; i < numbers.Count; i += 1)
                            {
                                modifiedData += Convert.ToString(numbers[i], CultureInfo.InvariantCulture) + " ";
                            }

                            break;
                        // Each offset is added to the running Y, so "v 5 5" from Y 10 becomes "V
                        // 15 20".
                        case "v":
                            CheckArgumentCount(numbers, 1);
                            modifiedData += "V ";

                            for (int i = 0; i < numbers.Count; i += 1)
                            {
                                modifiedData += Convert.ToString(last.Y + numbers[i], CultureInfo.InvariantCulture) + " ";
                                last.Y += numbers[i];
                            }

                            break;
                        // Absolute cubic points are copied in pairs, and the last pair is the end
                        // point.
                        case "C":
                            CheckArgumentCount(numbers, 6);
                            last.X = numbers[numbers.Count - 2];
                            last.Y = numbers[numbers.Count - 1];
                            modifiedData += "C ";

                            for (int i = 1; i < numbers.Count; i += 2)
                            {
                                modifiedData += Convert.ToString(numbers[i - 1], CultureInfo.InvariantCulture) + ", ";
                                modifiedData += Convert.ToString(numbers[i], CultureInfo.InvariantCulture) + " ";
                            }

                            break;
                        // Within each group of six, all three points are offset from the point
                        // where that segment starts, and only the end offset moves the point. From
                        // (0,0), "c 1 1 2 2 3 3" becomes "C 1, 1 2, 2 3, 3" and ends at (3,3).
                        case "c":
                            CheckArgumentCount(numbers, 6);
                            modifiedData += "C ";

                            for (int i = 5; i < numbers.Count; i += 6)
                            {
                                modifiedData += Convert.ToString(last.X + numbers[i - 5], CultureInfo.InvariantCulture) + ", ";
                                modifiedData += Convert.ToString(last.Y + numbers[i - 4], CultureInfo.InvariantCulture) + " ";
                                modifiedData += Convert.ToString(last.X + numbers[i - 3], CultureInfo.InvariantCulture) + ", ";
                                modifiedData += Convert.ToString(last.Y + numbers[i - 2], CultureInfo.InvariantCulture) + " ";
                                modifiedData += Convert.ToString(last.X + numbers[i - 1], CultureInfo.InvariantCulture) + ", ";
                                modifiedData += Convert.ToString(last.Y + numbers[i], CultureInfo.InvariantCulture) + " ";
                                last.X += numbers[i - 1];
                                last.Y += numbers[i];
                            }

                            break;
                        // Absolute quadratic points are copied in pairs, and the last pair is the
                        // end point.
                        case "Q":
                            CheckArgumentCount(numbers, 4);
                            last.X = numbers[numbers.Count - 2];
                            last.Y = numbers[numbers.Count - 1];
                            modifiedData += "Q ";

                            for (int i = 1; i < numbers.Count; i += 2)
                            {
                                modifiedData += Convert.ToString(numbers[i - 1], CultureInfo.InvariantCulture) + ", ";
                                modifiedData += Convert.ToString(numbers[i], CultureInfo.InvariantCulture) + " ";
                            }

                            break;
                        // Each group of four holds a control point and an end point, both offset
                        // from the segment start. The point then advances by the end offset.
                        case "q":
                            CheckArgumentCount(numbers, 4);
                            modifiedData += "Q ";

                            for (int i = 3; i < numbers.Count; i += 4)
                            {
                                modifiedData += Convert.ToString(last.X + numbers[i - 3], CultureInfo.InvariantCulture) + ", ";
                                modifiedData += Convert.ToString(last.Y + numbers[i - 2], CultureInfo.InvariantCulture) + " ";
                                modifiedData += Convert.ToString(last.X + numbers[i - 1], CultureInfo.InvariantCulture) + ", ";
                                modifiedData += Convert.ToString(last.Y + numbers[i], CultureInfo.InvariantCulture) + " ";
                                last.X += numbers[i - 1];
                                last.Y += numbers[i];
                            }

                            break;
                        // Absolute smooth cubic: the second control point and the end point are
                        // copied in pairs.
                        case "S":
                            CheckArgumentCount(numbers, 4);
                            last.X = numbers[numbers.Count - 2];
                            last.Y = numbers[numbers.Count - 1];
                            modifiedData += "S ";

                            for (int i = 1; i < numbers.Count; i += 2)
                            {
                                modifiedData += Convert.ToString(numbers[i - 1], CultureInfo.InvariantCulture) + ", ";
                                modifiedData += Convert.ToString(numbers[i], CultureInfo.InvariantCulture) + " ";
                            }

                            break;
                        // Groups of four are offset from the segment start, the same way as in the
                        // q case.
                        case "s":
                            CheckArgumentCount(numbers, 4);
                            modifiedData += "S ";

                            for (int i = 3; i < numbers.Count; i += 4)
                            {
                                modifiedData += Convert.ToString(last.X + numbers[i - 3], CultureInfo.InvariantCulture) + ", ";
                                modifiedData += Convert.ToString(last.Y + numbers[i - 2], CultureInfo.InvariantCulture) + " ";
                                modifiedData += Convert.ToString(last.X + numbers[i - 1], CultureInfo.InvariantCulture) + ", ";
                                modifiedData += Convert.ToString(last.Y + numbers[i], CultureInfo.InvariantCulture) + " ";
                                last.X += numbers[i - 1];
                                last.Y += numbers[i];
                            }

                            break;
                        // Absolute smooth quadratic: only end points, copied in pairs.
                        case "T":
                            CheckArgumentCount(numbers, 2);
                            last.X = numbers[numbers.Count - 2];
                            last.Y = numbers[numbers.Count - 1];
                            modifiedData += "T ";

                            for (int i = 1; i < numbers.Count; i += 2)
                            {
                                modifiedData += Convert.ToString(numbers[i - 1], CultureInfo.InvariantCulture) + ", ";
                                modifiedData += Convert.ToString(numbers[i], CultureInfo.InvariantCulture) + " ";
                            }

                            break;
                        // Each end point advances the running point, the same way as in l.
                        case "t":
                            CheckArgumentCount(numbers, 2);
                            modifiedData += "T ";

                            for (int i = 1; i < numbers.Count; i += 2)
                            {
                                modifiedData += Convert.ToString(last.X + numbers[i - 1], CultureInfo.InvariantCulture) + ", ";
                                modifiedData += Convert.ToString(last.Y + numbers[i], CultureInfo.InvariantCulture) + " ";
                                last.X += numbers[i - 1];
                                last.Y += numbers[i];
                            }

                            break;
                        // Each group of seven is the radius pair, the rotation, the large-arc
                        // flag, the sweep flag and the end point, written as "rx, ry rot large
                        // sweep x, y".
                        case "A":
                            CheckArgumentCount(numbers, 7);
                            last.X = numbers[numbers.Count - 2];
                            last.Y = numbers[numbers.Count - 1];
                            modifiedData += "A ";

                            for (int i = 6; i < numbers.Count; i += 7)
                            {
                                modifiedData += Convert.ToString(numbers[i - 6], CultureInfo.InvariantCulture) + ", ";
                                modifiedData += Convert.ToString(numbers[i - 5], CultureInfo.InvariantCulture) + " ";
                                modifiedData += Convert.ToString(numbers[i - 4], CultureInfo.InvariantCulture) + " ";
                                modifiedData += Convert.ToString(numbers[i - 3], CultureInfo.InvariantCulture) + " ";
                                modifiedData += Convert.ToString(numbers[i - 2], CultureInfo.InvariantCulture) + " ";
                                modifiedData += Convert.ToString(numbers[i - 1], CultureInfo.InvariantCulture) + ", ";
                                modifiedData += Convert.ToString(numbers[i], CultureInfo.InvariantCulture) + " ";
                            }

                            break;
                        // Only the end point is offset from the current point. Radii, rotation and
                        // flags are copied unchanged.
                        case "a":
                            CheckArgumentCount(numbers, 7);
                            modifiedData += "A ";

                            for (int i = 6; i < numbers.Count; i += 7)
                            {
                                modifiedData += Convert.ToString(numbers[i - 6], CultureInfo.InvariantCulture) + ", ";
                                modifiedData += Convert.ToString(numbers[i - 5], CultureInfo.InvariantCulture) + " ";
                                modifiedData += Convert.ToString(numbers[i - 4], CultureInfo.InvariantCulture) + " ";
                                modifiedData += Convert.ToString(numbers[i - 3], CultureInfo.InvariantCulture) + " ";
                                modifiedData += Convert.ToString(numbers[i - 2], CultureInfo.InvariantCulture) + " ";
                                modifiedData += Convert.ToString(last.X + numbers[i - 1], CultureInfo.InvariantCulture) + ", ";
                                modifiedData += Convert.ToString(last.Y + numbers[i], CultureInfo.InvariantCulture) + " ";
                                last.X += numbers[i - 1];
                                last.Y += numbers[i];
                            }

                            break;
                        // Closing moves the current point back to the subpath start and clears
                        // start, so the next M opens a new subpath.
                        case "Z":
                        case "z":
                            modifiedData += "Z ";

                            if (start is not null)
                            {
                                last = start.Value;
                                start = null;
                            }

                            break;
                    }
                }

                // The attribute is replaced only after its whole string has converted.
                dataAttribute.Value = modifiedData;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return content;
            }
        }
        return xml.ToString();
    }

    /// <summary>
    /// Loads the specified <see cref="object"/> into the target child UI.
    /// </summary>
    /// <param name="content">Source instance to load.</param>
    private void ParseXAML(string content, string key)
    {
        // The text is made absolute again before parsing, so content cached as raw text gets the
        // same rewrite as Paths.xaml.
        FrameworkElement element = XamlReader.Load(ToAbsolutePath(content)) as FrameworkElement;

        // Tracks every Path descendant plus the root itself when the root is a Path, then applies
        // the current PathColor.
        if (UseAdditionalProperties)
        {
            _childElements.Clear();
            _childElements.AddRange(element.FindChildren().OfType<Path>());

            if (element is Path path)
            {
                _childElements.Add(path);
            }

            UpdateChildren();
        }

        // With a key the element is kept for RasterizeNoWait, which the caller invokes right after
        // AttachImage. Without a key it is shown directly.
        if (!string.IsNullOrEmpty(key))
        {
            _rasterize = element;
        }
        else
        {
            PartBorder.Child = element;
            PartBorder.InvalidateArrange();
        }
    }

    /// <summary>
    /// A Path whose Name contains "donotfill" in any case, such as "OutlineDoNotFill", gets
    /// PathColor as its stroke and a transparent fill. Every other path is filled with PathColor
    /// and gets a transparent stroke.
    /// </summary>
    private void UpdateChildren()
    {
        if (_childElements.Count == 0)
        {
            return;
        }

        Brush transparent = new SolidColorBrush(Windows.UI.Color.FromArgb(0, 0, 0, 0));
        Brush fill = PathColor;

        foreach (Path child in _childElements)
        {
            bool canMatch = child.Name.ToLowerInvariant().Contains("donotfill");

            child.Stroke = canMatch ? fill : transparent;
            child.Fill = canMatch ? transparent : fill;
        }
    }

    private static string FormatPath(string path)
    {
        // Backslashes become forward slashes. Doubled backslashes are replaced first so they
        // collapse to a single slash.
        path = path.Replace(@"\\", "/");
        path = path.Replace(@"\", "/");

        // Keeps everything from the first "Images/" on and lowercases it, so
        // "C:\App\Theme\Default\Images\Icons\A.PNG" becomes "images/icons/a.png". A path without
        // "Images/" throws, which BuildCacheAsync catches, logs and skips.
        return path[path.IndexOf("Images/", StringComparison.OrdinalIgnoreCase)..].ToLower();
    }

    /// <summary>
    /// Takes the same prefixed form as LoadImage's path route. The first character is dropped
    /// whatever it is, so ":tooth" looks up "tooth". The caller receives a new geometry built from
    /// the named Path.
    /// </summary>
    public static PathGeometry GetPathGeometry(string src)
    {
        if (string.IsNullOrEmpty(src))
        {
            return null;
        }

        // A one-character input becomes empty here and returns null below.
        src = src[1..];

        if (string.IsNullOrEmpty(src))
        {
            return null;
        }

        if (Paths.TryGetValue(src.ToLowerInvariant(), out Path path))
        {
            return MakePathGeometryCopy(path.Data as PathGeometry);
        }

        return null;
    }

    public static void Clear()
    {
        // Waiters are completed with null first, so queued jobs that await a render stop with
        // nothing to attach.
        foreach (TaskCompletionSource<SoftwareBitmapSource> completionSource in Rasterization.Values)
        {
            _ = completionSource.TrySetResult(null);         // clear dangling waiters
        }

        while (Disposals.TryTake(out SoftwareBitmap image)) // Dispose software bitmaps
        {
            image.Dispose();
        }

        // Emptying the dictionary makes the next load of any key register and render anew.
        Rasterization.Clear();                              // clear all rasterizations from cache
    }

    /// <summary>
    /// An empty key is a no-op. GetOrAdd leaves an existing entry in place, so every caller shares
    /// the first completion source.
    /// </summary>
    private static void AddRasterizationEntry(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return;
        }

        _ = Rasterization.GetOrAdd(key, static _ => new TaskCompletionSource<SoftwareBitmapSource>());
    }

    /// <summary>
    /// Removes the entry and completes it with null, so current waiters stop and the next load of
    /// that key starts over.
    /// </summary>
    private static void ReleaseRasterization(string key)
    {
        if (!string.IsNullOrEmpty(key) && Rasterization.TryRemove(key, out TaskCompletionSource<SoftwareBitmapSource> completionSource))
        {
            _ = completionSource.TrySetResult(null);
        }
    }

    /// <summary>
    /// Create a rendered canvas and store it into cache for requested dimensions.
    /// </summary>
    private async void RasterizeNoWait(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return;
        }

        FrameworkElement rasterize = _rasterize;

        // Nothing was staged for rendering, for example when the attached content was a bitmap, so
        // the entry is released and waiters receive null.
        if (rasterize is null)
        {
            ReleaseRasterization(key);
            return;
        }

        Window currentWindow = AppInitializer.MainWindow;
        // Needs a Grid named "RasterizationArea" inside the main window content. If it is missing,
        // the method returns and the entry stays pending until Clear or a release completes it.
        Grid rasterizationArea = currentWindow?.Content is FrameworkElement content ? content.FindChild("RasterizationArea", StringComparison.Ordinal) as Grid : null;

        if (rasterizationArea is null)
        {
            return;
        }

        // The element is added to that grid so it takes part in layout before it is rendered.
        rasterizationArea.Children.Add(rasterize);

        double originalWidth = rasterize.Width;
        double originalHeight = rasterize.Height;

        double newWidth = DesiredSize.Width;
        double newHeight = DesiredSize.Height;

        // The element's own positive Width and Height win. Otherwise this control's DesiredSize is
        // used. A 256 by 256 canvas from MakePathCopy renders at 256 by 256, while XAML without a
        // set size takes the control's measured size.
        if (!double.IsNaN(originalWidth) && !double.IsNaN(originalHeight) && originalWidth > 0 && originalHeight > 0)
        {
            newWidth = originalWidth;
            newHeight = originalHeight;
        }

        rasterize.Width = newWidth;
        rasterize.Height = newHeight;
        rasterize.UpdateLayout();

        // Sizes are truncated to whole pixels for RenderAsync.
        int width = (int)rasterize.Width;
        int height = (int)rasterize.Height;

        // Because of issues with first loads we need to make sure this has a value before fetching the task
        TaskCompletionSource<SoftwareBitmapSource> @lock = Rasterization.GetOrAdd(key, static _ => new TaskCompletionSource<SoftwareBitmapSource>());

        SoftwareBitmapSource image = new();
        RenderTargetBitmap bitmap = new();

        try
        {
            await bitmap.RenderAsync(rasterize, width, height);
            IBuffer pixels = await bitmap.GetPixelsAsync();
            // Pixels are copied into a BGRA8, premultiplied SoftwareBitmap that uses the rendered
            // pixel size, which can differ from the requested width and height.
            SoftwareBitmap output = SoftwareBitmap.CreateCopyFromBuffer(pixels, BitmapPixelFormat.Bgra8, bitmap.PixelWidth, bitmap.PixelHeight, BitmapAlphaMode.Premultiplied);

            await image.SetBitmapAsync(output);

            Disposals.Add(output);              // Add software bitmap to dispose list
            @lock.TrySetResult(image);          // Set task for pending waiting actions.
        }
        catch (Exception ex)
        {
            RunningLog.Instance.WriteLine("{0}.{1} *** SEVERE *** Failed to rasterize '{2}': {3}", nameof(ImageLoader), nameof(RasterizeNoWait), key, ex.Message);
            ReleaseRasterization(key);
            _ = @lock.TrySetResult(null);
            rasterizationArea.Children.Remove(rasterize);
            return;
        }

        // The staged element is only needed for rendering, so it is removed from the off-screen
        // area before the bitmap is shown.
        rasterizationArea.Children.Remove(rasterize);
        rasterizationArea.UpdateLayout();

        Image current = new()
        {
            Source = image
        };

        // This control shows the same SoftwareBitmapSource that the waiting controls receive
        // through the completed task.
        PartBorder.Child = current;
        PartBorder.Visibility = Visibility.Visible;
    }
    #endregion
}
