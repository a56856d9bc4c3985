/*
 * Wraps one ExportItem as a selectable entry for EncodeSaveViewModel. Selection starts from the
 * item's Default flag, and each change refreshes styling on slot 1 of the context.
 */
using Dental.Utils;
using Dental.Utils.Library.ExternalApps;
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;

namespace Dental.CAD.ViewModels.Encode;

public class ExportCADInVM : Contexted<ExportItem , EncodeSaveViewModel>
{
    public readonly AsyncUIPropertyS<bool> IsSelected;

    public readonly UIPropertyC<string> DisplayName;

    public ExportCADInVM( ExportItem m , EncodeSaveViewModel context ) : base( m , context )
    {
        IsSelected = new AsyncUIPropertyS<bool>( UID( nameof( IsSelected ) ) , new AsyncUIPropertyCA<bool>( async ( _ , _ , _ ) =>
        {
            await Context!.RefreshStyleOnSlotAsync( 1 );
        } , null , m.Default ) );

        // The label comes from the resource key "EncodeExportType_" followed by the item's Type.
        DisplayName = new UIPropertyC<string>( UID( nameof( DisplayName ) ) , new UIPropertyCA<string>( defaultValue: Resources.GetString( $"EncodeExportType_{m.Type}" ) ) );
    }
}
