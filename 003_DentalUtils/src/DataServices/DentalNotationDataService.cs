/*
 * Chooses the dental notation in use and translates FDI tooth numbers into it for display.
 * CurrentDentalNotation takes the override, falls back to the notation named in settings and then
 * to FDI. Resolving it also stores that notation's translation table, which the postfix, header
 * text and translate methods read. Init must run before the settings fallback can find anything,
 * and it forces the chain to recompute. When a notation has no translations or sets UseBorder,
 * numbers pass through as FDI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dental.Utils.Core;
using Dental.Utils.Library;
using Dental.Utils.Library.DentalNotation;
using Dental.Utils.MVVM.ManagedProperties;
using Microsoft.UI.Xaml;

namespace Dental.Utils.DataServices;

[Singleton]
public class DentalNotationDataService
{
    public readonly Property<DentalNotation> DentalNotationOverride;
    public readonly Property<DentalNotation> CurrentDentalNotation;
    private readonly Property<string> _dentalNotationPostixForUI;
    public readonly Property<string> ToothHeaderTextWithNotation;
    private DentalNotationLibrary _dentalNotationsLibrary;
    private DentalNotationTranslations _dentalTranslations;

    private DentalNotationDataService()
    {
        DentalNotationOverride = new Property<DentalNotation>();

        // Recomputes whenever the override or the settings value changes, and a non-null override
        // always wins.
        CurrentDentalNotation = new Property<DentalNotation>(
            AutoCompute.Get(DentalNotationOverride, SettingsStoreBase.DentalNotationProperty,
                (overrrideValue, settingsValue) => ResolveDentalNotation(overrrideValue, settingsValue)));

        // Depends on CurrentDentalNotation, so it is computed after ResolveDentalNotation has
        // refreshed _dentalTranslations.
        _dentalNotationPostixForUI = new Property<string>(
            AutoCompute.Get(CurrentDentalNotation, GetDentalNotationPostfixForUI));

        // Yields the localized tooth label followed by the postfix in brackets, such as "(FDI)".
        // It also listens to the settings property so it refreshes on a settings change.
        ToothHeaderTextWithNotation = new Property<string>(
            AutoCompute.Get(_dentalNotationPostixForUI,
                SettingsStoreBase.DentalNotationProperty,
                (a, b) => Resources.GetString("TextBlock_OrdersArticleHeader_Tooth_Text") + " (" + a + ")"));
    }

    public static DentalNotationDataService Instance => Nested.SingletonInstance;

    /// <summary>
    /// Throws NullReferenceException if read before Init has set the library.
    /// </summary>
    public List<DentalNotation> DentalNotations => _dentalNotationsLibrary.DentalNotations;

    /// <summary>
    /// Builds a new dictionary on each read, and is null while no resolved notation has supplied a
    /// table.
    /// </summary>
    public Dictionary<int, string> DentalTranslations =>
        _dentalTranslations?.Translations.ToDictionary(k => k.Key, v => v.Value);

    public bool DentalTranslationUseBorder
    {
        get
        {
            if (_dentalTranslations == null)
                return false;

            return _dentalTranslations.UseBorder;
        }
    }

    public void Init()
    {
        // Without the library the settings fallback resolves to null, so UpdateSelfAndDependent
        // re-runs the chain now that it can succeed.
        _dentalNotationsLibrary =
            LibraryLoader.Current.DentalNotationLibrary;
        CurrentDentalNotation.UpdateSelfAndDependent();
    }

    public int TranslateFDIToothNumberToCurrentDentalNotation(int toothNumber)
    {
        if (DentalTranslations is { } && CurrentDentalNotation is { })
        {
            // A UseBorder notation, or one without translations, keeps FDI numbers.
            if (CurrentDentalNotation.Value?.Translations?.UseBorder ?? true)
                return toothNumber;
            var result = toothNumber.ToString();
            if (DentalTranslations.ContainsKey(toothNumber))
                result = DentalTranslations[toothNumber];

            // With a map entry 11→"1" this returns 1, while an unmapped number or a non-numeric
            // mapped value returns the input.
            if (int.TryParse(result, out var value))
                return value;

            return toothNumber;
        }

        return toothNumber;
    }

    public string TranslateFDITeethNumbersToCurrentDentalNotation(string teethNumber)
    {
        if (!string.IsNullOrWhiteSpace(teethNumber) && DentalTranslations is { }
                                                    && CurrentDentalNotation is { })
        {
            if (CurrentDentalNotation.Value?.Translations?.UseBorder ?? true)
                return teethNumber;
            // Parses a comma-separated list such as "11, 21", translating each trimmed number and
            // joining the results with ", ".
            var teethNumbers = teethNumber.Split(",");
            var sb = new StringBuilder();
            var isParseError = false;
            foreach (var t in teethNumbers)
            {
                if (sb.Length != 0)
                    sb.Append(", ");

                // On the first entry that isn't an integer the loop stops and the original string
                // is returned untranslated.
                if (!(isParseError = !int.TryParse(t.Trim(), out var value)))
                {
                    if (DentalTranslations.ContainsKey(value))
                        sb.Append(DentalTranslations[value]);
                    else
                        sb.Append(value.ToString());
                    continue;
                }
                break;
            }

            if (!isParseError)
                return sb.ToString();
        }

        return teethNumber;
    }

    public Thickness ComputeVisualizationPaddingThickness(int toothNr, DentalNotation currentDentalNotation)
    {
        // Only the notation whose DisplayInformation is "Palm", in any case, gets padding, and all
        // others get zero thickness.
        if (!currentDentalNotation.DisplayInformation.Equals("Palm", StringComparison.OrdinalIgnoreCase))
            return new Thickness();


        // The constructor takes left, top, right, bottom. Tooth 21 gives left 2 and right 2, tooth
        // 31 gives left 2 only, and tooth 45 gives right 2 only.
        double lowerJaw = toothNr >= 11 && toothNr <= 28 || toothNr >= 41 && toothNr <= 48 ? 2 : 0;
        return new Thickness(toothNr >= 21 && toothNr <= 38 ? 2 : 0, 0, lowerJaw, 0);
    }

    public Thickness ComputeVisualizationBorderThickness(int toothNr, DentalNotation currentDentalNotation)
    {
        if (!currentDentalNotation.DisplayInformation.Equals("Palm", StringComparison.OrdinalIgnoreCase))
            return new Thickness();

        // The four values go in as Thickness(left, bottom, rigth, top), so tooth 21 gives
        // Thickness(2, 0, 0, 2) and tooth 45 gives Thickness(0, 2, 2, 0).
        double rigth = toothNr >= 11 && toothNr <= 18 || toothNr >= 41 && toothNr <= 48 ? 2 : 0;
        double left = toothNr >= 21 && toothNr <= 38 ? 2 : 0;
        double top = toothNr >= 11 && toothNr <= 28 ? 2 : 0;
        double bottom = toothNr >= 31 && toothNr <= 48 ? 2 : 0;
        return new Thickness(left, bottom, rigth, top);
    }

    private DentalNotation ResolveDentalNotation(DentalNotation overrrideValue, string settingsValue)
    {
        DentalNotation result = null;

        // If the settings name matches no notation, FDI is used, and with no library and no
        // override the result is null.
        if (overrrideValue != null)
            result = overrrideValue;
        else if (_dentalNotationsLibrary is { })
            result = _dentalNotationsLibrary.DentalNotations.FirstOrDefault(o => o.DisplayInformation == settingsValue)
                     ?? _dentalNotationsLibrary.DentalNotations.FirstOrDefault(o => o.DisplayInformation == "FDI");

        // A null result leaves the previous translation table in place.
        if (result is { })
            _dentalTranslations = result.Translations;

        return result;
    }

    private string GetDentalNotationPostfixForUI(DentalNotation currentDentalNotation)
    {
        // Shows "FDI" unless a table exists and the notation has translations without UseBorder,
        // in which case its DisplayInformation is shown.
        if (DentalTranslations is { } && currentDentalNotation is { })
        {
            if (currentDentalNotation.Translations?.UseBorder ?? true)
                return "FDI";
            return currentDentalNotation.DisplayInformation;
        }

        return "FDI";
    }

    private class Nested
    {
        internal static readonly DentalNotationDataService SingletonInstance = new();

        static Nested()
        {
        }
    }
}
