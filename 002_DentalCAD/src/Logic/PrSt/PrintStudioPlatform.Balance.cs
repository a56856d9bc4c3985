/*
 * Balances material use across the plungers of a print platform by adding filler items to lighter
 * plungers until each is close to the heaviest one. BalanceImplAsync first removes earlier filler
 * items, refreshes plunger weights through RefreshWeightsAsync, and then sizes and assigns a new
 * filler item for each plunger that falls short. When called with interaction, the filler is sized
 * as a sphere on a support, and the platform is then laid out, height-equalized and restyled. The
 * rest of the class part holds check-state flags, labels and two serialized mesh maps.
 */
using Dental.CAD.History;
using Dental.Utils;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using static Dental.Utils.BusyMessage;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

namespace Dental.CAD.Logic.PrSt;

public partial class PrintStudioPlatform : SerializedPropertyChangedBase, IPrintStudioChecked
{

    public async Task BalanceImplAsync(bool interaction = false)
    {
        // The progress region is disposed on every exit path, including the early return when the
        // plungers are already balanced.
        using (new Region(Resources.GetString("PrintStudio_Progress_Balance"), false))
        {
            PrintStudioCore core = PrintStudioCore.Instance;
            bool changed = false;

            // Any item with a BalancingMass is a filler from an earlier run. All of them are
            // removed first, so a new balance always starts from the real load.
            var plus = await Plungers.Source.FromUIAsync();
            foreach (PrintStudioPlunger plu in plus)
            {
                // Items are gathered first and unassigned afterwards, so no item is removed while
                // the loop is still walking that plunger's list.
                List<PrintStudioItem> toRemove = new List<PrintStudioItem>();
                foreach (PrintStudioItem pi in await plu.Items.Source.FromUIAsync())
                {
                    if (pi.BalancingMass.Value != null)
                    {
                        toRemove.Add(pi);
                    }
                }
                foreach (PrintStudioItem pi in toRemove)
                {
                    changed = true;
                    await core.UnassignItemAsync(pi, true);
                }
            }

            // Weights are refreshed here because the removals above change each plunger's mass.
            await RefreshWeightsAsync();

            float minMass = float.MaxValue;
            float maxMass = float.MinValue;
            foreach (PrintStudioPlunger plu in await Plungers.Source.FromUIAsync())
            {
                // After an import the exact mass is used; otherwise the estimated mass is used.
                // The loop below must pick the same way so that its differences match minMass and
                // maxMass.
                float mass = core.AfterImport.Value ? plu.ExactMassUsage.Value : plu.MassUsage.Value;
                minMass = MathF.Min(minMass, mass);
                maxMass = MathF.Max(maxMass, mass);
            }
            float difference = maxMass - minMass;
            // If the spread is within this tolerance, nothing is added. A history entry is still
            // written when earlier fillers were removed.
            if (difference <= 0.10113376f)
            {
                if (changed)
                {
                    await HistoryManager.AddHistoryItemAsync(App.Current.MainViewModel.ActiveVM.Value, "HistoryItem_Balanced");
                }
                return;
            }

            List<PrintStudioItem> toBalance = new List<PrintStudioItem>();

            foreach (PrintStudioPlunger plu in await Plungers.Source.FromUIAsync())
            {
                float mass = core.AfterImport.Value ? plu.ExactMassUsage.Value : plu.MassUsage.Value;
                // Each plunger is topped up to the heaviest one. For example, masses of 1.0 and
                // 1.5 give addMass 0.5 for the lighter plunger, and addVolume = 0.5 / 0.00097 -
                // 56.548668 ≈ 458.9.
                float addMass = maxMass - mass;

                if (addMass <= 0.10113376f)
                {
                    continue;
                }

                float addVolume = addMass / 0.00097f - 56.548668f;

                if (interaction)
                {
                    addVolume += 56.548668f;
                    float angle = 90f * MathF.PI / 180f;

                    // For each item, the highest Z of its mesh vertices is taken in world space,
                    // using one task per item. Items without a renderer count as negative
                    // infinity, and so does an empty plunger.
                    var tops = await Task.WhenAll(plu.Items.Select(item => Task.Run(() =>
                    {
                        var rnd = item.MeshRenderer;
                        if (rnd == null) return float.NegativeInfinity;

                        var m = rnd.VisibleWorld;
                        var transformed = rnd.ExtVertices.Select(v =>
                            Vector3.Transform(v.Position, m).Z);

                        return transformed.Max();
                    })));

                    float top = tops.DefaultIfEmpty(float.NegativeInfinity).Max();
                    float h = top - plu.Height.Value;
                    float r = 1.5f;

                    float sinA = MathF.Sin(angle);

                    // This step solves a·R³ + c·R + d = 0 for the sphere radius R with Cardano's
                    // formula, after dividing by a to get R³ + pR + q = 0. When desc is negative,
                    // no real root is taken and addVolume and addMass keep the values set above.
                    float a = 4f / 3f * MathF.PI;
                    float c = -MathF.PI * r * r * (1 + sinA) / sinA;
                    float d = -addVolume + h * MathF.PI * r * r / sinA;

                    float p = c / a;
                    float q = d / a;
                    float desc = q * q / 4 + p * p * p / 27;

                    if (desc >= 0)
                    {
                        float u1 = -q / 2 + MathF.Sqrt(desc);
                        float u2 = -q / 2 - MathF.Sqrt(desc);
                        float R = MathF.Sign(u1) * MathF.Pow(MathF.Abs(u1), 1 / 3f) +
                                  MathF.Sign(u2) * MathF.Pow(MathF.Abs(u2), 1 / 3f);

                        addVolume = 4f * MathF.PI * R * R * R / 3f;
                        // addMass is recomputed from the sphere volume, so it can differ from the
                        // exact deficit. The check below drops the filler if it would overshoot
                        // the heaviest plunger by more than the tolerance.
                        addMass = (addVolume + 56.548668f) * 0.00097f;
                    }

                    if (!(mass + addMass <= maxMass + 0.027426103f))
                    {
                        continue;

                    }
                }
                else
                {
                    // addMass equals maxMass - mass here, so this test only fails through float
                    // rounding beyond 0.01.
                    if (mass + addMass > maxMass + 0.01f)
                    {
                        continue;
                    }
                }

                // The filler has no source file. It is marked by its BalancingMass, and it takes
                // its material and color from the plunger it joins.
                PrintStudioItem pi = new PrintStudioItem(null);
                pi.BalancingMass.Set(addMass);
                await pi.ProcessExtFilesAsync(true);
                pi.Volume.Set(addVolume);
                pi.Material.Set(plu.Material.Value);
                pi.ToothColor.Set(plu.MaterialColor.Value);

                await core.AssignItemAsync(plu, pi, true);

                if (interaction)
                {
                    await pi.GetOrCreateRendererAsync();
                    await core.AutoDetectConnectorPointsAsync(pi);
                }

                toBalance.Add(pi);

                changed = true;
            }

            if (interaction)
            {
                // With interaction, the fillers have changed the layout. The platform is laid out
                // again and heights are equalized before each filler's connector is updated.
                LaidOit.Set(false);
                await AutomaticLayoutAsync(false, true, false);
                await AfterAutomaticLayoutAsync();
                await core.EqualizeHeightPlatformAsync(this);

                foreach (PrintStudioItem pi in toBalance)
                {
                    await pi.UpdateConnectorAsync();
                    await pi.AnalysisIsPerformed.SetAsync(true);
                    // Fillers are constrained exactly when free editing is off.
                    pi.ConstrainedMode.Set(!PrintStudioCore.Instance.FreeEditing.Value);
                }

                await core.LayoutModifiedAsync.InvokeAsync();

                foreach (PrintStudioItem pi in core.EnumItems())
                {
                    pi.UpdateDataPaths();
                }

                await RefreshToStyleAsync(true);
            }

            if (changed)
            {
                await HistoryManager.AddHistoryItemAsync(App.Current.MainViewModel.ActiveVM.Value, "HistoryItem_Balanced");
            }
        }
    }

    /// <summary>
    /// Each plunger recomputes its own weights, one after another.
    /// </summary>
    public async Task RefreshWeightsAsync()
    {
        var plus = await Plungers.Source.FromUIAsync();
        foreach (var plu in plus)
        {
            await plu.RefreshWeightsAsync();
        }
    }


    /// <summary>
    /// These flags and labels are getter-only, so they can only be assigned in a constructor.
    /// </summary>
    public UIPropertyS<bool> OverhangsDetected
    {
        get;
    }
    public UIPropertyS<bool> AirBubblesDetected
    {
        get;
    }
    public UIPropertyS<bool> CollisionsDetected
    {
        get;
    }
    public UIPropertyS<bool> PartialCollisionsDetected
    {
        get;
    }
    public UIPropertyS<bool> SeamLineCollisionsDetected
    {
        get;
    }
    public UIPropertyS<bool> NarrowConnectorDetected
    {
        get;
    }
    public UIPropertyS<bool> BadConnectorDetected
    {
        get;
    }
    public UIPropertyS<bool> NotReady
    {
        get;
    }
    public UIPropertyS<bool> PlungerCollisionsDetected
    {
        get;
    }
    public UIPropertyS<bool> HasUncontrolledPrepLine
    {
        get;
    }
    public UIPropertyC<string> PlatformNr
    {
        get;
    }
    public UIPropertyC<string> PlungerNr
    {
        get;
    }
    public UIPropertyC<string> ItemNr
    {
        get;
    }
    public UIPropertyC<string> Address
    {
        get;
    }

    /// <summary>
    /// Serialized to JSON even though the setter is private.
    /// </summary>
    [JsonProperty]
    public int[] MeshHandleMap
    {
        get;
        private set;
    }

    [JsonProperty]
    public int[] MeshIndicesMap
    {
        get;
        private set;
    }
    public string ActualPressProgramBackup
    {
        get;
        private set;
    }


}
