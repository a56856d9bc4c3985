/*
 * Compares the running app version with the versions reported by a license check and, when a newer
 * version has a download address, asks the user through a dialog whether to download it.
 */
using CommunityToolkit.WinUI;
using Dental.Utils.Core.Async;
using Dental.Utils.DataServices;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Popups;
using Microsoft.UI.Xaml.Controls;
using System;

namespace Dental.Utils.License;

public static class LicenseTools
{
    /// <summary>
    /// Returns true when the user accepted the download or closed a mandatory update's dialog with
    /// a None result; returns false for a null check, no newer version, or a declined optional
    /// update.
    /// </summary>
    public static async Task<bool> CheckUpdate(Dental.Utils.DataServices.License licenseCheck)
    {
        bool result = false;
        if (licenseCheck == null)
            return false;

        Version appVersion = Resources.AppVersion;
        Version? maxVersion = licenseCheck?.LatestVersion.Value;
        Version? minVersion = licenseCheck?.MinVersion.Value;
        if ((maxVersion != null) && (maxVersion > appVersion)
                                 && !string.IsNullOrEmpty(licenseCheck.DownloadURI.Value))
        {
            // Example: app 2.0, latest 2.3, minimum 2.1 makes the update mandatory; a null minimum
            // compares as false, so the update stays optional.
            bool isMandatory = minVersion > appVersion;
            // The secondary button is disabled for a mandatory update, so the user can only accept
            // or close the dialog.
            var dialogResult = await AsyncTasks.ShowDialogAsync(() =>
                                {
                                    var ctrl = new CheckUpdateCtrl(maxVersion, licenseCheck.MoreInformationURI.Value, isMandatory);
                                    return new ContentDialog
                                            {
                                                Title = Resources.GetString("UpdateAvailable"),
                                                Content = ctrl,
                                                PrimaryButtonText = Resources.GetString("CheckUpdate_PrimaryButtonText"),
                                                SecondaryButtonText = Resources.GetString("CheckUpdate_SecondaryButtonText"),
                                                IsSecondaryButtonEnabled = !isMandatory,
                                                RequestedTheme = MVVM.Themer.Instance.GetAppTheme(),
                                                Background = Resources.GetResource<Microsoft.UI.Xaml.Media.Brush>("ApplicationPageBackgroundThemeBrush")
                                            };
                                }, new MVVM.DialogID(0));
            if (dialogResult == Popups.ContentDialogResult.Primary)
            {
                // The download address was checked as non-empty above; it is launched before
                // reporting true.
                await Dental.Utils.Extensions.LaunchURIAsync(new Uri(licenseCheck.DownloadURI.Value));
                result = true;
            }
            else if (dialogResult == Popups.ContentDialogResult.None && isMandatory)
            {
                result = true;
            }
        }

        return result;
    }
}
