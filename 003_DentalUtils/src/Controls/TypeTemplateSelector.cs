/*
 * Picks a DataTemplate for an item by walking the types that GetTypeHierarchy yields and looking
 * up resource keys built from each type name. The lookup tries an app-mode prefix, optionally with
 * a DataGrid: marker, and falls back to wildcard generic keys. The first hit is cached and
 * returned. The cache is cleared whenever the app mode changes.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;

namespace Dental.Utils.Controls
{
    /// <summary>
    ///     The template selector
    /// </summary>
    public class TypeTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Keyed without the mode prefix, so its entries are valid only for the current app mode;
        /// the constructor's handler empties it on each mode change.
        /// </summary>
        private readonly IDictionary<string, DataTemplate> _cache = new Dictionary<string, DataTemplate>();

        /// <summary>
        ///     Ctor
        /// </summary>
        public TypeTemplateSelector()
        {
            // The handler must return a Task, so it returns a completed one after clearing.
            Resources.ChangeAppModePropertyEvent.Add(() =>
            {
                _cache.Clear();
                return System.Threading.Tasks.Task.CompletedTask;
            });
        }

        /// <summary>
        ///     Gets a template by type.
        /// </summary>
        /// <param name="t"></param>
        /// <param name="dg"></param>
        /// <returns></returns>
        public DataTemplate GetTemplateForType(Type t, bool dg)
        {
            // Types are tried in the order the hierarchy yields them, and the first type with any
            // matching resource wins.
            foreach (var type in t.GetTypeHierarchy())
            {
                var key = type.ToString();
                // Example: a Foo.Bar item in a DataGrid container gives key DataGrid:Foo.Bar, so
                // in MGR mode the lookup starts with Manager:DataGrid:Foo.Bar.
                if (dg)
                    key = "DataGrid:" + key;

                string prefix;
                // Several editor modes share LibraryEditor:, and several modes share CAD:;
                // unlisted modes use no prefix, so both lookups use the bare key.
                switch (Resources.AppModeProperty.Value)
                {
                    case EAppMode.MGR:
                        prefix = "Manager:";
                        break;
                    case EAppMode.ENC:
                        prefix = "Encode:";
                        break;
                    case EAppMode.DSP:
                        prefix = "Scanner:";
                        break;
                    case EAppMode.ToothEditor:
                    case EAppMode.SetupEditor:
                    case EAppMode.LibraryEditor:
                        prefix = "LibraryEditor:";
                        break;
                    case EAppMode.BDS:
                    case EAppMode.TPS:
                    case EAppMode.FCT:
                    case EAppMode.CAD:
                    case EAppMode.PMP:
                        prefix = "CAD:";
                        break;
                    case EAppMode.GNA:
                        prefix = "GNA:";
                        break;
                    case EAppMode.CUT:
                        prefix = "CUT:";
                        break;
                    case EAppMode.TRX:
                        prefix = "TRX:";
                        break;
                    case EAppMode.T4A:
                        prefix = "T4A:";
                        break;
                    case EAppMode.PRS:
                        prefix = "PRS:";
                        break;

                    default:
                        prefix = "";
                        break;
                }

                //Check cached item
                if (_cache.TryGetValue(key, out var cachedDataTemplate))
                    return cachedDataTemplate;

                //Get new item
                var dt = Resources.GetResource<DataTemplate>(prefix + key) ?? Resources.GetResource<DataTemplate>(key);
                // Lookup order: prefix+key, bare key, then the wildcard forms of each.
                if (dt is null)
                {
                    // The greedy pattern spans from the first [ to the last ], e.g.
                    // CAD:List`1[Foo.Bar] becomes CAD:List`1[*], so one template can serve every
                    // generic argument.
                    var modRes = Regex.Replace(prefix + key, @"\[.+\]", "[*]");
                    // The lookup runs only when the name actually had brackets.
                    if (string.Compare(modRes, prefix + key, StringComparison.Ordinal) != 0)
                        dt = Resources.GetResource<DataTemplate>(modRes);
                }

                if (dt is null)
                {
                    var modRes = Regex.Replace(key, @"\[.+\]", "[*]");
                    if (string.Compare(modRes, key, StringComparison.Ordinal) != 0)
                        dt = Resources.GetResource<DataTemplate>(modRes);
                }

                // With no match for this type, its base type is tried next.
                if (dt is null) continue;

                //Add to cache
                _cache.Add(key, dt);
                return dt;
            }

            // Null means no type in the hierarchy had a template.
            return null;
        }


        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            // Containers tagged DataGrid get the DataGrid: variant of the keys.
            return GetTemplateForType(item?.GetType(),
                (container as ContentControl)?.Tag?.ToString() == "DataGrid");
        }
    }
}
