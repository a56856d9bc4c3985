/*
 * Turns a mouse drag on a grabbed renderer into a change of its world matrix: a left-button drag
 * translates it and a right-button drag rotates it, each limited by the application's current
 * constraint mode. MouseGrabMoveAsync first lets MutateButtons remap the button flags for
 * print-item modes, then offers the event to the registered reactions. If no reaction claims it,
 * the method builds a delta, zeroes the components the constraint blocks, and applies the result
 * to a candidate matrix. Validators then check the candidate before it is committed to WorldM and
 * a guide line is drawn. The _lastGrab state, the cached _last* matrices and the _axis, _moved and
 * _reacted flags are shared with the rest of the class. DisplayRadiusWidget reports radius, height
 * and angle around the arc pivot during connector moves.
 */
using Dental.Utils;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.VisLibPP.Application3D;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.Interaction;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

namespace Dental.VisLibPP.Renderers;

public abstract partial class RendererBase : IRendererBase
{
    /// <summary>
    /// Returns false only when the renderer cannot be interacted with or no grab is active. Even
    /// then, the axis flags, _moved and the button remapping below have already been applied.
    /// </summary>
    public virtual async Task<bool> MouseGrabMoveAsync(InteractionSource source)
    {
        // Each flag starts from GetAxesVisibility(), and each constraint case below clears the
        // axes it blocks. For example, MesialDistal in the left-button path leaves only X.
        _axisX = _axisY = _axisZ = GetAxesVisibility();
        // Only PrintItemClickAlign sets _moved back to false, in either button path.
        _moved = true;

        var constraint = Target.Constraints.Value;

        // Runs before either button branch so that print-item modes reach the translation or
        // rotation path by mode, whichever button was actually pressed.
        MutateButtons(source, constraint);

        if (CanBeInteractedWith && _lastGrab is not null)
        {
            // Resets the adjusted scale to the plain scale on every event. PrintItemScaling later
            // multiplies it by the factor of this drag alone.
            InteractiveScaleAdjusted.Set(InteractiveScale.Value);

            // Events not flagged LastOne report handled but do nothing beyond the scale reset;
            // only the LastOne event moves the object.
            if (!source.LastOne)
                return true;

            // diff is later unprojected as a screen-space offset, and world is the matrix edited
            // and possibly committed. The global-space grab points and pivot feed the arc, scaling
            // and axis-rotation computations.
            GetCoordinates(source, out var diff, out var world, out var world2Global, out var global2World, out var local0Global, out var local1Global, out var localPivotPointGlobal, out var localPivotPointWorld, out _, out var localRotationAxisWorld);

            // Fetched once and used by arc rotation, radius translation and the radius widget.
            var arcRotPivotGlobal = GetArcRotPivotGlobal();

            // Reactions
            var processed = false;

            // Every reaction runs, even after an earlier one returns true. Their results are OR-ed
            // into _reacted and into processed, and any true result skips the built-in move and
            // rotate. OnAfterMovingAsync still runs in that case.
            foreach (var reaction in _reactions)
            {
                var r = await reaction(this, _lastGrab, source, false, false);

                _reacted |= r;
                processed |= r;
            }

            if (!processed)
            {
                // Offset along the normal of the system !!
                if (source.IsLeftMouseButtonClicked)
                {
                    // Snapping needs both SnapToObject and a reference object.
                    var sticky = SnapToObject && !ReferenceDentalObject.IsNull();

                    float refDistance = 0;

                    if (sticky)
                    {
                        // The hit test covers only the reference object. Sticky survives only if
                        // the hit belongs to a renderer other than this one.
                        var result = Target.GetHit([ReferenceDentalObject], source);
                        sticky = this != result?.Renderer && result?.Renderer is not null;

                        if (sticky)
                            refDistance = result.Distance;
                    }

                    // With snapping, p0 sits at the reference hit depth and p1 at the grab's hit
                    // depth, so wdiff carries a depth component toward the reference surface.
                    // Without snapping, both depths are 0 and wdiff is the screen-plane drag in
                    // world units.
                    var lastDistance = sticky ? _lastGrab.HitTestResult.Distance : 0;

                    // ReSharper disable once PossibleInvalidOperationException
                    var p0 = Vector4.Transform(new Vector4(diff.X, diff.Y, refDistance, 1), _lastScreenToWorld).XYZ();
                    // Unprojecting the screen origin of diff and subtracting it turns the
                    // unprojected point into a direction vector.
                    var p1 = Vector4.Transform(new Vector4(0, 0, lastDistance, 1), _lastScreenToWorld).XYZ();

                    var wdiff = p0 - p1;

                    // For local-axis modes the delta goes into object space, so the X/Y/Z zeroing
                    // below refers to the object's own axes. This exclusion list must match the
                    // back-transform after the switch, or the delta ends up in the wrong space.
                    if (constraint is not D3DApp.EConstraints.OptimalGlobal and not D3DApp.EConstraints.OptimalGlobalSnap and not D3DApp.EConstraints.OLayer and not D3DApp.EConstraints.PrintItemArcRotation and not D3DApp.EConstraints.PrintItemHeightTranslation and not D3DApp.EConstraints.PrintItemRadiusTranslation and not D3DApp.EConstraints.PrintItemPanning)
                        wdiff = Vector3.TransformNormal(wdiff, _lastWorldToObject);

                    // Set only by height translation with the connector tool, arc rotation and
                    // radius translation; it gates the radius widget.
                    var groundModelCenter = false;

                    // Constraints with no case here, such as OptimalLocal before its case, are
                    // listed; any other mode keeps the full 3D delta.
                    switch (constraint)
                    {
                        case D3DApp.EConstraints.ObjectSelection:
                            wdiff = Vector3.Zero;
                            _axisX = _axisY = _axisZ = false;
                            break;
                        // Keeps X only.
                        case D3DApp.EConstraints.MesialDistal:
                            wdiff.Y = 0;
                            wdiff.Z = 0;
                            _axisZ = _axisY = false;
                            break;
                        // Both modes keep Z only. For height translation, any tool other than the
                        // connector tool also zeroes Z, so the object does not move.
                        case D3DApp.EConstraints.Occlusal:
                        case D3DApp.EConstraints.PrintItemHeightTranslation:
                            wdiff.X = 0;
                            wdiff.Y = 0;
                            _axisX = _axisY = false;

                            if (constraint is D3DApp.EConstraints.PrintItemHeightTranslation)
                            {
                                if (CurrentToolObject is eToolObject.CreatePrintItemConnector)
                                    groundModelCenter = true;
                                else
                                {
                                    wdiff.Z = 0;
                                    _axisZ = false;
                                }
                            }

                            break;
                        case D3DApp.EConstraints.BuccalLingual:
                            wdiff.X = 0;
                            wdiff.Z = 0;
                            _axisX = _axisZ = false;
                            break;
                        // Keeps whichever of X or Y is larger in magnitude, and a tie keeps X. For
                        // example, (3,-5,2) becomes (0,-5,0).
                        case D3DApp.EConstraints.MesialDistalBuccalLingual:
                            if (Math.Abs(wdiff.X) < Math.Abs(wdiff.Y))
                            {
                                wdiff.X = 0;
                                wdiff.Z = 0;
                                _axisX = _axisZ = false;
                            }
                            else
                            {
                                wdiff.Y = 0;
                                wdiff.Z = 0;
                                _axisZ = _axisY = false;
                            }

                            break;
                        // Z survives only if strictly larger than both X and Y, and Y only if
                        // strictly larger than X and Z; otherwise X survives. For example, (2,2,1)
                        // matches neither test and becomes (2,0,0).
                        case D3DApp.EConstraints.OptimalLocal:
                        case D3DApp.EConstraints.OptimalGlobal:
                        case D3DApp.EConstraints.OptimalLocalSnap:
                        case D3DApp.EConstraints.OptimalGlobalSnap:
                            if (Math.Abs(wdiff.X) < Math.Abs(wdiff.Z) && Math.Abs(wdiff.Y) < Math.Abs(wdiff.Z))
                            {
                                wdiff.X = 0;
                                wdiff.Y = 0;
                                _axisX = _axisY = false;
                            }
                            else if (Math.Abs(wdiff.X) < Math.Abs(wdiff.Y) && Math.Abs(wdiff.Z) < Math.Abs(wdiff.Y))
                            {
                                wdiff.X = 0;
                                wdiff.Z = 0;
                                _axisX = _axisZ = false;
                            }
                            else
                            {
                                wdiff.Y = 0;
                                wdiff.Z = 0;
                                _axisZ = _axisY = false;
                            }

                            break;
                        // The whole matrix comes from ComputeArcRotation, so wdiff is zeroed to
                        // leave that result untouched by the translation step.
                        case D3DApp.EConstraints.PrintItemArcRotation:
                            world = ComputeArcRotation(local0Global, arcRotPivotGlobal, local1Global, world, world2Global, global2World);
                            groundModelCenter = true;
                            wdiff = Vector3.Zero;
                            break;
                        case D3DApp.EConstraints.PrintItemRadiusTranslation:

                            // The connector being dragged computes its own arc translation. Every
                            // other connector follows, using the active renderer's current radius
                            // from its own arc pivot.
                            if (this == source.ActiveRenderer) // Main Connector
                                world = ComputeArcTranslation(local0Global, arcRotPivotGlobal, local1Global, localPivotPointGlobal, world, world2Global, global2World, ForceRadius);

                            else if (source.ActiveRenderer is { } activeRenderer) // Secondary Connector
                            {
                                activeRenderer.GetWorldGlobalTransformation(out var activeWorld2Global, out _);
                                var newWorld = activeRenderer.World * activeWorld2Global;

                                var otherArcRotPivotGlobal = activeRenderer.GetArcRotPivotGlobal();
                                // The radius is measured in the XY plane only. For example, an
                                // offset of (3,4,7) gives a radius of 5.
                                var otherLocal1Global = newWorld.Translation - otherArcRotPivotGlobal;
                                otherLocal1Global.Z = 0;
                                var sourceActualRadius = otherLocal1Global.Length();

                                world = ComputeArcTranslation(arcRotPivotGlobal, local1Global, localPivotPointGlobal,
                                    world, world2Global, global2World, ForceRadius, sourceActualRadius);
                            }

                            groundModelCenter = true;

                            wdiff = Vector3.Zero;
                            break;
                        // ComputeScaling returns the new matrix and a factor. The factor scales
                        // the value that was reset at the start, and the tooltip shows both the
                        // base and the adjusted scale.
                        case D3DApp.EConstraints.PrintItemScaling:
                        {
                            var res = ComputeScaling(local0Global, local1Global, world, localPivotPointWorld,
                                localPivotPointGlobal);

                            world = res.Item1;
                            InteractiveScaleAdjusted.Set(InteractiveScale.Value * res.Item2, false, true, true);

                            source.ToolTipMessage = Resources.GetString("PrintStudio_Interaction_Scale_Tooltip",
                                InteractiveScale.Value, InteractiveScaleAdjusted.Value);

                            wdiff = Vector3.Zero;
                            break;
                        }
                        // Drops Z and keeps the larger of X or Y, in world space; a tie keeps Y.
                        // For example, (4,4,1) becomes (0,4,0).
                        case D3DApp.EConstraints.PrintItemPanning:
                            wdiff.Z = 0;

                            if (Math.Abs(wdiff.X) > Math.Abs(wdiff.Y))
                                wdiff.Y = 0;
                            else
                                wdiff.X = 0;

                            break;
                        // These modes never translate with the left button. The unchanged matrix
                        // is still validated and committed.
                        case D3DApp.EConstraints.PrintItemFreeRotation:
                        case D3DApp.EConstraints.PrintItemRotationAroundX:
                        case D3DApp.EConstraints.PrintItemRotationAroundY:
                        case D3DApp.EConstraints.PrintItemRotationAroundZ:
                        case D3DApp.EConstraints.PrintItemPlungerPoint:
                        case D3DApp.EConstraints.PrintItemAxisRotation:
                        case D3DApp.EConstraints.PrintItemClickAlign:
                        case D3DApp.EConstraints.OLayer:
                        case D3DApp.EConstraints.PrintItemConnectorPoint:
                        case D3DApp.EConstraints.PrintItemAddRemoveConnector:
                            if (constraint is D3DApp.EConstraints.PrintItemClickAlign)
                                _moved = false;

                            wdiff = Vector3.Zero;
                            _axisX = _axisY = _axisZ = false;
                            break;
                    }

                    // Maps the constrained delta back from object space, under the same exclusion
                    // list used earlier.
                    if (constraint is not D3DApp.EConstraints.OptimalGlobal and not D3DApp.EConstraints.OptimalGlobalSnap and not D3DApp.EConstraints.OLayer and not D3DApp.EConstraints.PrintItemArcRotation and not D3DApp.EConstraints.PrintItemHeightTranslation and not D3DApp.EConstraints.PrintItemRadiusTranslation and not D3DApp.EConstraints.PrintItemPanning)
                        wdiff = Vector3.TransformNormal(wdiff, _lastObjectToWorld);

                    // Layer moves are also mapped through _lastAllPostEffectsInv.
                    if (constraint is D3DApp.EConstraints.OLayer)
                        wdiff = Vector3.TransformNormal(wdiff, _lastAllPostEffectsInv);

                    // Arc, radius and scaling cases have already replaced world, and their zero
                    // wdiff leaves it as it is.
                    world.Translation += wdiff;

                    // Constraint validation
                    bool isValid = true;

                    // The first failing validator stops the loop. On failure WorldM is not
                    // assigned for this event.
                    foreach (var validator in _validators)
                        if (!validator(this, world))
                        {
                            isValid = false;
                            break;
                        }

                    if (isValid)
                    {
                        WorldM = world;

                        // Draws a guide from the grab's click point to the current one, except for
                        // selection and click-align.
                        if (constraint is not D3DApp.EConstraints.ObjectSelection and not D3DApp.EConstraints.PrintItemClickAlign)
                            Target.AddTranslationLine(_lastGrab.ClickPointRendering, source.ClickPointRendering);
                    }

                    // Shown only for the renderer hit at grab time, only in groundModelCenter
                    // modes, and only when ShowRadiusWidget is on. It reads World after the
                    // commit, so a rejected move shows the previous pose.
                    if (_lastGrab?.HitTestResult?.Renderer == this && groundModelCenter)
                        if (ShowRadiusWidget.Value)
                            DisplayRadiusWidget(World, CurrentMoveWorld, arcRotPivotGlobal);
                }

                if (source.IsRightMouseButtonClicked)
                {
                    // A small screen depth used to build direction vectors. Layer mode keeps only
                    // the dominant screen axis and divides the depth by 5, to -0.002, which tilts
                    // first2 more steeply for the same drag.
                    var defaultHeight = -0.01f;

                    // ReSharper disable once UseSwitchExpressionForAssignment
                    if (constraint == D3DApp.EConstraints.OLayer)
                    {
                        if (Math.Abs(diff.X) < Math.Abs(diff.Y))
                            diff.X = 0;
                        else
                            diff.Y = 0;

                        defaultHeight /= 5;
                    }

                    // first2 points from the unprojected screen origin to the dragged point at
                    // that depth, and shift2 is the pure depth direction. Rotating shift2 onto
                    // first2 is what turns the object.
                    var first = Vector4.Transform(new Vector4(diff.X, diff.Y, defaultHeight, 1), _lastScreenToWorld).XYZ();
                    var zero = Vector4.Transform(new Vector4(0, 0, 0, 1), _lastScreenToWorld).XYZ();
                    var third = Vector4.Transform(new Vector4(0, 0, defaultHeight, 1), _lastScreenToWorld).XYZ();

                    // The pivot is the grab centre unprojected into world space.
                    var centerScreenSpaceW = Vector4.Transform(new Vector4(_lastGrabCenterScreenSpace, 1), _lastScreenToWorld).XYZ();

                    var first2 = first - zero;
                    var shift2 = third - zero;

                    // This list differs from the back-transform list after the switch. The three
                    // single-axis rotation modes are converted here, but their case overwrites
                    // both vectors and they skip the back-transform.
                    if (constraint is not D3DApp.EConstraints.OptimalGlobal and not D3DApp.EConstraints.OptimalGlobalSnap and not D3DApp.EConstraints.OLayer and not D3DApp.EConstraints.PrintItemAxisRotation)
                    {
                        first2 = Vector4.Transform(new Vector4(first2, 0), _lastWorldToObject).XYZ();
                        shift2 = Vector4.Transform(new Vector4(shift2, 0), _lastWorldToObject).XYZ();
                    }

                    // Components below 0.0001 are zeroed before the dominant-axis comparisons
                    // below.
                    if (Math.Abs(first2.X) < 0.0001f) first2.X = 0;
                    if (Math.Abs(first2.Y) < 0.0001f) first2.Y = 0;
                    if (Math.Abs(first2.Z) < 0.0001f) first2.Z = 0;

                    if (Math.Abs(shift2.X) < 0.0001f) shift2.X = 0;
                    if (Math.Abs(shift2.Y) < 0.0001f) shift2.Y = 0;
                    if (Math.Abs(shift2.Z) < 0.0001f) shift2.Z = 0;

                    // Each case zeroes the same component in both vectors, so they share a plane.
                    // For example, MesialDistal leaves them in the YZ plane with only the X axis
                    // shown.
                    switch (constraint)
                    {
                        case D3DApp.EConstraints.ObjectSelection:
                            first2 = Vector3.Zero;
                            shift2 = Vector3.Zero;
                            _axisX = _axisY = _axisZ = false;
                            break;
                        case D3DApp.EConstraints.MesialDistal:
                            first2.X = 0;
                            shift2.X = 0;
                            _axisZ = _axisY = false;
                            break;
                        case D3DApp.EConstraints.Occlusal:
                            first2.Z = 0;
                            shift2.Z = 0;
                            _axisX = _axisY = false;
                            break;
                        case D3DApp.EConstraints.BuccalLingual:
                            first2.Y = 0;
                            shift2.Y = 0;
                            _axisX = _axisZ = false;
                            break;
                        // Keeps the larger of X or Y in both vectors; a tie keeps Y.
                        case D3DApp.EConstraints.MesialDistalBuccalLingual:
                            if (Math.Abs(first2.X) > Math.Abs(first2.Y))
                            {
                                first2.Y = 0;
                                shift2.Y = 0;
                                _axisX = _axisZ = false;
                            }
                            else
                            {
                                first2.X = 0;
                                shift2.X = 0;
                                _axisZ = _axisY = false;
                            }

                            break;
                        // Zeroes the smallest component. Z is zeroed only if strictly smaller than
                        // both X and Y, and Y only if strictly smaller than X and Z; otherwise X
                        // is zeroed. For example, (0.3,0.1,0.2) becomes (0.3,0,0.2).
                        case D3DApp.EConstraints.OptimalLocal:
                        case D3DApp.EConstraints.OptimalGlobal:
                        case D3DApp.EConstraints.OptimalLocalSnap:
                        case D3DApp.EConstraints.OptimalGlobalSnap:
                            if (Math.Abs(first2.X) > Math.Abs(first2.Z) && Math.Abs(first2.Y) > Math.Abs(first2.Z))
                            {
                                first2.Z = 0;
                                shift2.Z = 0;
                                _axisX = _axisY = false;
                            }
                            else if (Math.Abs(first2.X) > Math.Abs(first2.Y) && Math.Abs(first2.Z) > Math.Abs(first2.Y))
                            {
                                first2.Y = 0;
                                shift2.Y = 0;
                                _axisX = _axisZ = false;
                            }
                            else
                            {
                                first2.X = 0;
                                shift2.X = 0;
                                _axisZ = _axisY = false;
                            }

                            break;
                        // With identical from and to vectors and a zero pivot, these modes give no
                        // right-button turn.
                        case D3DApp.EConstraints.PrintItemArcRotation:
                        case D3DApp.EConstraints.PrintItemHeightTranslation:
                        case D3DApp.EConstraints.PrintItemRadiusTranslation:
                        case D3DApp.EConstraints.PrintItemScaling:
                        case D3DApp.EConstraints.PrintItemPlungerPoint:
                        case D3DApp.EConstraints.PrintItemPanning:
                        case D3DApp.EConstraints.PrintItemClickAlign:
                        case D3DApp.EConstraints.PrintItemConnectorPoint:
                        case D3DApp.EConstraints.PrintItemAddRemoveConnector:
                            if (constraint is D3DApp.EConstraints.PrintItemClickAlign)
                                _moved = false;

                            centerScreenSpaceW = Vector3.Zero;
                            shift2 = Vector3.UnitZ;
                            first2 = Vector3.UnitZ;
                            _axisX = _axisY = _axisZ = false;
                            break;
                        // Only the connector tool rotates here. Other tools get identical vectors,
                        // and this mode also skips the final from-to rotation, so world stays as
                        // it was.
                        case D3DApp.EConstraints.PrintItemFreeRotation:
                            if (CurrentToolObject != eToolObject.CreatePrintItemConnector)
                            {
                                centerScreenSpaceW = Vector3.Zero;
                                shift2 = Vector3.UnitZ;
                                first2 = Vector3.UnitZ;
                            }
                            else
                            {
                                centerScreenSpaceW = localPivotPointWorld;

                                // viewWorld maps the pivot through CurrentMoveWorld and then into
                                // screen space.
                                var worldView = _lastScreenToWorld * CurrentMoveWorld.GetInverted();
                                var viewWorld = worldView.GetInverted();

                                var p = _lastGrab.PointScreenSpace;
                                var q = source.PointScreenSpace;

                                var pivot = Vector3.Transform(centerScreenSpaceW, viewWorld);
                                var pivotScreen = new Vector2(pivot.X, pivot.Y);

                                // The trackball radius is twice the distance from the pivot to the
                                // midpoint of the old and new pointer, and never below 0.05. For
                                // example, pivot (0,0), p (0.1,0) and q (0.3,0) give a midpoint of
                                // (0.2,0) and a radius of 0.4.
                                var ctr = (q + p) / 2;

                                var radius = Math.Max(0.05f, 2 * (ctr - pivotScreen).Length());

                                // The aspect ratio height over width, for example 1080/1920 =
                                // 0.5625.
                                var vStretch = (float)Target.Height / Target.Width;

                                var rotation = InteractionFunctions.TrackballRotation(p, pivotScreen, q, worldView, radius, vStretch);

                                // Translating to the pivot, rotating and translating back turns
                                // the object about the pivot after its current transform.
                                world = world * (Matrix4x4.CreateTranslation(-centerScreenSpaceW) * rotation * Matrix4x4.CreateTranslation(centerScreenSpaceW));
                            }

                            _axisX = _axisY = _axisZ = false;
                            break;
                        // The grab points relative to the pivot are projected onto the plane
                        // perpendicular to the axis using v - axis*(v·axis). For example, (1,0,2)
                        // about Z becomes (1,0,0).
                        case D3DApp.EConstraints.PrintItemRotationAroundX:
                        case D3DApp.EConstraints.PrintItemRotationAroundY:
                        case D3DApp.EConstraints.PrintItemRotationAroundZ:
                        case D3DApp.EConstraints.PrintItemAxisRotation:
                            centerScreenSpaceW = localPivotPointWorld;

                            var axis = constraint switch
                            {
                                D3DApp.EConstraints.PrintItemRotationAroundX => Vector3.UnitX,
                                D3DApp.EConstraints.PrintItemRotationAroundY => Vector3.UnitY,
                                D3DApp.EConstraints.PrintItemRotationAroundZ => Vector3.UnitZ,
                                _ => localRotationAxisWorld.PatchedNormalize()
                            };

                            var testA = local0Global - localPivotPointGlobal;
                            var testB = local1Global - localPivotPointGlobal;

                            // When the start vector has a positive component along the screen
                            // depth direction in world space, start and end are swapped, which
                            // reverses the turn.
                            if (Vector3.Dot(testA, Vector3.TransformNormal(Vector3.UnitZ, _lastScreenToWorld)) > 0)
                                (testA, testB) = (testB, testA);

                            shift2 = testA - axis * Vector3.Dot(testA, axis);
                            first2 = testB - axis * Vector3.Dot(testB, axis);

                            // Any tool other than the connector tool zeroes both vectors.
                            if (CurrentToolObject != eToolObject.CreatePrintItemConnector)
                            {
                                shift2 = Vector3.Zero;
                                first2 = Vector3.Zero;
                            }

                            _axisX = _axisY = _axisZ = false;
                            break;
                    }

                    // Returns object-space vectors to world space. Modes built directly in world
                    // or global terms are excluded.
                    if (constraint is not D3DApp.EConstraints.OptimalGlobal and not D3DApp.EConstraints.OptimalGlobalSnap and not D3DApp.EConstraints.OLayer and not D3DApp.EConstraints.PrintItemFreeRotation and not D3DApp.EConstraints.PrintItemAxisRotation and not D3DApp.EConstraints.PrintItemRotationAroundX and not D3DApp.EConstraints.PrintItemRotationAroundY and not D3DApp.EConstraints.PrintItemRotationAroundZ)
                    {
                        shift2 = Vector3.TransformNormal(shift2, _lastObjectToWorld);
                        first2 = Vector3.TransformNormal(first2, _lastObjectToWorld);
                    }

                    if (constraint is D3DApp.EConstraints.OLayer)
                    {
                        shift2 = Vector3.TransformNormal(shift2, _lastAllPostEffectsInv);
                        first2 = Vector3.TransformNormal(first2, _lastAllPostEffectsInv);
                    }

                    // Free rotation is excluded because its trackball result, or its unchanged
                    // matrix, is already final.
                    if (constraint is not D3DApp.EConstraints.PrintItemFreeRotation)
                    {
                        // Snapped rotation is used for the two snap modes and for layer mode.
                        var optimal = constraint is D3DApp.EConstraints.OptimalGlobalSnap or D3DApp.EConstraints.OptimalLocalSnap or D3DApp.EConstraints.OLayer;

                        world = world *
                                (Matrix4x4.CreateTranslation(-centerScreenSpaceW) *
                                RotateFromTo(shift2, first2, snap: optimal) *
                                Matrix4x4.CreateTranslation(centerScreenSpaceW));
                    }

                    // Constraint validation
                    var isValid = true;

                    // Same rule as the translation path: one failing validator leaves WorldM
                    // unchanged.
                    foreach (var validator in _validators)
                        if (!validator(this, world))
                        {
                            isValid = false;
                            break;
                        }

                    if (isValid)
                    {
                        WorldM = world;

                        if (constraint is not D3DApp.EConstraints.ObjectSelection and not D3DApp.EConstraints.PrintItemClickAlign)
                            Target.AddRotationLine(_lastGrab.ClickPointRendering, source.ClickPointRendering);
                    }
                }
            }

            // Runs whether reactions, translation or rotation handled the event, and even when
            // validation rejected it.
            await OnAfterMovingAsync();

            return true;
        }

        return false;
    }

    /// <summary>
    /// Uses LocalPivotPoint, or the origin when it is absent, transformed by world*world2Global.
    /// The XY offset from the arc pivot gives the distance and an atan2 angle in degrees from +X in
    /// the range -180 to 180; for example, an offset of (0,2) gives 2 and 90. The widget is centred
    /// on the arc pivot, raised to the point's height.
    /// </summary>
    private void DisplayRadiusWidget(Matrix4x4 world, Matrix4x4 world2Global, Vector3 arcRotPivotGlobal)
    {
        var point = Vector3.Transform(LocalPivotPoint ?? Vector3.Zero, world * world2Global);
        var delta = (point - arcRotPivotGlobal).XY();
        var dist = delta.Length();
        var angle = (float)((Math.Atan2(delta.Y, delta.X) / Math.PI) * 180);

        Target.DisplayRadiusWidget(
            arcRotPivotGlobal + new Vector3(0, 0, point.Z),
            dist,
            Resources.GetString("Message_RadiusWidget_Position", dist, point.Z, angle));
    }

    /// <summary>
    /// Does nothing when neither button flag is set. The listed translation-style modes are forced
    /// onto the left path, and the rotation modes and click-align onto the right path. Other modes,
    /// including OLayer and PrintItemAddRemoveConnector, keep their flags, so both paths can run in
    /// one event.
    /// </summary>
    private static void MutateButtons(InteractionSource source, D3DApp.EConstraints constraint)
    {
        // Pass flags from one button to the other, depending on the constraint
        if (!source.IsLeftMouseButtonClicked && !source.IsRightMouseButtonClicked)
            return;

        switch (constraint)
        {
            case D3DApp.EConstraints.PrintItemArcRotation:
            case D3DApp.EConstraints.PrintItemHeightTranslation:
            case D3DApp.EConstraints.PrintItemRadiusTranslation:
            case D3DApp.EConstraints.PrintItemScaling:
            case D3DApp.EConstraints.PrintItemPlungerPoint:
            case D3DApp.EConstraints.PrintItemPanning:
            case D3DApp.EConstraints.PrintItemConnectorPoint:
                source.IsLeftMouseButtonClicked = true;
                source.IsRightMouseButtonClicked = false;
                break;
            case D3DApp.EConstraints.PrintItemFreeRotation:
            case D3DApp.EConstraints.PrintItemRotationAroundX:
            case D3DApp.EConstraints.PrintItemRotationAroundY:
            case D3DApp.EConstraints.PrintItemRotationAroundZ:
            case D3DApp.EConstraints.PrintItemAxisRotation:
            case D3DApp.EConstraints.PrintItemClickAlign:
                source.IsLeftMouseButtonClicked = false;
                source.IsRightMouseButtonClicked = true;
                break;
        }
    }
}
