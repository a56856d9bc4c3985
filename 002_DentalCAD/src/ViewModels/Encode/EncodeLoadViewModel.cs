/*
 * Encode load step that extends LoadJawsViewModel. It copies the loaded jaw files and the frozen
 * transforms into the AbutmentCollection singleton and records a history item for each load.
 * Alignment has two paths: a joint one, used when the scans are flagged as registered together and
 * both jaws are present, and a per-jaw one otherwise. The same flag sets or clears a state machine
 * attribute once execution succeeds.
 */
using Dental.CAD.History;
using Dental.CAD.Messages;
using Dental.CAD.Logic.Encode;
using Dental.CAD.Tools;
using Dental.Utils;
using Dental.Utils.Controls;
using Dental.Utils.Core.IO;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLib.Core;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Threading.Tasks;
using Dental.VisLib;
using Dental.VisLib.Application3D;
using Dental.VisLibPP;

namespace Dental.CAD.ViewModels.Encode
{
    public class EncodeLoadViewModel : LoadJawsViewModel
    {
        /// <summary>
        /// User flag meaning the upper and lower scans already share one coordinate frame. It
        /// defaults to true, and every change reruns alignment.
        /// </summary>
        public readonly AsyncUIPropertyS<bool> MeshesRegisteredTogether;

        public EncodeLoadViewModel() : this( CtorArgs.Default ) { }
        public EncodeLoadViewModel( CtorArgs args ) : base( args )
        {
            AddCondition( Aligned );
            MeshesRegisteredTogether = new AsyncUIPropertyS<bool>( UID( nameof( MeshesRegisteredTogether ) ), new AsyncUIPropertyCA<bool>( async ( _, _, _ ) => await AlignAsync(), null, true ) );
        }

        protected override void PostFreeze( eDentalObject o, Matrix4x4 m )
        {
            base.PostFreeze( o, m );

            var collection = AbutmentCollection.Instance;

            // Freeze transforms accumulate. Under the System.Numerics row-vector convention, Value
            // * m applies the stored transform first and then m. Each jaw's matrix only takes
            // freezes of its own object.
            if ( o.IsLower() )
                collection.LowerM.Set( collection.LowerM.Value * m );
            if ( o.IsUpper() )
                collection.UpperM.Set( collection.UpperM.Value * m );
        }

        protected override async Task<bool> ExecuteCoreAsync()
        {
            var status = await base.ExecuteCoreAsync();
            if ( status )
            {
                // Only a successful base execution touches the attribute. On failure the attribute
                // is left as it was, whatever the flag says.
                if(MeshesRegisteredTogether.Value)
                {
                    StateMachine.Instance.AddAttribute( "meshesregisteredtogether" );
                }
                else
                {
                    StateMachine.Instance.RemoveAttribute( "meshesregisteredtogether" );
                }
                
            }
            return status;
        }

        public override async Task<bool> LoadMeshAsync( eDentalObject o, LTSFile file )
        {
            // If the base load fails, no file is stored in AbutmentCollection and no history item
            // is added.
            if ( !await base.LoadMeshAsync( o, file ) )
                return false;

            if ( o.IsUpper() )
                AbutmentCollection.Instance.UpperJawFile.Set( file );

            if ( o.IsLower() )
                AbutmentCollection.Instance.LowerJawFile.Set( file );
            // The message is a resource string with the jaw's display name filled in, added after
            // the file is stored.
            await HistoryManager.AddHistoryItemAsync( this, "LoadBaltic_History_Message".FormatResourceStringWithValues( null, new[] { o.DisplayName() } ) );
            return true;
        }

        public override Task UnloadMeshAsync( eDentalObject o )
        {
            // The stored file is cleared before the base unload runs.
            if ( o.IsUpper() )
                AbutmentCollection.Instance.UpperJawFile.Set( null );

            if ( o.IsLower() )
                AbutmentCollection.Instance.LowerJawFile.Set( null );

            return base.UnloadMeshAsync( o );
        }

        protected override async Task RestoreToolStateAsync( RestoreToolStateMessage e )
        {
            var upper = UpperJaw.Value;
            var lower = LowerJaw.Value;

            // Progress is rebuilt from the jaw flags alone: a loaded jaw shows Success, otherwise
            // None, and neither stays in progress.
            SetInProgress( eDentalObject.Upper, false, upper ? EState.Success : EState.None );
            SetInProgress( eDentalObject.Lower, false, lower ? EState.Success : EState.None );

            var d3d = App.Current.D3DMain;

            if ( upper )
                await d3d.FetchObjectAsync( eDentalObject.Upper );
            if ( lower )
                await d3d.FetchObjectAsync( eDentalObject.Lower );

            // Geometry is refreshed once after both fetches, and then alignment is recomputed for
            // the restored meshes.
            d3d.CallOnGeometryUpdate();
            await AlignAsync();
        }

        protected override async Task AlignCoreAsync()
        {
            var d3d = App.Current.D3DMain;

            d3d.CallOnGeometryUpdate();
            
            // Joint path: the jaws keep their shared frame, so the per-jaw matrices are reset to
            // identity and one pair of transforms is computed for both.
            if( MeshesRegisteredTogether.Value && UpperJaw.Value && LowerJaw.Value)
            {
                ToApplyUpper = Matrix4x4.Identity;
                ToApplyLower = Matrix4x4.Identity;
                ToApplyUpperLater = Matrix4x4.Identity;
                ToApplyLowerLater = Matrix4x4.Identity;

                var jawLower = eDentalObject.Lower;
                var jawUpper = eDentalObject.Upper;
                var result = await Dental.VisLib.Core.Tools.SuggestJawMeshViewRaw( new List<eDentalObject> { jawLower, jawUpper }, true );

                // A centroid that comes back null is treated as the origin.
                var center1 = await Dental.CAD.Tools.Tools.GetCentroid( jawLower ).WaitUntilFinishedAndGetResultEx() ?? Vector3.Zero;
                var center2 = await Dental.CAD.Tools.Tools.GetCentroid( jawUpper ).WaitUntilFinishedAndGetResultEx() ?? Vector3.Zero;
                // Centres the pair on the midpoint of the two centroids. For example, lower at
                // (0,0,0) and upper at (0,0,20) give a translation of (0,0,-10).
                ToApply = Matrix4x4.CreateTranslation( -( center1 + center2 ) * 0.5f );

                ToApplyLater = result;
            }
            else
            {
                ToApply = Matrix4x4.Identity;
                ToApplyLater = Matrix4x4.Identity;

                // Per-jaw path: each loaded jaw is moved so its own centroid sits at the origin.
                // When both are loaded they are shifted +10 and -10 on Y, so their centroids end
                // 20 units apart.
                var both = UpperJaw.Value && LowerJaw.Value;

                if ( UpperJaw.Value )
                {
                    var jawUpper = eDentalObject.Upper;
                    var result = await Dental.VisLib.Core.Tools.SuggestJawMeshViewRaw( new List<eDentalObject> { jawUpper }, true );
                    var center = await Dental.CAD.Tools.Tools.GetCentroid( jawUpper ).WaitUntilFinishedAndGetResultEx() ?? Vector3.Zero;
                    ToApplyUpper = Matrix4x4.CreateTranslation( -center + (both ? new Vector3( 0, 10, 0 ) : Vector3.Zero) );
                    ToApplyUpperLater = result;
                }
                else
                {
                    ToApplyUpper = Matrix4x4.Identity;
                    ToApplyUpperLater = Matrix4x4.Identity;
                }

                if ( LowerJaw.Value )
                {
                    var jawLower = eDentalObject.Lower;
                    var result = await Dental.VisLib.Core.Tools.SuggestJawMeshViewRaw( new List<eDentalObject> { jawLower }, true );
                    var center = await Dental.CAD.Tools.Tools.GetCentroid( jawLower ).WaitUntilFinishedAndGetResultEx() ?? Vector3.Zero;
                    ToApplyLower = Matrix4x4.CreateTranslation( -center + (both ? new Vector3( 0, -10, 0 ) : Vector3.Zero) );
                    ToApplyLowerLater = result;
                }
                else
                {
                    ToApplyLower = Matrix4x4.Identity;
                    ToApplyLowerLater = Matrix4x4.Identity;
                }
            }

            // Both paths end in top view with the view centre at the origin.
            d3d.SetViewProjection( D3DApp.EViewProjection.TopView );
            d3d.ToCenter = Vector3.Zero;
        }
    }
}
