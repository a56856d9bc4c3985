/*
 * Holds colors, opacities and styles loaded from one watched XML file in lists guarded by a
 * reader-writer lock, and resolves lookups against theme and app-mode variants of each id.
 * LoadStyleAsync starts a file watcher once. On each change the watcher first runs a callback that
 * empties the shared entity registries and the lists, then a callback that deserializes the file,
 * refills the lists, applies an accent color on the UI thread and, on a reload, refreshes all
 * styles. PatchStyleFor swaps default styles for a colored one and records what it replaced so
 * DeletePatches can restore it. A separate dictionary maps info strings, and each change bumps
 * InfoMappingUpdate.
 */
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.XMLUtils;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX.Controls;
using Dental.VisLibPP.XMLUtils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.UI;
using Windows.UI.ViewManagement;
using static Dental.Utils.Resources;

namespace Dental.VisLibPP.Managing
{
  #region -------------------- StyleManager ---------------

  /// <summary>
  /// The private constructor leaves Instance as the only object of this class.
  /// </summary>
  [Singleton]
  public class StyleManager
  {
    public const StringComparison StyleComparison = StringComparison.OrdinalIgnoreCase;

    public const string DarkSuffix = "Dark";
    public const string LightSuffix = "Light";
    public const string AccentColorSuffix = "AppAccentColor";

    /// <summary>
    /// Guards _styles, _patchedStyles, _colors and _opacities; _infoMapping uses its own monitor
    /// lock instead.
    /// </summary>
    private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();
    /// <summary>
    /// Read once when the singleton is built, so the Dark or Light suffix that GetThemedID adds
    /// stays fixed for the life of the process.
    /// </summary>
    private readonly bool _darkTheme = Themer.Instance.GetAppTheme() == Microsoft.UI.Xaml.ElementTheme.Dark;

    private FileChangeWatcher _watcher;
    /// <summary>
    /// Item1 is the patch style, Item2 the themed style it replaced and Item3 the plain style it
    /// replaced; Item2 and Item3 may be null.
    /// </summary>
    private readonly List<Tuple<Style, Style, Style>> _patchedStyles = new List<Tuple<Style, Style, Style>>();
    private readonly List<Style> _styles = new List<Style>();
    private readonly List<XMLColor> _colors = new List<XMLColor>();
    private readonly List<XMLOpacity> _opacities = new List<XMLOpacity>();
    private readonly Dictionary<string, string> _infoMapping = new Dictionary<string, string>();
    /// <summary>
    /// Incremented after every change to the info mappings so observers can react.
    /// </summary>
    public readonly Property<int> InfoMappingUpdate = new Property<int>();

    private StyleManager()
    {
    }

    #region -------------------- Properties -----------------

    public static StyleManager Instance { get; } = new StyleManager();
    /// <summary>
    /// With id "Tooth", dark theme and app mode M, the candidates are "Tooth", "Tooth:Dark",
    /// "M:Tooth" and "M:Tooth:Dark". If either module entry exists, only the module pair is
    /// combined and the plain and themed entries are ignored.
    /// </summary>
    public Style this[string id]
    {
      get
      {
        var darkThemedId = GetThemedID(id);
        var moduleId = GetModuleID(id);
        var moduleThemedId = GetModuleID(darkThemedId);

        Style style;
        Style themedStyle;
        Style moduleStyle;
        Style moduleThemedStyle;
        try
        {
          // Searching under the read lock keeps a concurrent reload or patch from changing the
          // list mid-search.
          _lock.EnterReadLock();

          style = _styles.FirstOrDefault(s => s.ID.Equals(id, StringComparison.OrdinalIgnoreCase));
          themedStyle = _styles.FirstOrDefault(s => s.ID.Equals(darkThemedId, StringComparison.OrdinalIgnoreCase));
          moduleStyle = _styles.FirstOrDefault(s => s.ID.Equals(moduleId, StringComparison.OrdinalIgnoreCase));
          moduleThemedStyle = _styles.FirstOrDefault(s => s.ID.Equals(moduleThemedId, StringComparison.OrdinalIgnoreCase));
        }
        finally
        {
          _lock.ExitReadLock();
        }

        if (moduleThemedStyle == null && moduleStyle == null)
        {
          return Style.Combine(themedStyle, style);
        }

        return Style.Combine(moduleThemedStyle, moduleStyle);
      }
    }

    #endregion -----------------------------------------------

    #region -------------------- Functions ------------------

    /// <summary>
    /// Missing ids fall back to red rather than failing.
    /// </summary>
    public Vortice.Mathematics.Color3 GetColor3(string id) => GetColor(id, Vortice.Mathematics.Colors.Red.ToColor()).ToColor4().ToColor3();
    public Vortice.Mathematics.Color GetColor(string id) => GetColor(id, Vortice.Mathematics.Colors.Red.ToColor());
    public Vortice.Mathematics.Color GetColor(string id, Vortice.Mathematics.Color def)
    {
      var darkThemedId = GetThemedID(id);
      var moduleId = GetModuleID(id);
      var moduleThemedId = GetModuleID(darkThemedId);

      XMLColor color, themedColor, moduleColor, moduleThemedColor;
      try
      {
        _lock.EnterReadLock();
        color = _colors.FirstOrDefault(s => s.Name.Equals(id, StringComparison.OrdinalIgnoreCase));
        themedColor = _colors.FirstOrDefault(s => s.Name.Equals(darkThemedId, StringComparison.OrdinalIgnoreCase));
        moduleColor = _colors.FirstOrDefault(s => s.Name.Equals(moduleId, StringComparison.OrdinalIgnoreCase));
        moduleThemedColor = _colors.FirstOrDefault(s => s.Name.Equals(moduleThemedId, StringComparison.OrdinalIgnoreCase));
      }
      finally
      {
        _lock.ExitReadLock();
      }

      // The app-mode themed entry wins, then app-mode, then themed, then plain.
      var result = moduleThemedColor ?? moduleColor ?? themedColor ?? color;
      return result?.Color ?? def;
    }

    public float? GetOpacity(string id)
    {
      var darkThemedId = GetThemedID(id);
      var moduleId = GetModuleID(id);
      var moduleThemedId = GetModuleID(darkThemedId);

      XMLOpacity opacity, themed, module, moduleThemed;
      try
      {
        _lock.EnterReadLock();
        opacity = _opacities.FirstOrDefault(s => s.Name.Equals(id, StringComparison.OrdinalIgnoreCase));
        themed = _opacities.FirstOrDefault(s => s.Name.Equals(darkThemedId, StringComparison.OrdinalIgnoreCase));
        module = _opacities.FirstOrDefault(s => s.Name.Equals(moduleId, StringComparison.OrdinalIgnoreCase));
        moduleThemed = _opacities.FirstOrDefault(s => s.Name.Equals(moduleThemedId, StringComparison.OrdinalIgnoreCase));
      }
      finally
      {
        _lock.ExitReadLock();
      }

      var result = moduleThemed ?? module ?? themed ?? opacity;
      // Null means none of the four ids has an opacity entry; unlike GetColor there is no default.
      if (result == null) return null;
      return result.Value;
    }

    /// <summary>
    /// "Tooth" becomes "Tooth:Dark" or "Tooth:Light".
    /// </summary>
    private string GetThemedID(string id) => id + ":" + (_darkTheme ? DarkSuffix : LightSuffix);
    /// <summary>
    /// Reads the current app mode on every call, so module ids follow mode changes while the theme
    /// suffix does not.
    /// </summary>
    private string GetModuleID(string id) => AppModeProperty.Value.ToString() + ":" + id;

    public async Task LoadStyleAsync(LTSFile f)
    {
      // Only the first call with a non-null file starts watching; later calls return at once, even
      // with another file.
      if (f == null || _watcher != null) return;
      _watcher = new FileChangeWatcher();
      // A change of app mode triggers a full reload, so module-specific entries such as the accent
      // color are applied again.
      ChangeAppModePropertyEvent.Add(() => _watcher.ReloadAsync());

      await _watcher.StartAsync(await DataStorage.TryGetParentAsync(f), f.Name, async () =>
            {
              // The global entity registries are cleared alongside the lists so entities from the
              // previous load do not linger.
              AllXMLEntities<XMLColor>.Instance.Clear();
              AllXMLEntities<XMLColor4>.Instance.Clear();
              AllXMLEntities<XMLOpacity>.Instance.Clear();
              AllXMLEntities<Style>.Instance.Clear();

              try
              {
                _lock.EnterWriteLock();

                _styles.Clear();
                _patchedStyles.Clear();
                _colors.Clear();
                _opacities.Clear();
              }
              finally
              {
                _lock.ExitWriteLock();
              }
            }, async (reloaded) =>
            {
              var styles = await DataStorage.DeserializeXMLData<XMLStyles>(f);
              var colors = styles?.ListOfColors;
              var opacities = styles?.ListOfOpacities;
              var styleList = styles?.ListOfStyles;
              if (colors != null)
              {
                try
                {
                  _lock.EnterWriteLock();
                  _colors.AddRange(colors);
                }
                finally
                {
                  _lock.ExitWriteLock();
                }
              }

              if (opacities != null)
              {
                try
                {
                  _lock.EnterWriteLock();
                  _opacities.AddRange(opacities);
                }
                finally
                {
                  _lock.ExitWriteLock();
                }
              }

              if (styleList != null)
              {
                Style accentColorStyle;
                try
                {
                  _lock.EnterWriteLock();
                  foreach (var style in styleList)
                  {
                    // Opacity is dropped from every loaded style; opacities come only from the
                    // separate list served by GetOpacity.
                    style.Opacity = null;
                    _styles.Add(style);
                  }
                }
                finally
                {
                  // The write lock must be released before the indexer below takes the read lock,
                  // since a non-recursive ReaderWriterLockSlim throws on entering a read lock
                  // while holding the write lock.
                  _lock.ExitWriteLock();
                }

                // Ambient components in the 0 to 1 range are scaled to bytes with full alpha, so
                // 0.5 becomes 127.
                accentColorStyle = this[AppModeProperty.Value + ":" + AccentColorSuffix];
                if (accentColorStyle != null)
                {
                  // Queued to the UI thread without waiting, so loading continues before the
                  // accent color is applied.
                  AsyncTasks.RunInUINoWait(() =>
                  {
                    Dental.Utils.Extensions.SetAppAccentColor(
                      Color.FromArgb(
                          255,
                          (byte)(accentColorStyle.Ambient.R * 255),
                          (byte)(accentColorStyle.Ambient.G * 255),
                          (byte)(accentColorStyle.Ambient.B * 255)
                      )
                    );
                  });
                }

                // The first load skips the refresh; only later file changes or mode switches make
                // existing objects pick up the new styles.
                if (reloaded)
                {
                  var refresh = D3DApplicationBase.BaseInstance?.RefreshStylesOfAllAsync();
                  if (refresh != null) await refresh;
                }
              }
            });
    }

    /// <summary>
    /// Undoes any earlier patch first so the original styles are back in the list before new ones
    /// are captured. The patch is stored under the themed id of "o:Default", which the indexer's
    /// themed lookup finds.
    /// </summary>
    public void PatchStyleFor(eDentalObject o, Color c)
    {
      DeletePatches(o);
      string id = o.ToString() + ":Default";
      string themedId = GetThemedID(id);

      Style style = Style.Combine(this[id] ?? Style.Empty, Style.Empty);
      // Ambient is a tenth of the color and diffuse the full color: a red byte of 200 gives about
      // 0.078 and 0.784.
      style.Ambient = ScaleColor(c, 0.1f);
      style.Diffuse = ScaleColor(c, 1f);
      style.DiffuseBack = null;
      style.DiffuseFront = null;
      style.DiffuseBlend = null;
      style.RemoveDiffuseBlend = null;
      style.Emissive = null;
      style.Specular = null;
      style.SpecularPower = null;
      style.ID = themedId;

      try
      {
        _lock.EnterWriteLock();

        // Both the plain and themed defaults are removed so only the patch answers for this
        // object, and both are kept in the tuple for restoring.
        var styleToDel = _styles.FirstOrDefault(s => s.ID.Equals(id, StringComparison.OrdinalIgnoreCase));
        var styleThemedToDel = _styles.FirstOrDefault(s => s.ID.Equals(themedId, StringComparison.OrdinalIgnoreCase));
        if (styleThemedToDel != null)
          _styles.Remove(styleThemedToDel);
        if (styleToDel != null)
          _styles.Remove(styleToDel);
        _styles.Add(style);

        _patchedStyles.Add(new Tuple<Style, Style, Style>(style, styleThemedToDel, styleToDel));
      }
      finally
      {
        _lock.ExitWriteLock();
      }
    }

    /// <summary>
    /// Finds the patch by its themed id, removes it and puts back the styles it displaced; the
    /// early return still runs finally and releases the lock.
    /// </summary>
    public void DeletePatches(eDentalObject o)
    {
      try
      {
        _lock.EnterWriteLock();
        string id = o.ToString() + ":Default";
        string themedId = GetThemedID(id);

        var patches = _patchedStyles.FirstOrDefault(p => p.Item1.ID.Equals(themedId, StringComparison.OrdinalIgnoreCase));
        if (patches == null) return;
        _patchedStyles.Remove(patches);
        _styles.Remove(patches.Item1);

        if (patches.Item2 != null) _styles.Add(patches.Item2);
        if (patches.Item3 != null) _styles.Add(patches.Item3);
      }
      finally
      {
        _lock.ExitWriteLock();
      }
    }

    /// <summary>
    /// Maps each byte from 0 to 255 onto 0 to scale; alpha is not copied.
    /// </summary>
    private static XMLColor ScaleColor(Color c, float scale)
    {
      return new XMLColor
      {
        R = scale * c.R / 255f,
        G = scale * c.G / 255f,
        B = scale * c.B / 255f,
      };
    }

    /// <summary>
    /// Follows the chain until a value has no mapping of its own: with A to B and B to C, "A"
    /// returns "C". Unmapped input comes back unchanged.
    /// </summary>
    public string GetInfoMapping(string info)
    {
      if (string.IsNullOrEmpty(info)) return info;
      string result;
      lock (_infoMapping)
      {
        result = info;
        while (_infoMapping.ContainsKey(result))
        {
          result = _infoMapping[result];
        }
      }
      return result;
    }

    /// <summary>
    /// Names are numbered from the current count with two digits, so with two mappings present the
    /// new one maps to "Group03". An existing mapping for the same key is left as it is.
    /// </summary>
    public void AddGroupInfoMapping(string from)
    {
      if (string.IsNullOrEmpty(from)) return;
      lock (_infoMapping)
      {
        if (_infoMapping.ContainsKey(from)) return;
        _infoMapping.Add(from, $"Group{_infoMapping.Count() + 1:00}");
      }
      // The counter is bumped outside the lock.
      InfoMappingUpdate.Set(InfoMappingUpdate.Value + 1);
    }

    public void AddInfoMapping(string from, string to)
    {
      if (string.IsNullOrEmpty(from)) return;
      lock (_infoMapping)
      {
        if (_infoMapping.ContainsKey(from))
        {
          // Setting the same target again returns without bumping the counter.
          if (_infoMapping[from] == to) return;
          _infoMapping[from] = to;
        }
        else _infoMapping.Add(from, to);
      }
      InfoMappingUpdate.Set(InfoMappingUpdate.Value + 1);
    }

    public bool HasInfoMapping(string from)
    {
      if (string.IsNullOrEmpty(from)) return false;
      lock (_infoMapping)
      {
        return _infoMapping.ContainsKey(from);
      }
    }

    public void RemoveInfoMapping(string from)
    {
      if (string.IsNullOrEmpty(from)) return;
      lock (_infoMapping)
      {
        // The counter is bumped only if a mapping was actually removed.
        if (!_infoMapping.Remove(from)) return;
      }
      InfoMappingUpdate.Set(InfoMappingUpdate.Value + 1);
    }

    public void ClearInfoMappings()
    {
      lock (_infoMapping)
      {
        // Clearing an empty dictionary sends no notification.
        if (!_infoMapping.Any()) return;
        _infoMapping.Clear();
      }
      InfoMappingUpdate.Set(InfoMappingUpdate.Value + 1);
    }

    #endregion -----------------------------------------------
  }

  #endregion ---------------- StyleManager ---------------
}
