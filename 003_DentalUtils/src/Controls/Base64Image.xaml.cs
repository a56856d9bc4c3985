using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.Dispatching;
using Dental.Utils.Graphics;
using Dental.Utils.Core.IO;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Dental.Utils.Graphics.BitmapHelper;

namespace Dental.Utils.Controls;

public partial class Base64Image : UserControl
{
    /// <summary>
    /// The setter rebuilds the whole transform from both flags, so changing either flip keeps the
    /// other. The change callback calls back into this setter. The repeated SetValue stores an
    /// equal value, so the callback does not fire again.
    /// </summary>
    public bool FlipVertically {
        get => (bool)GetValue (FlipVerticallyProperty);
        set {
            SetValue (FlipVerticallyProperty, value);

            // Centring the origin mirrors the image in place. With the default top-left origin, a
            // scale of -1 would move it out of its box.
            PartImage.RenderTransformOrigin = new Windows.Foundation.Point (0.5, 0.5);
            PartImage.RenderTransform = new ScaleTransform ()
            {
                ScaleX = FlipHorizontally ? -1 : 1,
                ScaleY = FlipVertically ? -1 : 1
            };
        }
    }
    public static readonly DependencyProperty FlipVerticallyProperty =
        DependencyProperty.Register (
            nameof (FlipVertically),
            typeof (bool),
            typeof (Base64Image),
            new PropertyMetadata (false, delegate (DependencyObject o, DependencyPropertyChangedEventArgs args)
            {
                if (o is not Base64Image obj) return;
                obj.FlipVertically = (bool)args.NewValue;
            }));

    /// <summary>
    /// Same as FlipVertically: both flags are read on every change, and the origin is kept centred
    /// so mirroring stays in place.
    /// </summary>
    public bool FlipHorizontally {
        get => (bool)GetValue (FlipHorizontallyProperty);
        set {
            SetValue (FlipHorizontallyProperty, value);

            PartImage.RenderTransformOrigin = new Windows.Foundation.Point (0.5, 0.5);
            PartImage.RenderTransform = new ScaleTransform ()
            {
                ScaleX = FlipHorizontally ? -1 : 1,
                ScaleY = FlipVertically ? -1 : 1
            };
        }
    }
    public static readonly DependencyProperty FlipHorizontallyProperty =
        DependencyProperty.Register (
            nameof (FlipHorizontally),
            typeof (bool),
            typeof (Base64Image),
            new PropertyMetadata (false, delegate (DependencyObject o, DependencyPropertyChangedEventArgs args)
            {
                if (o is not Base64Image obj) return;
                obj.FlipHorizontally = (bool)args.NewValue;
            }));

    public Stretch Stretch {
        get => (Stretch)GetValue (StretchProperty);
        set => SetValue (StretchProperty, value);
    }
    public static readonly DependencyProperty StretchProperty =
        DependencyProperty.Register (nameof (Stretch), typeof (Stretch), typeof (Base64Image), new PropertyMetadata (Stretch.Uniform));

    public object? Source { 
        get => GetValue (SourceProperty) as string; 
        set {
            // The flag is set before SetImage because SetImage does nothing until Source has been
            // assigned at least once. A placeholder alone is never shown before that.
            _sourceIsSet = true;
            this.Set (SourceProperty, value);
            SetImage ();
        }
    }
    public static readonly DependencyProperty SourceProperty =
        DependencyProperty.Register (
            nameof (Source),
            typeof (object),
            typeof (Base64Image),
            new PropertyMetadata (null,
                static delegate (DependencyObject obj, DependencyPropertyChangedEventArgs args)
                {
                    if (obj is not Base64Image ctrl) return;
                    ctrl.Source = (string)args.NewValue;
                }));

    public object? PlaceholderSource {
        get => GetValue (PlaceholderSourceProperty) as string;
        set {
            this.Set (PlaceholderSourceProperty, value);
            SetImage ();
        }
    }
    public static readonly DependencyProperty PlaceholderSourceProperty =
        DependencyProperty.Register (
            nameof (PlaceholderSource),
            typeof (object),
            typeof (Base64Image),
            new PropertyMetadata (null,
                static delegate (DependencyObject obj, DependencyPropertyChangedEventArgs args)
                {
                    if (obj is not Base64Image ctrl) return;
                    ctrl.PlaceholderSource = (string)args.NewValue;
                }));

    public int ScaleTo {
        get => (int)GetValue (ScaleToProperty);
        set => this.Set (ScaleToProperty, value);
    }
    public static readonly DependencyProperty ScaleToProperty =
        DependencyProperty.Register (
            nameof (ScaleTo),
            typeof (int),
            typeof (Base64Image),
            new PropertyMetadata (-1,
                static delegate (DependencyObject obj, DependencyPropertyChangedEventArgs args)
                {
                    if (obj is not Base64Image ctrl) return;
                    ctrl.ScaleTo = (int)args.NewValue;
                }));

    private bool _sourceIsSet;
    private static readonly AsyncTaskDispatcher Queue = new AsyncTaskDispatcher (null);
    private static readonly PendingActions PendingActions = new();

    private String? _imageToLoad;
    private bool _active;

    public Base64Image ()
    {
        InitializeComponent ();

        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    /// <summary>
    /// _active must be true before SetImage runs, otherwise SetImage returns at once and a control
    /// loaded after its Source was set would stay blank.
    /// </summary>
    private void OnLoaded (object a, RoutedEventArgs __)
    {
        _active = true;

        AllActiveBase64Images.Add (this);
        SetImage ();
    }

    private void OnUnloaded (object a, RoutedEventArgs __)
    {
        // Removing the control here keeps UpdateAllAsync from touching controls that are no longer
        // in the visual tree.
        AllActiveBase64Images.Remove (this);
        _active = false;
        _imageToLoad = null;
    }

    private void SetImage ()
    {
        if (!_sourceIsSet) return;
        if (!_active) return;

        Image? img = PartImage;
        if (img is null) return;

        // See of there is a Source, and use that. Don't take into account the
        // placeholder yet
        string? src = Source as string;
        if( string.IsNullOrEmpty (src))
        {
            // There is no source to load yet, use the placeholder

            src = PlaceholderSource as string;
        }

        if (!string.IsNullOrEmpty (src))
        {
            // We have something to load.
            if (string.Equals (_imageToLoad, src))
            {
                // Image already loading or set
                return;
            }
            _imageToLoad = src;

            // If it is a valid URI AND we can decode it, set it early so we don't
            // flicker so much.
            //
            // This is not exactly right either, because even though decoding the base64 image is fast,
            // decoding it does take a while. But at this point we can decode it:
            if (DataStorage.IsURI (src) &&
                ImageFormats.Instance.GetCodec (src) is not null)
            {
                // the gray background and set the image directly.
                PendingActions.Add (() =>
                {
                    Uri uri = new Uri (src);
                    img.Source = new BitmapImage (uri) { CreateOptions = BitmapCreateOptions.None };
                });
                // FinalizeNoWait flushes the collected updates without awaiting them, so a URI
                // image with a known codec is shown without waiting on the background queue.
                PendingActions.FinalizeNoWait ();
            }
            else
            {
                // the code below is blocking the UI and thus you'll
                // get a stutter  when drawing.
                if (AsyncTasks.InUIThread ())
                {
                    // We can only set the image directly if we are in the UI thread;
                    // it would be nice if we could set an UI' image synchronically, but
                    // -- alas --

                    if (PlaceholderSource is string ph &&
                        DataStorage.IsURI (ph) &&
                        ImageFormats.Instance.GetCodec (src) is not null)
                    {
                        // Try to set the placeholder image, decoded from the URI
                        Uri uri = new Uri (ph);
                        img.Source = new BitmapImage (uri) { CreateOptions = BitmapCreateOptions.None };
                    }
                }

                // ScaleTo is read here, on the calling thread, before the work is queued. A
                // negative value, such as the default -1, is passed as null, meaning no scaling.
                int scale = ScaleTo;
                // Create the bitmap itself

                Queue.Add(async delegate (Func<bool> isLastOne, Func<bool> isLastInstanceOf)
                {
                    // The queue is static and shared by every instance, so the control may have
                    // been unloaded by the time this runs.
                    if (!_active) return;
                    try
                    {
                        String imageToLoad = src;
                        ImageSource? bitmap = await GetImageAsync (  // attempt to load it!
                            imageToLoad,
                            scale >= 0 ? scale : null);

                        if (bitmap is ImageSource dst) // we got a file?
                        {
                            // The update is only collected here. It is applied together with the
                            // others when PendingActions is finalized, which the finally block
                            // below always does, even after an exception.
                            PendingActions.Add (() => img.Source = dst);
                        }
                        else
                        {
                            // else someone deleted the file...
                            RunningLog.Instance.WriteLine ("{0}.{1} *** Failed to load the image '{2}'", nameof (Base64Image), nameof (SetImage), src);
                            // Clearing the remembered path lets a later SetImage with the same
                            // path try again instead of returning early as already loaded.
                            _imageToLoad = null;
                        }
                    }
                    finally
                    {
                        // Now actually sets them
                        await PendingActions.FinalizeAsync (isLastOne);
                    }
                });
            }

            return;
        }
        else
            // no source, but perhaps there is an set ImageSource?
        if ((Source ?? PlaceholderSource) is ImageSource src2)
        {
            Queue.Add(delegate (Func<bool> isLastOne, Func<bool> isLastInstanceOf)
            {
                // since this is the lazy one, this could take a while, so we might have been unloaded
                if (!_active) return Task.CompletedTask;

                // Schedule an update
                PendingActions.Add (() => img.Source = src2);
                // it will trigger when PendingActions.Finalize is called.
                return PendingActions.FinalizeAsync(isLastOne);
            });
            return;
        }

        // no source, no placeholder: clear out the image

        _imageToLoad = null;

        // With neither a string nor an ImageSource, the image is cleared through the same queue.
        // This keeps the clear in order behind loads queued earlier.
        Queue.Add(delegate (Func<bool> isLastOne, Func<bool> isLastInstanceOf)
        {
            // since this is the lazy one, this could take a while, so we might have been unloaded
            if (!_active) return Task.CompletedTask;

            // Schedule an update
            PendingActions.Add (() => img.Source = null);
            // it will trigger when PendingActions.Finalize is called.
            return PendingActions.FinalizeAsync(isLastOne);
        });
    }

    private static readonly List<Base64Image> AllActiveBase64Images = new();

    /// <summary>
    /// The list is read on the UI thread, where Loaded and Unloaded change it. Only controls whose
    /// string Source starts with the path, compared ignoring case, are refreshed. For example, the
    /// path "C:\Scans" matches "c:\scans\a.png".
    /// </summary>
    public static async Task UpdateAllAsync (string path)
    {
        // Update all paths. 
        await AsyncTasks.RunInUIAsync (delegate
        {
                foreach (var c in AllActiveBase64Images)
                {
                    // ReSharper disable once UsePatternMatching
                    string? src = c.Source as string;
                    // Controls whose Source is not a string, or is unset, have no path to compare
                    // and are skipped.
                    if (src is null) continue;
                    if (!src.StartsWith (path, StringComparison.OrdinalIgnoreCase)) continue;
                    c._imageToLoad = null;
                    c.SetImage ();
                }
        });
    }

    /// <summary>
    /// Writes only when the value differs and reports whether it did. The change callbacks call
    /// back into the property setters, so skipping equal values keeps that round trip from
    /// repeating.
    /// </summary>
    public bool Set<T> (DependencyProperty property, T field)
    {
        T oldValue = (T)GetValue (property);
        if (EqualityComparer<T>.Default.Equals (field, oldValue)) return false;

        SetValue (property, field);
        return true;
    }
}
