/*
 * Loads a BitmapImage from a bound Uri and returns null when the Uri is null.
 */
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using Dental.Utils.Core.Converters;

namespace Dental.Utils.Controls;

public class UriToImageSourceConverter : OneWayConverter<Uri, BitmapImage> {
    public override BitmapImage? SetImpl(Uri? value, object? parameter) => value is not null ? new BitmapImage(value) : default;
}
