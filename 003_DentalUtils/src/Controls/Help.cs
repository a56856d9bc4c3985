/*
 * Turns help topic keys into URLs using string resources and opens them, or opens a help-desk link
 * taken from the brand configuration. The static constructor reads that link once and stores two
 * values: the link itself and whether it is non-blank. OpenHelpAsync passes a key to GetHelpURL.
 * GetHelpURL first maps the key to an override value that depends on the app mode, then fills a
 * URL template chosen by app mode. If the key or the resulting URL is blank, the user sees an
 * error message box instead of a launched page.
 */
using System;
using System.Threading.Tasks;

using Dental.Utils.BrandManagement;
using Dental.Utils.Core;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Popups;

using Windows.Globalization;

namespace Dental.Utils.Controls;

public class Help
{
    public static readonly Property<bool> IsHelpDeskDefined;

    /// <summary>
    /// Runs once, before the first use of any static member. IsHelpDeskDefined is false when the
    /// configured link is null, empty or whitespace.
    /// </summary>
    static Help()
    {
        BrandConfig.GetString("HelpDesk", out string helpDeskLink);
        _helpDeskLink = new Property<string>(new PropertyCA<string>(null, helpDeskLink));
        IsHelpDeskDefined = new Property<bool>(new PropertyCA<bool>(null, !string.IsNullOrWhiteSpace(helpDeskLink)));
    }

    private static readonly Property<string> _helpDeskLink;

    /// <summary>
    /// A null topic falls back to the "Help_Home" key.
    /// </summary>
    public static Task HelpImplAsync(string? p) => OpenHelpAsync(p ?? "Help_Home");

    /// <summary>
    /// Uses the link cached by the static constructor; a blank link shows the "HelpSiteNotFound"
    /// message.
    /// </summary>
    public static Task HelpDeskImplAsync() => OpenPageAsync(_helpDeskLink.Value);

    public static async Task OpenHelpAsync(string key)
    {
        if( string.IsNullOrWhiteSpace(key) )
        {
            await OutputErrorMessageAsync("HelpSiteNotFound");
            return;
        }

        string? helpUrl = GetHelpURL(key);
        if( !string.IsNullOrWhiteSpace(helpUrl) )
        {
            await helpUrl.LaunchURIAsync();
        }
        else
        {
            await OutputErrorMessageAsync("HelpURLNotFound");
        }
    }

    public static async Task OpenPageAsync(string url)
    {
        if( string.IsNullOrWhiteSpace(url) )
        {
            await OutputErrorMessageAsync("HelpSiteNotFound");
            return;
        }

        // Any exception from the launch is caught and dropped, so the returned task completes
        // without showing a message.
        try
        {
            await url.LaunchURIAsync();
        }
        catch
        {
        }
    }

    public static bool IsHelpKeyDefined(string key) => !string.IsNullOrWhiteSpace(GetHelpKeyFromResources(key));

    /// <summary>
    /// Tries the mode-specific override first, then the general one. For key "Help_Home" in mode
    /// DSP, it checks "Help_Override_Help_Home_DSP", then "Help_Override_Help_Home", and returns
    /// null if neither exists.
    /// </summary>
    private static string? GetHelpKeyFromResources(string? key)
    {
        if( string.IsNullOrWhiteSpace(key) )
        {
            return null;
        }

        EAppMode appMode = Resources.AppModeProperty!.Value;
        string overrideID = $"Help_Override_{key}_{appMode}";
        if( Resources.HasString(overrideID) )
        {
            return Resources.GetString(overrideID);
        }

        overrideID = $"Help_Override_{key}";
        if( Resources.HasString(overrideID) )
        {
            return Resources.GetString(overrideID);
        }

        return null;
    }


    public static string? GetHelpURL(string? key)
    {
        // From here on, key holds the override resource's value, not the caller's key. A key
        // without any override entry therefore yields null.
        key = GetHelpKeyFromResources(key);

        if( string.IsNullOrWhiteSpace(key) )
        {
            return null;
        }

        string primaryLanguageOverride = ApplicationLanguages.PrimaryLanguageOverride;

        // DSP and MGR each get their own template resource, and every other mode uses "HelpURL".
        // The resolved key and the primary language override are passed along as arguments.
        string? url = Resources.AppModeProperty.Value switch
        {
            EAppMode.DSP => Resources.GetString("Scanner_HelpURL", key, primaryLanguageOverride),
            EAppMode.MGR => Resources.GetString("Manager_HelpURL", key, primaryLanguageOverride),
            _ => Resources.GetString("HelpURL", key, primaryLanguageOverride),
        };

        return url;
    }

    private static async Task OutputErrorMessageAsync(string resourceKey)
    {
        await MessageBox.ShowOkWithTitleAsync(Resources.GetString(resourceKey));
    }
}
