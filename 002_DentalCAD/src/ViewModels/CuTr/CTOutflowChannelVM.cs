/*
 * Lets the user place and edit pairs of outflow-channel points on each custom-tray mesh from input
 * slot 0. It can also add a text label that is engraved or embossed, and it finally cuts the
 * channels and the label into the meshes. InitializeAsync suggests channel points and two safe
 * regions per mesh, keyed by the object's position in slot 0. OnShowAsync builds one editable
 * renderer per readable mesh and one text renderer, and SwitchToRendererAsync moves points between
 * the active renderer and the shared dictionaries. CallbackAsync turns completed point pairs into
 * preview bodies, and Restriction keeps picked points inside the painted regions. SaveHistoryAsync
 * and RestoreToolStateAsync write and read that state, and ExecuteCoreAsync applies it to the
 * meshes.
 */
using Core3D_WinRT;
using Dental.CAD.Logic.CuTr;
using Dental.CAD.History;
using Dental.CAD.Messages;
using Dental.CAD.Tools;
using Dental.CAD.ViewModels.BaseClasses;
using Dental.Utils;
using static Dental.Utils.Conversions;
using Dental.Utils.Core;
using Dental.Utils.Core.Async;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.Parameters;
using Dental.VisLib;
using Dental.VisLib.Core;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.FileFormats;
using Dental.VisLibPP.Interaction;
using Dental.VisLibPP.Managing;
using Dental.VisLibPP.Renderers;
using Dental.VisLibPP.Renderers.Primitive;
using Dental.VisLibPP.XMLUtils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using Vortice.Mathematics;
using Matrix4x4 = System.Numerics.Matrix4x4;
using Style = Dental.VisLibPP.XMLUtils.Style;
using Vector3 = System.Numerics.Vector3;
using Vector4 = System.Numerics.Vector4;

namespace Dental.CAD.ViewModels.CuTr;

public class CTOutflowChannelVM: FlipControlledVMBase<EditableMeshRenderer>
{
    /// <summary>
    /// Default of the outer radius, which CallbackAsync gives to the second point of each pair.
    /// </summary>
    public const    float RTop        = 1.4f;
    /// <summary>
    /// Default of the inner radius, which CallbackAsync gives to the first point of each pair.
    /// </summary>
    public const    float RBottom     = 0.8f;
    public const    float MTop        = 2.5f;
    public const    float MBottom     = 0.8f;

    /// <summary>
    /// Upper bound of both radius parameters, and the spacing argument passed to
    /// SuggestCustomTrayOutflowChannelsAsync.
    /// </summary>
    public const    float Distance     = 10f;

    /// <summary>
    /// Keys of the dictionary that SaveHistoryAsync writes and RestoreToolStateAsync reads back;
    /// the last two reuse the property names.
    /// </summary>
    public const    string  TagOutflowChannels              = "json_OutflowChannels",
                            TagAllowedIndices1              = "json_AllowedIndices1",
                            TagAllowedIndices2              = "json_AllowedIndices2",
                            TagShowSafeRegions              = nameof(ShowSafeRegions),
                            TagGenerateOutflowChannels      = nameof(GenerateOutflowChannels);

    /// <summary>
    /// Renderer being edited, swapped atomically in SwitchToRendererAsync; it is null while nothing
    /// is selected and after hiding.
    /// </summary>
    EditableMeshRenderer                _activeRenderer;
    readonly ObservableCollection<EditableMeshRenderer> _renderers = new();
    /// <summary>
    /// Input object shown by each renderer; it is used for the list text, label placement and view
    /// direction.
    /// </summary>
    readonly Dictionary<EditableMeshRenderer, eDentalObject>  _mapping = new();
    /// <summary>
    /// Label preview renderer, created in OnShowAsync and released in OnHideAsync.
    /// </summary>
    readonly SafeAsyncDisposedHandle<RendererBase>            _textRenderer = new();

    /// <summary>
    /// Position of each renderer's object in input slot 0, which is the key into the three
    /// dictionaries below. Objects whose mesh could not be read get no renderer, so these keys can
    /// have gaps.
    /// </summary>
    readonly Dictionary<EditableMeshRenderer, int>  _index = new();

    /// <summary>
    /// Channel points for each slot-0 index, as a flat list of bottom/top pairs. InitializeAsync
    /// suggests them, and UpdateStorageData overwrites them from the renderer.
    /// </summary>
    readonly Dictionary<int, Vector3[]>             _outflowChannels = new();
    /// <summary>
    /// Eroded inner and outer vertex regions for each slot-0 index. They are painted with _color1
    /// and _color2, and Restriction checks picked points against those colors.
    /// </summary>
    readonly Dictionary<int, int[]>                 _allowedIndices1 = new(), _allowedIndices2 = new();

    public enum EMode
    {
        Undefined = -1, Standard = 0, Edit = 1, EditEx = 2, AddRegion = 3, RemoveRegion = 4
    }

    public readonly AsyncUIPropertyS<EMode>         Mode;
    readonly SingleRangeParameter                   _innerRadius, _outerRadius;
    readonly Property<eToolObject>                  _currentTo;
    /// <summary>
    /// Id of the warning shown by Restriction; each new check removes the previous warning first.
    /// </summary>
    static int                                      _messageID;
    /// <summary>
    /// Restriction tells the two safe regions apart only by comparing vertex colors against these
    /// two values.
    /// </summary>
    static readonly     Color                       _color1, _color2;
    public readonly     AsyncUIPropertyS<bool>      ShowSafeRegions;

    public readonly     StringValueParameter        Text;
    public readonly     AsyncUIPropertyS<bool>      GenerateOutflowChannels;
    public  readonly    BoolValueParameter          ImpressionMode;
    public readonly     SingleRangeParameter        FontSize, Depth;
    /// <summary>
    /// The four label settings, in the order Text, ImpressionMode, FontSize, Depth.
    /// </summary>
    public readonly     IValueParameter[]           LabelParameters;
    readonly    string  _unitMM = Resources.GetString("Unit_MM");

    /// <summary>
    /// Read once, for all instances, from the style manager.
    /// </summary>
    static CTOutflowChannelVM()
    {
        _color1 = StyleManager.Instance.GetColor( "CustomTray:Points1Set" );
        _color2 = StyleManager.Instance.GetColor( "CustomTray:Points2Set" );
    }

    public CTOutflowChannelVM() : this ( CtorArgs.Default )
    { }

    public CTOutflowChannelVM( CtorArgs args ) : base( args )
    {
        string unitMM = Resources.GetString( "Unit_MM" );
        // Ranges from 0.1 to Distance (10) in steps of 0.1, with RBottom (0.8) as its default.
        _innerRadius = new SingleRangeParameter( DefaultPrefix( args ) + "@CustomTray_InnerRadius_ParamName", 0.1f, Distance, RBottom, 0.1f ) { Unit = unitMM };
        RegisterParameter( _innerRadius, true );
        // A radius change rebuilds the preview bodies. Because the call is not induced, it also
        // stores the points and adds a history entry.
        _innerRadius.ValueChangedAsync.Add( _ => CallbackAsync( false ) );

        _outerRadius = new SingleRangeParameter( DefaultPrefix( args ) + "@CustomTray_OuterRadius_ParamName", 0.1f, Distance, RTop, 0.1f ) { Unit = unitMM };
        RegisterParameter( _outerRadius, true );
        _outerRadius.ValueChangedAsync.Add( _ => CallbackAsync( false ) );

        // Each point-editing mode attaches Restriction, so picked points are checked against the
        // safe-region colors; the two region modes select vertices by region instead.
        OnToothObject standard  = new OnToothObject( "outflowchannelvoidrequirement" ) { Kind = OnToothObject.EKind.Void, PointRestrictionsOddEven = { new PointRenderer.RestrictionOddEven( Restriction ) } },
                      edit      = new OnToothObject( "outflowchannelpointsrequirement" ) { Kind = OnToothObject.EKind.Edit, PointRestrictionsOddEven = { new PointRenderer.RestrictionOddEven( Restriction ) } },
                      editEx    = new OnToothObject( "outflowchannelpointsexrequirement" ) { Kind = OnToothObject.EKind.EditEx, PointRestrictionsOddEven = { new PointRenderer.RestrictionOddEven( Restriction ) } },
                      addRegion = new OnToothObject( "outflowchanneladdrequirement" ) { VerticesSelection = OnToothObject.EVerticesSelection.Region },
                      removeRegion = new OnToothObject( "outflowchannelremoverequirement" ) { VerticesSelection = OnToothObject.EVerticesSelection.Region };

        // Applying a mode sets the matching editing mode on the main 3D view; Undefined matches no
        // case and changes nothing.
        Mode = new AsyncUIPropertyS<EMode>( UID( nameof( Mode ) ), new AsyncUIPropertyCA<EMode>(async ( _, self ) => {
            D3DApp target = App.Current.D3DMain;
            switch( self.Value )
            {
                case EMode.Standard : await target.EditingMode.SetAsync( standard ); break;
                case EMode.Edit : await target.EditingMode.SetAsync( edit ); break;
                case EMode.EditEx : await target.EditingMode.SetAsync( editEx ); break;
                case EMode.AddRegion : await target.EditingMode.SetAsync( addRegion ); break;
                case EMode.RemoveRegion : await target.EditingMode.SetAsync( removeRegion ); break;
            }
        } ));

        // Tool object that tags this tool's renderers, recomputed from the application mode
        // through ToolObjectOf.
        _currentTo = new Property<eToolObject>( AutoCompute.Get<eToolObject, EAppMode>( Resources.AppModeProperty, ToolObjectOf ) );

        // Repaints the active renderer's safe regions and adds a history entry only when the code
        // flag is false.
        ShowSafeRegions = new AsyncUIPropertyS<bool>( UID( TagShowSafeRegions ), new AsyncUIPropertyCA<bool>( ( _, code, self )  => {
            UpdateShowSafeRegions();
            return code ? Task.CompletedTask : SaveHistoryAsync( "HistoryItem_CTOutflowChannel_SafeMargins" );
        }, null, true ) );

        Text = new StringValueParameter( DefaultPrefix( args ) + "@CustomTray_Text_ParamName", string.Empty );
        RegisterParameter( Text, false );
        // The label preview is refreshed even on a held change; only the history entry is skipped
        // then.
        Text.ValueChangedAsync.Add( async _ => {
            await RefreshTextAsync();
            if( _.Hold )
                return;
            await SaveHistoryAsync( "HistoryItem_CTOutflowChannel_ModifyText".FormatResourceStringWithValues( null, new[] { Text.Value } ), "Text##wait##NO_ONE_WILL_MATCH_THIS STRING" );
        } );

        ImpressionMode = new BoolValueParameter( DefaultPrefix( args ) + "@CustomTray_ImpressionMode_ParamName", true );
        RegisterParameter( ImpressionMode, false );
        ImpressionMode.ValueChangedAsync.Add( async _ => {
            await RefreshTextAsync();
            if( _.Hold )
                return;
            await SaveHistoryAsync( ImpressionMode.Value ? "HistoryItem_CTOutflowChannel_SetImpression" : "HistoryItem_CTOutflowChannel_SetExtrusion", "Text##wait##NO_ONE_WILL_MATCH_THIS STRING" );
        } );

        // Ranges from 0.1 to 5 in steps of 0.1, with a default of 1.
        FontSize = new SingleRangeParameter( DefaultPrefix( args ) + "@CustomTray_FontSize_ParamName", 0.1f, 5f, 1f, 0.1f ) { Unit = _unitMM };
        RegisterParameter( FontSize, false );
        // A held change returns at once, with neither a preview refresh nor a history entry.
        FontSize.ValueChangedAsync.Add( async _ => {
            if( _.Hold )
                return;
            await RefreshTextAsync();
            await SaveHistoryAsync( "HistoryItem_CTOutflowChannel_ModifyFontSize".FormatResourceStringWithValues( new[] { FontSize.Value }, null ), "Text##wait##NO_ONE_WILL_MATCH_THIS STRING" );
        } );

        // Ranges from 0.05 to 5 in steps of 0.05, with a default of 1.5.
        Depth = new SingleRangeParameter( DefaultPrefix( args ) + "@CustomTray_Depth_ParamName", 0.05f, 5f, 1.5f, 0.05f ) { Unit = _unitMM };
        RegisterParameter( Depth, false );
        Depth.ValueChangedAsync.Add( async _ => {
            if( _.Hold )
                return;
            await RefreshTextAsync();
            await SaveHistoryAsync( "HistoryItem_CTOutflowChannel_ModifyDepth".FormatResourceStringWithValues( new[] { Depth.Value }, null ), "Text##wait##NO_ONE_WILL_MATCH_THIS STRING" );
        } );

        LabelParameters = new IValueParameter[] { Text, ImpressionMode, FontSize, Depth };

        // Switching the active renderer off and back on reapplies interactivity, stored points,
        // safe-region colors and preview bodies under the new value. A history entry follows only
        // when the code flag is false.
        GenerateOutflowChannels = new AsyncUIPropertyS<bool>( UID( TagGenerateOutflowChannels ), new AsyncUIPropertyCA<bool>(async ( _, code, self) => {
            EditableMeshRenderer r = _activeRenderer;
            await SwitchToRendererAsync( null );
            await SwitchToRendererAsync( r );
            if( !code )
            {
                await SaveHistoryAsync( "HistoryItem_CTOutflowChannel_CreateChannels" );
            }
        } ));

        AddCondition( VerifiedEverything );
    }

    protected override ObservableCollection<EditableMeshRenderer> GetAdapterDataOnce() => _renderers;
    protected override Task AdapterCallbackImplAsync( EditableMeshRenderer selValue, int selIndex ) => SwitchToRendererAsync( selValue );
    /// <summary>
    /// The list text names the mapped object, and no selection (-1) gives an empty string.
    /// </summary>
    protected override string AdapterText( EditableMeshRenderer selValue, int selIndex, int a ) => -1 == selIndex ? string.Empty : Resources.GetString( "CuTr_OutflowChannelOn", _mapping.GetValueOrDefault(selValue).DisplayName() );

    public override bool AllowReiteration => false;
    public override bool AllowNoSelection => false;

    /// <summary>
    /// Slots 0 to 3 hold the input objects and are hidden, because the editable renderers show
    /// copies of the slot-0 meshes.
    /// </summary>
    public override Style GetStyle( int slot, eDentalObject o ) => slot>=0 && slot<=3 ? Style.Invisible : base.GetStyle( slot, o );

    /// <summary>
    /// This tool's renderers are highlighted while selected and cannot be grabbed, so only point
    /// editing changes them.
    /// </summary>
    public override Style GetStyle( RendererBase r ) => r.CurrentToolObject!=_currentTo.Value ? base.GetStyle( r ) : new Style( r == Adapter.SelectedItem.Value ) { CanGrab = false, CanGrabAsWhole = false };

    /// <summary>
    /// Adapter17 tags the text renderer, which is visible only with non-blank label text and an
    /// active mesh.
    /// </summary>
    public override Style GetStyle( eToolObject o ) => o != eToolObject.Adapter17 ? base.GetStyle( o ) : new Style( !string.IsNullOrWhiteSpace( Text.Value ) && _activeRenderer != null );

    /// <summary>
    /// For each slot-0 object, pierces the stored channels when generation is on and then adds the
    /// label, stopping at the first failure. An object with no stored channels, because
    /// InitializeAsync skipped it, fails the whole run.
    /// </summary>
    protected override async Task<bool> ExecuteCoreAsync()
    {
        String text = Text.Value;
        bool success = true;
        foreach( (eDentalObject o, int index) in ConvertInputSlot(0).ToArray().Select((o, i) => (o, i)) )
        {
            if( _outflowChannels.TryGetValue(index, out Vector3[] data) )
            {
                Vector3[] bottoms = new Vector3[data.Length / 2], tops = new Vector3[data.Length / 2];
                // Flat data alternates bottom and top: [b0, t0, b1, t1, ...] becomes bottoms [b0,
                // b1] and tops [t0, t1]. An odd trailing point is never read, because the loop
                // stops before it and the arrays have length data.Length / 2.
                for( int i = 0; i + 1<data.Length; i+=2)
                {
                    bottoms[i/2] = data[i];
                    tops[i/2] = data[i + 1];
                }
                // Flat shading is required only when the mesh was changed, either by piercing or
                // by the label.
                bool enableFlatShading = false;
                if( GenerateOutflowChannels.Value )
                {
                    // The arguments go tops, bottoms, outer radius, inner radius, matching
                    // CallbackAsync, where the second point of a pair gets the outer radius.
                    if( !await Tools.Tools.PierceCustomTrayOutflowChannelsAsync( o, tops, bottoms, _outerRadius.Value, _innerRadius.Value ) )
                        success = false;
                    else
                    {
                        enableFlatShading = true;
                    }
                }
                // Here success can be false only because piercing this object failed, since any
                // earlier failure already ended the loop.
                if( success )
                {
                    Geometry g = ComputeTextGeometry( text, o );
                    if( g != null )
                    {
                        // Impression mode engraves the label by subtracting its geometry;
                        // otherwise the label is embossed by merging it in.
                        success = ImpressionMode.Value ? await VisLib.Core.Tools.SubtractFromMesh( o, g ) : await VisLib.Core.Tools.MergeToMesh( o, g );
                        enableFlatShading = true;
                    }
                }
                // The attribute is set or removed on every run, so a run that leaves a mesh
                // unchanged also drops it.
                var h = StateMachine.Instance.GetHandleExOf( o );
                if( enableFlatShading )
                    h.AddAttribute( "FlatShadingOnly" );
                else
                    h.RemoveAttribute( "FlatShadingOnly" );
            }
            else
            {
                // This object had no suggestion from InitializeAsync, so execution fails.
                success = false;
            }
            if( !success ) break;
        }
        return success;
    }

    public override async Task OnShowAsync()
    {
        await base.OnShowAsync();

        D3DApp target = App.Current.D3DMain;
        // The text renderer starts with empty buffers; RefreshTextAsync fills it once a mesh is
        // active.
        var textRenderer = new CorelessMeshRenderer( target ) { CurrentToolObject = eToolObject.Adapter17, ExtVertices = Array.Empty<Vertex>(), ExtIndices = Array.Empty<int>() };
        textRenderer.FillBuffers();
        await _textRenderer.SetAsync( textRenderer );
        target.VList.Add( textRenderer );
        // Renderers are rebuilt on every show, so the old mapping of renderers to indices is
        // discarded first.
        _index.Clear();
        foreach( (eDentalObject o, int index) in ConvertInputSlot(0).ToArray().Select((o, i) => (o, i)) )
        {
            // An object whose mesh cannot be read gets no renderer and no entry in _index,
            // _mapping or the list.
            MeshData meshData = await VisLib.Core.Tools.GetMesh( o ).WaitUntilFinishedAndGetResultEx();
            if( meshData == null)
                continue;
            (var data, var indices) = meshData.ConvertFromCore();
            // Tagged with the current tool object, which GetStyle(RendererBase) uses to recognize
            // this tool's renderers.
            var r = new EditableMeshRenderer( target ) { CurrentToolObject = _currentTo.Value, SuppressMessages = true, ExtVertices = data.ToArray(), ExtIndices = indices.ToArray() };
            r.FillBuffers();
            target.VList.Add( r );
            _mapping.Add( r, o );
            await _renderers.UIAddAsync( r );
            _index.Add( r, index );
        }

        target.HideArrows.Set( true );

        // Every show starts in Standard mode.
        await Mode.SetAsync( EMode.Standard, true );

        await Adapter.SetSelectedItemAsync( _renderers.FirstOrDefault() );   // This will call CallbackAsync()
    }

    /// <summary>
    /// The order matters here. Switching to null stores the active renderer's points in
    /// _outflowChannels before the renderers are disposed, so edits survive hiding.
    /// </summary>
    public override async Task OnHideAsync()
    {
        await _textRenderer.SetAsync( null );
        await SwitchToRendererAsync( null );

        await Mode.SetAsync( EMode.Standard, true );

        _mapping.Clear();
        foreach( EditableMeshRenderer r in _renderers )
            await r.DisposeAsync();
        await _renderers.UIClearAsync();

        D3DApp target = App.Current.D3DMain;
        target.HideArrows.Set( false );

        // Drops the camera centre that SwitchToRendererAsync set.
        target.ToCenterOverride = null;

        await base.OnHideAsync();
    }

    /// <summary>
    /// For each slot-0 object, finds the objects in slots 1 to 3 on the same jaw side, then
    /// computes two safe regions and suggested channel points. A failing step logs and skips that
    /// object, leaving it without entries in the three dictionaries.
    /// </summary>
    protected override async Task InitializeAsync()
    {
        CustomTrayCore ctc = CustomTrayCore.Instance;
        _outflowChannels.Clear();
        _allowedIndices1.Clear();
        _allowedIndices2.Clear();
        eDentalObject[] gumAndBases = ConvertInputSlot( 0 ).ToArray(),
                        dentureBorders = ConvertInputSlot( 1 ).ToArray(),
                        bases = ConvertInputSlot(2).ToArray(),
                        jaws = ConvertInputSlot(3).ToArray();
        for( int index = 0; index < gumAndBases.Length; ++index )
        {
            eDentalObject gumAndBase = gumAndBases[index];
            eDentalObject dentureBorder = default;
            // The last matching object wins, and finding no match skips this object.
            foreach( eDentalObject s in dentureBorders )
            {
                if( gumAndBase.IsLower() == s.IsLower() && gumAndBase.IsUpper() == s.IsUpper() )
                    dentureBorder = s;
            }
            if( dentureBorder.IsNull() )
                continue;
            eDentalObject @base = default;
            foreach( eDentalObject s in bases )
            {
                if( gumAndBase.IsLower() == s.IsLower() && gumAndBase.IsUpper() == s.IsUpper() )
                    @base = s;
            }
            if( @base.IsNull() )
                continue;
            eDentalObject jaw = default;
            foreach( eDentalObject s in jaws )
            {
                if( gumAndBase.IsLower() == s.IsLower() && gumAndBase.IsUpper() == s.IsUpper() )
                    jaw = s;
            }
            if( jaw.IsNull() )
                continue;
            float thickness = 0f;
            int[] insidePoly = null;
            // Lower is checked second, so an object that reports both upper and lower takes the
            // lower indices and thickness.
            if( @base.IsUpper() )
            {
                insidePoly = ctc.RemappedUpperIndices.ToArray();
                thickness = ctc.UpperThickness.Value;
            }
            if( @base.IsLower() )
            {
                insidePoly = ctc.RemappedLowerIndices.ToArray();
                thickness = ctc.LowerThickness.Value;
            }
            if( insidePoly == null )
            {
                RunningLog.Instance.WriteLine( "{0} *** Couldn't segment a region inside the polyline", nameof( CTOutflowChannelVM ) );
                continue;
            }
            const float eTop = 3.9f;
            // The outer region is selected around the inner indices at 0.2 and 1.5 times the tray
            // thickness; for example, a thickness of 2 gives 0.4 and 3.
            int[] outsidePoly = await VisLib.Core.Tools.SelectVerticesAsync( gumAndBase, insidePoly, 0.2f * thickness, 1.5f * thickness );
            if( outsidePoly == null )
            {
                RunningLog.Instance.WriteLine( "{0} *** Couldn't segment a region outside the polyline", nameof( CTOutflowChannelVM ) );
                continue;
            }
            // Vertices within 0.1 of the jaw mesh are found here and then removed from the outer
            // region.
            int[] same = await VisLib.Core.Tools.FindSamePointsOn1stMeshAsync( gumAndBase, jaw, 0.1f );
            if( same == null )
            {
                RunningLog.Instance.WriteLine( "{0} *** Couldn't find a same region between jaw and gum and base meshes", nameof(CTOutflowChannelVM) );
                continue;
            }
            // Except also drops duplicate indices.
            outsidePoly = outsidePoly.Except( same ).ToArray();
            const float eBottom = 1.6f;
            // The outer region is eroded in two passes of eTop / 2 (1.95 each), and the inner
            // region once by eBottom (1.6).
            outsidePoly = await Tools.Tools.ErodeMeshRegionAsync( gumAndBase, outsidePoly, eTop / 2f );
            outsidePoly = await Tools.Tools.ErodeMeshRegionAsync( gumAndBase, outsidePoly, eTop / 2f );
            insidePoly = await Tools.Tools.ErodeMeshRegionAsync( gumAndBase, insidePoly, eBottom );
            // Nulls are checked only after all three erosions, so a null from the first outer
            // erosion is passed into the second.
            if( insidePoly == null || outsidePoly == null )
            {
                RunningLog.Instance.WriteLine( "{0} *** Erosion failed", nameof(CTOutflowChannelVM) );
                continue;
            }
            Vector3[] result = await Tools.Tools.SuggestCustomTrayOutflowChannelsAsync( gumAndBase, outsidePoly, insidePoly, Distance);
            if( result == null )
            {
                RunningLog.Instance.WriteLine( "{0} *** Suggestion of the outflow channels failed", nameof(CTOutflowChannelVM) );
                continue;
            }
            // The three dictionaries get an entry for an index together or not at all.
            _outflowChannels.Add( index, result );
            _allowedIndices1.Add( index, insidePoly );
            _allowedIndices2.Add( index, outsidePoly );
            insidePoly = null;
        }
    }

    /// <summary>
    /// Makes set the active renderer. The previous one is unpinned, its points are stored and
    /// cleared, and the new one gets its stored points, safe-region colors, preview bodies and
    /// camera setup. Passing null only deactivates, and passing the current renderer does nothing.
    /// </summary>
    async Task SwitchToRendererAsync( EditableMeshRenderer set )
    {
        EditableMeshRenderer unset = Interlocked.Exchange( ref _activeRenderer, set );
        if( unset == set )
            return;
        D3DApp target = App.Current.D3DMain;
        if( unset != null )
        {
            // Detached first, so later changes to the old renderer no longer reach CallbackAsync.
            unset.MeshContentManipulationEndedAsync.Remove( CallbackAsync );
            await unset.Pinned.SetAsync( false );
            await unset.RefreshToStyle( null );
            // This must run before ClearDataAsync, or the edited points would be lost.
            UpdateStorageData( unset );
            await unset.ClearDataAsync();
            // _activeRenderer already holds the new value, so this hides the label or places it
            // for the new mesh.
            await RefreshTextAsync();
        }
        if( set != null )
        {
            set.SelectByClick.Set( false );
            // With generation off, the mesh is shown but is not interactive, and its points are
            // not displayed.
            bool active = GenerateOutflowChannels.Value;
            await set.IsInteractive.SetAsync( active );
            await set.DisplayContent.SetAsync( active );
            await set.Pinned.SetAsync( active );
            await set.RefreshToStyle( null );
            set.MinuendBody = true;
            // With no stored entry, the renderer keeps whatever points it already holds.
            if( _outflowChannels.TryGetValue( _index[set], out Vector3[] data ) )
            {
                await set.ClearDataAsync();
                foreach( Vector3 pt in data )
                    await set.AddPointAsync( pt );
            }
            UpdateShowSafeRegions( set );
            set.MeshContentManipulationEndedAsync.Add( CallbackAsync );
            // The induced call only syncs the preview bodies, without storing points or adding
            // history.
            await set.TriggerMeshContentManipulationEndedAsync( true );    // Induced version
            await RefreshTextAsync();
            // Centres the view on the active mesh's centroid.
            target.ToCenterOverride = -set.CentroidW;
            // An upper jaw is viewed from the top and a lower jaw from the bottom.
            if( GenerateOutflowChannels.Value )
            {
                eDentalObject o = _mapping.GetValueOrDefault( _activeRenderer );
                if( o.IsUpper() )
                {
                    App.Current.D3DMain.SetViewProjection( D3DApp.EViewProjection.TopView );
                }
                if( o.IsLower() )
                {
                    App.Current.D3DMain.SetViewProjection( D3DApp.EViewProjection.BottomView );
                }
            }
        }
        // Null clears the vertex selection renderer when nothing is active.
        target.VertexSelectionRenderer.Set( set );
    }

    /// <summary>
    /// Always resets the vertex colors. Only when safe regions are shown and generation is on does
    /// it paint the inner region with _color1 and then the outer region with _color2, so a vertex
    /// in both regions ends up _color2.
    /// </summary>
    void UpdateShowSafeRegions( EditableMeshRenderer set = null )
    {
        set ??= _activeRenderer;
        if( set == null )
            return;

        set.ResetVertexColors();

        if( !ShowSafeRegions.Value )
            return;
        if( !GenerateOutflowChannels.Value )
            return;

        bool dirty = false;
        if( _allowedIndices1.TryGetValue(_index[set], out int[] allowedIndices1) )
        {
            Vertex[] vertices = set.ExtVertices;
            foreach( int allowedIndex in allowedIndices1 )
            {
                // The vertex is copied out, recolored and written back into the array.
                Vertex vertex = vertices[allowedIndex];
                vertex.Color = _color1;
                vertices[allowedIndex] = vertex;
            }
            dirty = true;
        }
        if( _allowedIndices2.TryGetValue( _index[set], out int[] allowedIndices2 ) )
        {
            Vertex[] vertices = set.ExtVertices;
            foreach( int allowedIndex in allowedIndices2 )
            {
                Vertex vertex = vertices[allowedIndex];
                vertex.Color = _color2;
                vertices[allowedIndex] = vertex;
            }
            dirty = true;
        }

        // The vertex buffer is uploaded only if a region was painted.
        if( dirty )
        {
            set.UpdateVertexBuffer( false, true, true );
        }
    }

    /// <summary>
    /// Stores the renderer's current points under its slot-0 index, replacing any earlier entry.
    /// </summary>
    void UpdateStorageData( EditableMeshRenderer r )
    {
        _outflowChannels.AddOrReplace( _index[r], r.GetPoints().ToArray() );
    }

    /// <summary>
    /// Rebuilds the preview bodies from completed point pairs. An induced call stops there;
    /// otherwise the points are stored and a history entry is added.
    /// </summary>
    async Task CallbackAsync( bool induced = false)
    {
        EditableMeshRenderer r = _activeRenderer;
        if( r == null )
            return;

        List<Vector3> result = r.GetPoints();
        // With generation off, the list becomes empty, so zero bodies are synced.
        if( !GenerateOutflowChannels.Value )
            result.Clear();
        // An odd count means a pair is only half placed, and returning keeps the previous bodies.
        // For example, 5 points change nothing, and a sixth point gives 3 bodies.
        if( 1 == ( result.Count & 1) )
            return;

        float outerRadius = _outerRadius.Value, innerRadius = _innerRadius.Value;
        // The inner radius never exceeds the outer one; for example, inner 2 and outer 1.4 both
        // become 1.4.
        innerRadius = Math.Min( innerRadius, outerRadius );
        List<BoundingBodyCPU> bodies = new(result.Count >> 1);
        for( int index = 0; index < result.Count; index += 2 )
        {
            Vector3 ptA = result[index], ptB = result[index + 1];
            // The second point of each pair gets the outer radius and the first point gets the
            // inner radius.
            bodies.Add( new BoundingOutflowChannel() { Op = BoundingBodyGPU.EOp.Union, PointA = ptB, PointB = ptA, RadiusA = outerRadius, RadiusB = innerRadius } );
        }
        r.SyncBoundingBodies( bodies );

        if( induced )
            return;
        UpdateStorageData( r );
        await SaveHistoryAsync( "HistoryItem_CTOutflowChannel_Modify" );
    }

    /// <summary>
    /// Judges a picked point by the color of the vertex nearest the hit. With oddEven true the
    /// vertex must have _color2 and not _color1, and with oddEven false it must have _color1 and
    /// not _color2. Every point passes while safe regions are hidden, and a hit with no nearest
    /// vertex is rejected.
    /// </summary>
    public bool Restriction( HitTestResult h, bool oddEven )
    {
        D3DApp.RemovePopup( ref _messageID );
        if( !ShowSafeRegions.Value )
            return true;
        RendererBase r = h.Renderer;
        int index = h.GetVertexClosestToHit();
        if( index == -1)
            return false;
        Vertex[] vertices = r.ExtVertices;
        Vertex vertex = vertices[index];
        bool c = vertex.Color == _color1, _c = vertex.Color == _color2, n = ( c != oddEven && _c == oddEven), _n = ( _c != oddEven && c == oddEven);
        // The warning appears only when the vertex matches neither color or both; a vertex in the
        // opposite region is rejected without a message.
        if( !( n || _n ) )
        {
            _messageID = D3DApp.AddPopup( Resources.GetString( oddEven ? "CustomTray_Text_WarningPt1" : "CustomTray_Text_WarningPt2" ), 5000 );
        }
        return n;
    }

    /// <summary>
    /// Rebuilds the label preview for the active mesh. Blank text or no active mesh only restyles
    /// the renderer, which GetStyle hides, and geometry that cannot be computed empties its
    /// buffers.
    /// </summary>
    async Task RefreshTextAsync()
    {
        if( _textRenderer.IsNull() )
            return;
        var text = Text.Value;
        RendererBase r = _textRenderer.Value;
        if( string.IsNullOrWhiteSpace( text ) || _activeRenderer == null )
        {
            await r.RefreshToStyle( null );
            return;
        }
        var o = _mapping.GetValueOrDefault( _activeRenderer );
        Geometry g = ComputeTextGeometry( text, o );
        if( g!= null )
        {
            D3DApp target = App.Current.D3DMain;
            await g.ApplyAsync( r, target, 0U );
            await r.RefreshToStyle( null );
            // In impression mode the label preview is marked as a body to subtract, matching what
            // ExecuteCoreAsync does.
            r.SubtrahendBody = ImpressionMode.Value;
        }
        else
        {
            r.ExtIndices = Array.Empty<int>();
            r.ExtVertices = Array.Empty<Vertex>();
            r.FillBuffers();
        }
    }

    /// <summary>
    /// Builds the label frame from the jaw side's stored position and extents, then vectorizes the
    /// text. It returns null for empty text or a zero extent, which also covers an object that is
    /// neither upper nor lower, since all three vectors are zero then.
    /// </summary>
    Geometry ComputeTextGeometry( string text, eDentalObject o )
    {
        if( string.IsNullOrEmpty( text ) )
            return null;
        CustomTrayCore ctc = CustomTrayCore.Instance;
        Vector3 p = o.IsUpper() ? ctc.UpperLabelPosition.Value : o.IsLower() ? ctc.LowerLabelPosition.Value : Vector3.Zero,
                v = o.IsUpper() ? ctc.UpperLabelXExtent.Value : o.IsLower() ? ctc.LowerLabelXExtent.Value : Vector3.Zero,
                u = o.IsUpper() ? ctc.UpperLabelYExtent.Value : o.IsLower() ? ctc.LowerLabelYExtent.Value : Vector3.Zero;
        if( v.IsZero() )
            return null;
        if( u.IsZero() )
            return null;
        v = v.PatchedNormalize();
        u = u.PatchedNormalize();
        // The y axis is negated before w is formed as v × u. Rows 1 to 3 thus become x, negated y
        // and their cross product, with the origin at the label position.
        u *= -1f;
        Vector3 w = v.PatchedCross(u);
        Matrix4x4 m = Matrix4x4.Identity;
        m.SetRow1(new Vector4(v, 0f));
        m.SetRow2( new Vector4(u, 0f));
        m.SetRow3( new Vector4(w, 0f));
        m.Translation = p;
        // The font is fixed, while size and extrusion depth come from the FontSize and Depth
        // parameters.
        return App.Current.D3DMain.VectorizeText( text, "Calibri", FontSize.Value, m, Depth.Value );
    }

    /// <summary>
    /// Adds a history entry holding the three dictionaries and the two flags, and does nothing
    /// while history is being restored.
    /// </summary>
    async Task SaveHistoryAsync( string id, string name = null )
    {
        if( HistoryManager.Instance.IsRestoring )
            return;
        Dictionary<string, object> dict = new()
        {
            { TagOutflowChannels, _outflowChannels },
            { TagAllowedIndices1, _allowedIndices1 },
            { TagAllowedIndices2, _allowedIndices2 },
            { TagShowSafeRegions, ShowSafeRegions.Value },
            { TagGenerateOutflowChannels, GenerateOutflowChannels.Value },
        };
        await HistoryManager.AddHistoryItemAsync( this, id, dict, false, name );
    }


    protected override async Task RestoreToolStateAsync( RestoreToolStateMessage e )
    {
        // If any of the three dictionaries is missing, the method returns with no change; the
        // missing flags default to safe regions shown and generation off.
        e.ParseSafely( TagOutflowChannels, out Dictionary<int, Vector3[]> outflowChannels );
        if( outflowChannels == null ) return;
        e.ParseSafely( TagAllowedIndices1, out Dictionary<int, int[]> allowedIndices1 );
        if( allowedIndices1 == null ) return;
        e.ParseSafely( TagAllowedIndices2, out Dictionary<int, int[]> allowedIndices2 );
        if( allowedIndices2 == null ) return;
        e.ParseSafely( TagShowSafeRegions, out bool showSafeRegions, true, Conversions.AsBool );
        e.ParseSafely( TagGenerateOutflowChannels, out bool generateOutflowChannels, false, Conversions.AsBool );
        EditableMeshRenderer r = _activeRenderer;
        // Deactivating first stores the old renderer's points, which the restored data then
        // overwrites; switching back afterwards loads the restored points into the renderer.
        await SwitchToRendererAsync( null );
        // The fields are readonly, so they are emptied and refilled rather than replaced.
        _outflowChannels.Clear();
        foreach( (int k, Vector3[] v) in outflowChannels ) _outflowChannels.Add( k, v );
        _allowedIndices1.Clear();
        foreach( (int k, int[] v) in allowedIndices1 ) _allowedIndices1.Add( k, v );
        _allowedIndices2.Clear();
        foreach( (int k, int[] v) in allowedIndices2 ) _allowedIndices2.Add( k, v );
        await ShowSafeRegions.SetAsync( showSafeRegions, false, false );
        await GenerateOutflowChannels.SetAsync( generateOutflowChannels, false, false );
        await SwitchToRendererAsync( r );
    }

    /// <summary>
    /// Advanced maps to Adapter12, Expert to Adapter13, and any other mode to Adapter11.
    /// </summary>
    internal static eToolObject ToolObjectOf( EAppMode appMode )
    {
        eToolObject result = eToolObject.Adapter11;
        switch( appMode )
        {
            case EAppMode.Advanced : result = eToolObject.Adapter12; break;
            case EAppMode.Expert : result = eToolObject.Adapter13; break;
        }
        return result;
    }
}
