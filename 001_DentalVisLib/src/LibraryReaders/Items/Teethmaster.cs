/*
 * Describes a tooth-set library item read through XmlSerializer and hands its geometry to the
 * native API when the item is initialised. InitAsync gathers four arrays: the tooth positions of
 * each jaw, moved into occlusion space by that jaw's OcclusionPositionMatrix, and the gingiva
 * lines of each jaw. Gingiva lines come from the lists stored in the XML when both points and
 * counts are present. Otherwise they are built tooth by tooth from equator-line XML files, looked
 * up in the library folder and in the folder two levels above it. The arrays are passed to
 * requestTeethmaster under the given id, and DeinitAsync releases that same id.
 */
using Core3D_WinRT;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.LibraryReaders;
using Dental.Utils.XMLUtils;
using Dental.VisLib.Core;
using Dental.VisLib.Renderer;
using Dental.VisLibPP;
using Dental.VisLibPP.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Dental.VisLib.LibraryReaders.Items
{   
	[XmlRoot("Teethmaster")]
	public class Teethmaster : BaseItem
	{
        /// <summary>
        /// Files starts as an empty list rather than null.
        /// </summary>
        public Teethmaster() : base()
        {
			Files = new List<File>();
        }
        

        [XmlElement("InformationUpperJaw")]
        public BDSInformationJaw InformationUpperJaw { get; set; }

        [XmlElement("InformationLowerJaw")]
        public BDSInformationJaw InformationLowerJaw { get; set; }

        [XmlElement("AxisAsymmetric")]
        public AxisAsymmetric AxisAsymmetric { get; set; }

        /// <summary>
        /// Builds an eAxis flag set from the AxisAsymmetric components, and a flag is set only when
        /// its component is exactly 1; for X=1, Y=0, Z=1 the result is X|Z. AxisAsymmetric must be
        /// set before this property is read.
        /// </summary>
        public eAxis ConvertedAsymmetryAxis
        {
            get
            {
                eAxis result = 0;
                if (AxisAsymmetric.X == 1) { result |= eAxis.X; }
                if (AxisAsymmetric.Y == 1) { result |= eAxis.Y; }
                if (AxisAsymmetric.Z == 1) { result |= eAxis.Z; }
                return result;
            }
        }

        [XmlElement("ToothPositions")]
        public ToothPositions ToothPositions { get; set; }

        [XmlElement("TeethDescriptors")] 
        public TeethDescriptors TeethDescriptors { get; set; }

        [XmlArray("margins")]
        [XmlArrayItem("margin")]
        public List<XMLMargin> Margines { get; set; }

        /// <summary>
        /// Returns the first margin whose Type equals t, or null when the list is null or has no
        /// match.
        /// </summary>
        private XMLMargin Margin(string t) => Margines?.Find(f => f.Type == t);

        /// <summary>
        /// Makes sure a margin of type t exists, creating the list and appending a new XMLMargin(t)
        /// when needed, then returns the first match. An existing margin is never replaced or added
        /// a second time.
        /// </summary>
        public XMLMargin FindOrCreateMargin(string t)
        {
            if (Margines is null || Margines.Count <= 0 || !Margines.Exists(m => m.Type == t))
            {
                Margines ??= new List<XMLMargin>();
                Margines.Add(new XMLMargin(t));

            }
            return Margines.Find(f => f.Type == t);
        }

        /// <summary>
        /// True only when descriptors exist and their list has at least one entry; this property is
        /// not serialized.
        /// </summary>
        [XmlIgnore]
        public bool HasMoveableTeeth => (TeethDescriptors?.List != null && TeethDescriptors.List.Count > 0);

        /// <summary>
        /// Looked up by type on every read, so these properties stay null until a margin of that
        /// type is present.
        /// </summary>
        [XmlIgnore]
        public XMLMargin LowerMargin => Margin("teeth_lowerjaw");

        [XmlIgnore]
        public XMLMargin UpperMargin => Margin("teeth_upperjaw");


        /// <summary>
        /// None of the filename accessors is serialized itself; each one reads and writes through
        /// GetName and SetName, given a jaw side and an EFileTyp.
        /// </summary>
        [XmlIgnore]
        public string LowerGingivaLoadFilename { get => GetName("lower", EFileTyp.GingivaLoad); set => SetName("lower", EFileTyp.GingivaLoad, value); }

        [XmlIgnore]
        public string UpperGingivaLoadFilename { get => GetName("upper", EFileTyp.GingivaLoad); set => SetName("upper", EFileTyp.GingivaLoad, value); }

        [XmlIgnore]
        public string LowerConfigurableGingivaLoadFilename { get => GetName("lower", EFileTyp.ConfigurableGingivaLoad); set => SetName("lower", EFileTyp.ConfigurableGingivaLoad, value); }

        [XmlIgnore]
        public string UpperConfigurableGingivaLoadFilename { get => GetName("upper", EFileTyp.ConfigurableGingivaLoad); set => SetName("upper", EFileTyp.ConfigurableGingivaLoad, value); }

        [XmlIgnore]
        public string LowerShellFilename { get => GetName("lower", EFileTyp.Shell); set => SetName("lower", EFileTyp.Shell, value); }

        [XmlIgnore]
        public string UpperShellFilename { get => GetName("upper", EFileTyp.Shell); set => SetName("upper", EFileTyp.Shell, value); }

        /// <summary>
        /// Maps each upper-jaw tooth position through the upper occlusion matrix, giving one entry
        /// per tooth found in ToothPositions. InformationUpperJaw and ToothPositions must both be
        /// set.
        /// </summary>
        public Vector3[] GetUpperJawToothPositionsTransformedToOcclusion()
        {
            var M = InformationUpperJaw.OcclusionPositionMatrix.Matrix;
            return ToothPositions.UpperJawToDictionary().Select(item =>
                {
                    return Vector3.Transform(item.Value, M);
                }).ToArray();
        }

        /// <summary>
        /// Lower-jaw counterpart, using the lower occlusion matrix.
        /// </summary>
        public Vector3[] GetLowerJawToothPositionsTransformedToOcclusion()
        {
            var M = InformationLowerJaw.OcclusionPositionMatrix.Matrix;
            return ToothPositions.LowerJawToDictionary().Select(item =>
            {
                return Vector3.Transform(item.Value, M);
            }).ToArray();
        }

        /// <summary>
        /// Returns gingiva line points in occlusion space together with one count per line, where
        /// each count is three times that line's number of points.
        /// </summary>
        public async Task<Tuple<Vector3[], int[]>> GetUpperGingivaLinesAsync()
        {
            Matrix4x4 M = InformationUpperJaw.OcclusionPositionMatrix.Matrix;

            // The stored lines are used only when both the point list and the count list are
            // non-empty. These points get the occlusion matrix alone, with no per-tooth matrix and
            // no mirroring.
            if (this.UpperGingivaLines != null && this.UpperGingivaLines.Any() && this.UpperGingivaCounts != null && this.UpperGingivaCounts.Any())
            {
                // Stored counts are scaled by 3 to match the file-based path, so a stored count of
                // 12 is reported as 36.
                int[] C = this.UpperGingivaCounts.Select(c => c * 3).ToArray();

                return new Tuple<Vector3[], int[]>(this.UpperGingivaLines.Select(p => Vector3.Transform(new Vector3(p.X, p.Y, p.Z), M)).ToArray(), C);
            }      
            List<Vector3> points = new(); List<int> counts = new();
            // worldRoot climbs two parents up from the library folder. If either step yields null,
            // the world-file lookup below is skipped.
            LTSFolder root = LibraryFolder;
            LTSFolder worldRoot = root;
            if (worldRoot != null) worldRoot = await worldRoot.GetParentAsync();
            if (worldRoot != null) worldRoot = await worldRoot.GetParentAsync();
            foreach (ToothDescriptor tooth in this.TeethDescriptors?.List ?? Enumerable.Empty<ToothDescriptor>()) 
            {
                // A name that gives no integer becomes -1 and falls outside the range, so that
                // descriptor is skipped; only 11 to 28 count as upper jaw here.
                var nameString = tooth.Name; var number = nameString.AsInt() ?? -1;
                if ((11 <= number && number <= 28))
                {
                    var subM = tooth.Matrix;
                    // Teeth 11 to 19 are mirrored. World Y is mapped back through the inverse
                    // occlusion matrix, and the axis it is strictly largest along gets negated.
                    // For yOrg (0.1, 0.9, 0.2), M22 becomes -1. When no component is strictly
                    // largest, as with (0.7, 0.7, 0), Z is negated.
                    if (number < 20) { 
                        var invM = M.InvertM();
                        var m_mirror = Matrix4x4.Identity;
                        var yOrg = Vector3.TransformNormal(Vector3.UnitY, invM);
                        var xAbs = MathF.Abs(yOrg.X); var yAbs = MathF.Abs(yOrg.Y); var zAbs = MathF.Abs(yOrg.Z);
                        if (yAbs > xAbs && yAbs > zAbs) m_mirror.M22 = -1;
                        else if (xAbs > yAbs && xAbs > zAbs) m_mirror.M11 = -1; //X axis down
                        else m_mirror.M33 = -1; //Z axis Down
                        subM *= m_mirror;
                    }
                    // System.Numerics uses row vectors, so the combined matrix applies the tooth
                    // matrix first, then any mirror, then the occlusion matrix.
                    subM *= M;
                    LTSFile file = null;
                    // Files are tried in this order: the exact tooth file, then a shared file
                    // chosen by the last digit (16 uses UpperJaw\6.xml), then the descriptor's
                    // FilePath with an .xml extension under worldRoot. The first file found is
                    // used.
                    if (file is null && root is not null) file = await root.TryGetFileAsync($"UpperJaw\\{number}.xml"); // try file by name
                    if (file is null && root is not null) file = await root.TryGetFileAsync($"UpperJaw\\{number % 10}.xml"); // try category file by number
                    if (file is null && worldRoot is not null) file = await worldRoot.TryGetFileAsync(tooth.FilePath.GetFilePathWithoutExtension() + ".xml"); // try world file
                    if (file is not null)
                    {
                        // Empty content and equator lines that yield no points add nothing, so
                        // counts stay in step with the groups of points.
                        string fileContent = await DataStorage.ReadTextFileAsync(file);
                        if (!string.IsNullOrEmpty(fileContent))
                        {
                            var p = EditableMeshRenderer.ParseEquatorLine(System.Xml.Linq.XDocument.Parse(fileContent).Root, number);
                            if (p.Length <= 0) continue;
                            points.AddRange(p.Select(p => Vector3.Transform(p, subM)));
                            // The count is three times the point count; for example, 10 equator
                            // points add 30.
                            counts.Add(p.Length * 3);
                        }
                    }
                }
            }
            return new Tuple<Vector3[], int[]>(points.ToArray(), counts.ToArray());
        }

        /// <summary>
        /// Lower-jaw counterpart of GetUpperGingivaLinesAsync. It covers teeth 31 to 48, reads
        /// LowerJaw files and mirrors teeth 41 to 48.
        /// </summary>
        public async Task<Tuple<Vector3[], int[]>> GetLowerGingivaLinesAsync()
        {
            Matrix4x4 M = InformationLowerJaw.OcclusionPositionMatrix.Matrix;

            if (this.LowerGingivaLines != null && this.LowerGingivaLines.Any() && this.LowerGingivaCounts != null && this.LowerGingivaCounts.Any())
            {
                int[] C = this.LowerGingivaCounts.Select(c => c * 3).ToArray();

                return new Tuple<Vector3[], int[]>(this.LowerGingivaLines.Select(p => Vector3.Transform(new Vector3(p.X, p.Y, p.Z), M)).ToArray(), C);
            }

            List<Vector3> points = new(); List<Int32> counts = new();
            LTSFolder root = LibraryFolder;
            LTSFolder worldRoot = root;
            if (worldRoot != null) worldRoot = await worldRoot.GetParentAsync();
            if (worldRoot != null) worldRoot = await worldRoot.GetParentAsync();
            foreach (ToothDescriptor tooth in this.TeethDescriptors?.List ?? Enumerable.Empty<ToothDescriptor>()) 
            {
                var nameString = tooth.Name; var number = nameString.AsInt() ?? -1;
                if ((31 <= number && number <= 48))
                {
                    var subM = tooth.Matrix;
                    if (number > 40) { 
                        var invM = M.InvertM();
                        var m_mirror = Matrix4x4.Identity;
                        var yOrg = Vector3.TransformNormal(Vector3.UnitY, invM); 
                        var xAbs = MathF.Abs(yOrg.X); var yAbs = MathF.Abs(yOrg.Y); var zAbs = MathF.Abs(yOrg.Z);
                        if (yAbs > xAbs && yAbs > zAbs) m_mirror.M22 = -1;
                        else if (xAbs > yAbs && xAbs > zAbs) m_mirror.M11 = -1; //X axis down
                        else m_mirror.M33 = -1; //Z axis Down
                        subM *= m_mirror;
                    }
                    subM *= M;

                    LTSFile file = null;
                    if (file is null && root is not null) file = await root.TryGetFileAsync($"LowerJaw\\{number}.xml"); // try file by name
                    if (file is null && root is not null) file = await root.TryGetFileAsync($"LowerJaw\\{number % 10}.xml"); // try category file by number
                    if (file is null && worldRoot is not null) file = await worldRoot.TryGetFileAsync(tooth.FilePath.GetFilePathWithoutExtension() + ".xml"); // try world file
                    if (file is not null)
                    {
                        string fileContent = await DataStorage.ReadTextFileAsync(file);
                        if (!string.IsNullOrEmpty(fileContent))
                        {
                            var p = EditableMeshRenderer.ParseEquatorLine(System.Xml.Linq.XDocument.Parse(fileContent).Root, number);
                            if (p.Length <= 0) continue;
                            points.AddRange(p.Select(p => Vector3.Transform(p, subM)));
                            counts.Add(p.Length * 3);
                        }
                    }
                }
            }
            return new Tuple<Vector3[], int[]>(points.ToArray(), counts.ToArray());
        }



        /// <summary>
        /// Because IsNullable is true, a null value is written as an explicit nil element.
        /// </summary>
        [XmlElement("CoverMeshRadius", IsNullable = true)]
        public float? CoverMeshRadius { get; set; } = null;

        /// <summary>
        /// Stored gingiva points are used together with the matching counts list, and both lists
        /// must be non-empty for either to be used.
        /// </summary>
        [XmlArray("UpperGingivaLines"), XmlArrayItem("p", Type = typeof(XMLPoint))]
        public List<XMLPoint> UpperGingivaLines { get; set; }

        [XmlArray("UpperGingivaCounts"), XmlArrayItem("Count", Type = typeof(Int32))]
        public List<Int32> UpperGingivaCounts { get; set; }

        [XmlArray("LowerGingivaLines"), XmlArrayItem("p", Type = typeof(XMLPoint))]
        public List<XMLPoint> LowerGingivaLines { get; set; }

        [XmlArray("LowerGingivaCounts"), XmlArrayItem("Count", Type = typeof(Int32))]
        public List<Int32> LowerGingivaCounts { get; set; }

        /// <summary>
        /// Computes all four arrays one after another, then makes a single native call. In its
        /// argument list the lower-jaw gingiva comes before the upper, followed by the lower and
        /// then the upper tooth positions. Each Vector3 array is converted through
        /// CombineUniformIntoArray.
        /// </summary>
        protected override async Task InitAsync(UInt32 id)
        {
            var teethUJ = GetUpperJawToothPositionsTransformedToOcclusion();
            var teethLJ = GetLowerJawToothPositionsTransformedToOcclusion();
            (Vector3[] gingivaUJ, int[] countsUJ) = await GetUpperGingivaLinesAsync();
            (Vector3[] gingivaLJ, int[] countsLJ) = await GetLowerGingivaLinesAsync();

            await new DispatchedParallelTask(delegate(DispatchedParallelTask t) 
			{
                t.FailTaskIf(API.requestTeethmaster(
                    id,
                    gingivaLJ.CombineUniformIntoArray(p => p.ToArray()), countsLJ,
                    gingivaUJ.CombineUniformIntoArray(p => p.ToArray()), countsUJ,
                    teethLJ.CombineUniformIntoArray(p => p.ToArray()),
                    teethUJ.CombineUniformIntoArray(p => p.ToArray())), "requestTeethmaster");                    
            }).WaitUntilFinishedAndReportStatusEx();
			return;            
        }

        /// <summary>
        /// Calls releaseTeethmaster for the id, in the same dispatched-task wrapper that InitAsync
        /// uses.
        /// </summary>
        protected override Task DeinitAsync(UInt32 id)
        {
            return (new DispatchedParallelTask(delegate(DispatchedParallelTask t) 
			{
                t.FailTaskIf(API.releaseTeethmaster(id), "releaseTeethmaster");
            })).WaitUntilFinishedAndReportStatusEx();
        }

        /// <summary>
        /// Return the upper and lower jaw information respectively.
        /// </summary>
        public override InformationJaw U() => InformationUpperJaw;
        public override InformationJaw L() => InformationLowerJaw;        
    }
}
