/*
 * Keeps registries of elements, sync properties and callbacks and reapplies the app theme to all
 * of them when Update runs. Plain elements, properties and callbacks are registered through Add;
 * an element with an action is tracked only while it is loaded. Update clears the image and
 * rasterizer caches, refreshes title bar, accent and theme resources on a background task, then on
 * the UI thread sets the theme on the main window content and each registry in turn. GetAppTheme
 * turns the stored setting into an ElementTheme.
 */
using Dental.Utils.Controls;
using Dental.Utils.Core;
using Dental.Utils.Managing;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM.ManagedProperties;
using Microsoft.UI.Xaml;
using Task = System.Threading.Tasks.Task;


namespace Dental.Utils.MVVM;

[Singleton]
public class Themer
{
    private Themer()
    {
        _ = SettingsStoreBase.Theme;
    }

    /// <summary>
    /// Elements and properties are held weakly, so registering them does not keep them alive;
    /// collected entries are skipped at update time.
    /// </summary>
    readonly ConcurrentBag<WeakReference<FrameworkElement>> _pages = new();
    readonly ConcurrentBag<WeakReference<ISyncProperty>> _properties = new();
    /// <summary>
    /// An element is a key here only between its Loaded and Unloaded events, so Update reruns the
    /// actions of loaded elements only.
    /// </summary>
    readonly ConcurrentDictionary<FrameworkElement, Action> _updates = new();
    /// <summary>
    /// Callbacks are held strongly and run on every Update.
    /// </summary>
    readonly ConcurrentBag<Action> _callbacks = new();

    public static Themer Instance => Nested.SingletonInstance;
    /// <summary>
    /// Read by GetAppTheme only when the setting is System.
    /// </summary>
    public static ApplicationTheme AppTheme;


    public UIAutoCompute<ElementTheme> GetConnector()
    {
        return UIAutoCompute.Get(GetAppTheme);
    }

    public void Add(FrameworkElement p)
    {
        if (null == p) return;
        _pages.Add(new WeakReference<FrameworkElement>(p));
        p.RequestedTheme = GetAppTheme();
    }

    /// <summary>
    /// The theme is applied at once, but the action first runs on Loaded; it runs again on each
    /// Update until the element unloads.
    /// </summary>
    public void Add(FrameworkElement p, Action a)
    {
        if (null == p) return;
        p.RequestedTheme = GetAppTheme();
        p.Loaded += (_, _) =>
        {
            _updates.TryAdd(p, a);
            a?.Invoke();
        };
        p.Unloaded += (_, _) =>
        {
            _updates.TryRemove(p, out _);
        };
    }

    public void Add(ISyncProperty p)
    {
        if (p == null) return;
        _properties.Add(new WeakReference<ISyncProperty>(p));
    }

    public void Add(Action a)
    {
        if (a == null) return;
        _callbacks.Add(a);
    }

    public void Update()
    {
        // The theme is read once, before the awaits, so every target gets the value current when
        // Update was called.
        ElementTheme theme = GetAppTheme();

        ImageLoader.Clear();
        Rasterizer.Clear();

        // Not awaited, so Update returns before any element is rethemed.
        _ = Task.Run(async () =>
        {
            await ThemeManager.Instance.UpdateTitleBarColorsAsync();
            await ThemeManager.Instance.UpdateAccentColorAsync();
            await AppInitializer.Instance.InitThemeResourcesAsync(withIcons: true);

            AsyncTasks.SyncMethod updateAction = () =>
            {
                if (AppInitializer.MainWindow.Content is FrameworkElement f)
                    f.RequestedTheme = theme;

                UpdatePages();
                UpdateUpdates();
                UpdateProperties();
                UpdateCallbacks();
            };

            // updating all the page themes
            await AsyncTasks.RunInUIAsync(updateAction);
        });

        return;

        void UpdatePages()
        {
            foreach (WeakReference<FrameworkElement> p in _pages.ToArray())
            {
                // Elements already on the theme are skipped, and a failure on one is logged so the
                // rest are still updated.
                if (p.TryGetTarget(out var f) && f.RequestedTheme != theme)
                {
                    try
                    {
                        f.RequestedTheme = theme;
                    }
                    catch (Exception e)
                    {
                        RunningLog.Instance.LogException(e, f.GetType().ToString());
                    }
                }
            }
        }

        void UpdateUpdates()
        {
            foreach (KeyValuePair<FrameworkElement, Action> kvp in _updates.ToArray())
            {
                kvp.Key.RequestedTheme = theme;
                kvp.Value?.Invoke();
            }
        }

        void UpdateProperties()
        {
            foreach (WeakReference<ISyncProperty> p in _properties.ToArray())
            {
                if (p.TryGetTarget(out var sp))
                {
                    sp.UpdateSelfAndDependent();
                }
            }
        }

        void UpdateCallbacks()
        {
            foreach (Action c in _callbacks.ToArray())
            {
                c();
            }
        }
    }


    public ElementTheme GetAppTheme()
    {
        var theme = ElementTheme.Default;
        switch (SettingsStoreBase.InlinedTheme)
        {
            case SettingsStoreBase.ETheme.System:
                // With System and AppTheme Dark the result is Dark; any other AppTheme gives
                // Light. A setting outside the three cases leaves Default.
                theme = AppTheme == ApplicationTheme.Dark ? ElementTheme.Dark : ElementTheme.Light;
                break;
            case SettingsStoreBase.ETheme.Light:
                theme = ElementTheme.Light;
                break;
            case SettingsStoreBase.ETheme.Dark:
                theme = ElementTheme.Dark;
                break;
        }

        return theme;
    }

    class Nested
    {
        /// <summary>
        /// The empty static constructor makes the instance get created on first use of Instance
        /// rather than earlier.
        /// </summary>
        static Nested()
        {
        }

        internal static readonly Themer SingletonInstance = new();
    }
}
