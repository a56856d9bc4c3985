/*
 * Describes how one object is drawn and handled, with almost every setting nullable so that null
 * means "not set". XML-mapped members come from a Styles document, while the XmlIgnore members are
 * set only in code, through CopyOf or through Combine. Some setters have side effects: CopyOf
 * overwrites every setting from the style whose ID it names, RemoveDiffuseBlend set to true clears
 * DiffuseBlend, and OpacityGroup resets OpacityFactor. The result therefore depends on the order
 * of assignment, and a value meant to refine a copied style must be set after CopyOf. Combine
 * merges two styles field by field, and the chosen side differs per field.
 */
using System;
using System.Numerics;
using System.Xml.Serialization;

using Dental.Utils.Core;
using Dental.Utils.XMLUtils;
using Dental.VisLibPP.Core;
using Dental.VisLibPP.DirectX;
using Dental.VisLibPP.Renderers;

namespace Dental.VisLibPP.XMLUtils
{
    [XmlRoot("Style")]
    public partial class Style
    {
        /// <summary>
        /// Each preset getter builds a new instance, so a caller may change the returned style
        /// without affecting other callers. Empty clears the default opacity, so as the override in
        /// Combine it leaves the base opacity in place.
        /// </summary>
        public static Style Empty { get { return new Style() { Opacity = null }; } }
        public static Style Visible { get { return new Style() { Opacity = 1.0f }; } }
        public static Style Invisible { get { return new Style() { Opacity = 0.0f }; } }
        /// <summary>
        /// GrabbableVisible keeps the constructor's opacity of 1, while OnlyGrabbable nulls it, so
        /// only the latter keeps the base opacity when combined.
        /// </summary>
        public static Style GrabbableVisible { get { return new Style() { CanGrab = true }; } }
        public static Style OnlyGrabbable { get { return new Style() { CanGrab = true, Opacity = null }; } }
        /// <summary>
        /// Every value here is non-null, Texture included (it is the literal string "null", not a
        /// null reference). As the override in Combine, each one therefore replaces the matching
        /// base value instead of falling through to it.
        /// </summary>
        public static Style ResetGraphics => new Style()
        {
            Opacity = 0.0f,
            Diffuse = XMLColor.Black,
            Ambient = XMLColor.Black,
            DiffuseFront = XMLColor.Black,
            DiffuseBack = XMLColor.Black,
            Specular = XMLColor.Black,
            SpecularPower = 0.0f,
            Emissive = XMLColor.Black,
            Texture = "null",
            DiffuseBlend = XMLColor4.Black,
        };

        public const string DefaultStyle = "Default";
        public const char Delimiter = ':';

        /// <summary>
        /// Opacity is not read from XML, so a deserialized style has 1.0 unless CopyOf replaces it.
        /// That 1.0 then wins over the base opacity in Combine.
        /// </summary>
        public Style()
        {
            Opacity = 1.0f;
        }

        public Style(bool visibility)
        {
            Opacity = visibility ? 1.0f : 0.0f;
        }

        /// <summary>
        /// The ID is the key for this instance within AllXMLEntities. CopyOf uses the same _id
        /// selector when it searches for a base style.
        /// </summary>
        [XmlAttribute("ID")]
        public string ID
        {
            get { return _id; }
            set
            {
                _id = value;
                AllXMLEntities<Style>.Instance.Access(this, c => c._id);
            }
        }

        /// <summary>
        /// The members marked XmlIgnore from here on are never read from XML.
        /// </summary>
        [XmlIgnore]
        public bool? IdentifyAbutment { get; set; }
        [XmlIgnore]
        public bool? AlwaysRotateCamera { get; set; }
        [XmlIgnore]
        public HighlightPoints HighlightPoints { get; set; }
        [XmlIgnore]
        public bool? CanGrab { get; set; }
        [XmlIgnore]
        public bool? NoGrabUndo { get; set; }
        [XmlIgnore]
        public bool? CanGrabAsWhole { get; set; }

        [XmlIgnore]
        public float? Opacity { get; set; }
        [XmlIgnore]
        public Matrix4x4? World { get; set; }
        [XmlIgnore]
        public Matrix4x4? WorldAtCentroid { get; set; }
        [XmlElement("OpacityFactor", IsNullable = true)]
        public float? OpacityFactor { get; set; }
        [XmlElement("OpacityFactorOverride", IsNullable = true)]
        public float? OpacityFactorOverride { get; set; }
        [XmlElement("FresnelTransparency", IsNullable = true)]
        public bool? FresnelTransparency { get; set; }
        [XmlElement("SSAO", IsNullable = true)]
        public bool? SSAO { get; set; }
        [XmlElement("SameColoring", IsNullable = true)]
        public bool? SameColoring { get; set; }
        [XmlIgnore]
        public eDentalObject? Reference { get; set; }

        [XmlElement("Ambient", IsNullable = true)]
        public XMLColor Ambient { get; set; }
        [XmlElement("DiffuseBack", IsNullable = true)]
        public XMLColor DiffuseBack { get; set; }
        [XmlElement("DiffuseFront", IsNullable = true)]
        public XMLColor DiffuseFront { get; set; }
        [XmlElement("Diffuse", IsNullable = true)]
        public XMLColor Diffuse { get; set; }
        [XmlElement("Specular", IsNullable = true)]
        public XMLColor Specular { get; set; }
        [XmlElement("SpecularPower", IsNullable = true)]
        public float? SpecularPower { get; set; }
        [XmlElement("Emissive", IsNullable = true)]
        public XMLColor Emissive { get; set; }
        [XmlElement("FlatShading", IsNullable = true)]
        public bool? FlatShading { get; set; }
        [XmlElement("DiffuseBlend", IsNullable = true)]
        public XMLColor4 DiffuseBlend { get; set; }

        /// <summary>
        /// Only true has a side effect. A DiffuseBlend assigned after this setter runs is kept.
        /// </summary>
        [XmlElement("RemoveDiffuseBlend", IsNullable = true)]
        public bool? RemoveDiffuseBlend
        {
            get => _removeDiffuseBlend;
            set
            {
                _removeDiffuseBlend = value;
                if (value == true)
                {
                    DiffuseBlend = null;
                }
            }
        }

        [XmlElement("RadiusScale", IsNullable = true)]
        public float? RadiusScale { get; set; }

        /// <summary>
        /// Setting a group sets OpacityFactor to the group's Value, or to null when the group is
        /// null. An OpacityFactor assigned later replaces that value.
        /// </summary>
        [XmlElement("OpacityGroup", IsNullable = true)]
        public XMLOpacity OpacityGroup
        {
            get => _opacityGroup;
            set
            {
                _opacityGroup = value;
                OpacityFactor = _opacityGroup?.Value;
            }
        }

        /// <summary>
        /// When the named style is not found, the miss is logged and every current value stays as
        /// it is. If it is found, all settings are replaced, including ones the base leaves null.
        /// XMLColor, XMLColor4 and XMLOpacity values are shared with the base by reference rather
        /// than cloned.
        /// </summary>
        [XmlAttribute("CopyOf")]
        public string CopyOf
        {
            get { return _copyOf; }
            set
            {
                _copyOf = value;
                var baseStyle = AllXMLEntities<Style>.Instance.Search(_copyOf, c => c._id);
                if (baseStyle == null)
                {
                    RunningLog.Instance.WriteLine("{0} *** Cannot find the base style '{1}' for '{2}'", nameof(Style), _copyOf, _id);
                    return;
                }
                IdentifyAbutment = baseStyle.IdentifyAbutment;
                AlwaysRotateCamera = baseStyle.AlwaysRotateCamera;
                HighlightPoints = baseStyle.HighlightPoints;
                CanGrab = baseStyle.CanGrab;
                NoGrabUndo = baseStyle.NoGrabUndo;
                CanGrabAsWhole = baseStyle.CanGrabAsWhole;
                Reference = baseStyle.Reference;
                Opacity = baseStyle.Opacity;
                Ambient = baseStyle.Ambient;
                Emissive = baseStyle.Emissive;
                Specular = baseStyle.Specular;
                SpecularPower = baseStyle.SpecularPower;
                Diffuse = baseStyle.Diffuse;
                DiffuseBack = baseStyle.DiffuseBack;
                DiffuseFront = baseStyle.DiffuseFront;
                FlatShading = baseStyle.FlatShading;
                DiffuseBlend = baseStyle.DiffuseBlend;
                RadiusScale = baseStyle.RadiusScale;
                FresnelTransparency = baseStyle.FresnelTransparency;
                Texture = baseStyle.Texture;

                // OpacityGroup is copied before OpacityFactor because its setter overwrites
                // OpacityFactor. The base's own OpacityFactor then wins in the end.
                OpacityGroup = baseStyle.OpacityGroup;
                OpacityFactor = baseStyle.OpacityFactor;
                OpacityFactorOverride = baseStyle.OpacityFactorOverride;
                SSAO = baseStyle.SSAO;
                SameColoring = baseStyle.SameColoring;
                WireframeColor = baseStyle.WireframeColor;
                ShowWireframe = baseStyle.ShowWireframe;
                ShowPointCloud = baseStyle.ShowPointCloud;
                ShowFilledMesh = baseStyle.ShowFilledMesh;
                ShowOutline = baseStyle.ShowOutline;
                ScalePointCloud = baseStyle.ScalePointCloud;
                World = baseStyle.World;
                WorldAtCentroid = baseStyle.WorldAtCentroid;
                // This comes after DiffuseBlend, so a true value clears the blend that was just
                // copied.
                RemoveDiffuseBlend = baseStyle.RemoveDiffuseBlend;
                PreserveDetails = baseStyle.PreserveDetails;
                DualHighlight = baseStyle.DualHighlight;
                Spread = baseStyle.Spread;
                GroupSpread = baseStyle.GroupSpread;
                Link2Parent = baseStyle.Link2Parent;
                IsDecoration = baseStyle.IsDecoration;
            }
        }

        [XmlElement("Texture", IsNullable = true)] public string Texture { get; set; }
        [XmlElement("WireframeColor", IsNullable = true)] public XMLColor WireframeColor { get; set; }
        [XmlElement("ShowWireframe", IsNullable = true)] public bool? ShowWireframe { get; set; }
        [XmlElement("ShowPointCloud", IsNullable = true)] public bool? ShowPointCloud { get; set; }
        [XmlElement("ShowFilledMesh", IsNullable = true)] public bool? ShowFilledMesh { get; set; }
        [XmlElement("ShowOutline", IsNullable = true)] public bool? ShowOutline { get; set; }
        [XmlElement("ScalePointCloud", IsNullable = true)] public bool? ScalePointCloud { get; set; }
        [XmlElement("PreserveDetails", IsNullable = true)] public bool? PreserveDetails { get; set; }
        [XmlElement("DualHighlight", IsNullable = true)] public bool? DualHighlight { get; set; }

        /// <summary>
        /// These are runtime-only links between renderers, and only Combine and CopyOf carry them
        /// over.
        /// </summary>
        [XmlIgnore] public bool? Spread { get; set; }
        [XmlIgnore] public Tuple<bool, RendererBase[]> GroupSpread { get; set; }

        // This is the renderer to which the current renderer should be linked to inside the SharedContext.
        // The reason why Link2Parent is in the style is that Link2Parent needs to be retained even as
        // RenderingIdentifier is modified (e.g., events in MILLMaterialData).
        [XmlIgnore] public RendererBase Link2Parent { get; set; }

        // This is an indicator that the renderer is meant to be visual decoration only, and will be short-circuited
        // in collision-detection/grabbing.
        [XmlIgnore] public bool? IsDecoration { get; set; }

        /// <summary>
        /// If either argument is null, the other one is returned as the same instance, not as a
        /// copy. Otherwise a new style is built. Interaction and placement fields take the base
        /// value first: IdentifyAbutment, AlwaysRotateCamera, HighlightPoints, the grab flags,
        /// Reference, OpacityFactorOverride, World, WorldAtCentroid, Spread, GroupSpread,
        /// Link2Parent and IsDecoration. Appearance fields take the override value first.
        /// </summary>
        public static Style Combine(Style overrideStyle, Style baseStyle)
        {
            if (overrideStyle == null)
            {
                return baseStyle;
            }
            if (baseStyle == null)
            {
                return overrideStyle;
            }
            // The constructor's opacity of 1 is replaced below, so the combined Opacity is null
            // when neither side sets it.
            Style combined = new Style();
            combined.IdentifyAbutment = baseStyle.IdentifyAbutment ?? overrideStyle.IdentifyAbutment;
            combined.AlwaysRotateCamera = baseStyle.AlwaysRotateCamera ?? overrideStyle.AlwaysRotateCamera;
            combined.HighlightPoints = baseStyle.HighlightPoints ?? overrideStyle.HighlightPoints;
            combined.CanGrab = baseStyle.CanGrab ?? overrideStyle.CanGrab;
            combined.NoGrabUndo = baseStyle.NoGrabUndo ?? overrideStyle.NoGrabUndo;
            combined.CanGrabAsWhole = baseStyle.CanGrabAsWhole ?? overrideStyle.CanGrabAsWhole;
            combined.Reference = baseStyle.Reference ?? overrideStyle.Reference;
            combined.Opacity = overrideStyle.Opacity ?? baseStyle.Opacity;
            combined.Ambient = overrideStyle.Ambient ?? baseStyle.Ambient;
            combined.Emissive = overrideStyle.Emissive ?? baseStyle.Emissive;
            combined.Specular = overrideStyle.Specular ?? baseStyle.Specular;
            combined.SpecularPower = overrideStyle.SpecularPower ?? baseStyle.SpecularPower;
            // Diffuse is folded into the front and back colors, so the result never carries it.
            combined.Diffuse = null;

            // The order of preference is the override's specific side, then the override's
            // Diffuse, then the base's side, then the base's Diffuse. For example, an override
            // with only Diffuse = c gives DiffuseFront = c and DiffuseBack = c.Invert(), whatever
            // the base holds.
            combined.DiffuseBack = overrideStyle.DiffuseBack ?? overrideStyle.Diffuse?.Invert() ?? baseStyle.DiffuseBack ?? baseStyle.Diffuse?.Invert();
            combined.DiffuseFront = overrideStyle.DiffuseFront ?? overrideStyle.Diffuse ?? baseStyle.DiffuseFront ?? baseStyle.Diffuse;
            combined.FlatShading = overrideStyle.FlatShading ?? baseStyle.FlatShading;
            // When the override sets RemoveDiffuseBlend to true, the base blend is never used. The
            // next line then assigns a true flag, and its setter clears DiffuseBlend. So whenever
            // the combined flag is true, from either side, the combined DiffuseBlend is null.
            combined.DiffuseBlend = overrideStyle.RemoveDiffuseBlend == true ? overrideStyle.DiffuseBlend : overrideStyle.DiffuseBlend ?? baseStyle.DiffuseBlend;
            combined.RemoveDiffuseBlend = overrideStyle.RemoveDiffuseBlend == true ? overrideStyle.RemoveDiffuseBlend : overrideStyle.RemoveDiffuseBlend ?? baseStyle.RemoveDiffuseBlend;
            combined.RadiusScale = overrideStyle.RadiusScale ?? baseStyle.RadiusScale;
            combined.FresnelTransparency = overrideStyle.FresnelTransparency ?? baseStyle.FresnelTransparency;
            combined.SSAO = overrideStyle.SSAO ?? baseStyle.SSAO;
            combined.SameColoring = overrideStyle.SameColoring ?? baseStyle.SameColoring;

            combined.Texture = overrideStyle.Texture ?? baseStyle.Texture;
            // The two factors multiply, a missing side counts as 1, and the product is clamped to
            // [0, 1]. For example, 0.5 and 0.6 give 0.3, 2.0 and 0.8 give 1.6 which is clamped to
            // 1.0, and 0.5 with null gives 0.5. The result is null only when both sides are null.
            combined.OpacityFactor = overrideStyle.OpacityFactor != null || baseStyle.OpacityFactor != null ? Math.Min(Math.Max((overrideStyle.OpacityFactor ?? 1.0f) * (baseStyle.OpacityFactor ?? 1.0f), 0.0f), 1.0f) : default(float?);
            combined.OpacityFactorOverride = baseStyle.OpacityFactorOverride ?? overrideStyle.OpacityFactorOverride;
            combined.WireframeColor = overrideStyle.WireframeColor ?? baseStyle.WireframeColor;
            combined.ShowWireframe = overrideStyle.ShowWireframe ?? baseStyle.ShowWireframe;
            combined.ShowPointCloud = overrideStyle.ShowPointCloud ?? baseStyle.ShowPointCloud;
            combined.ShowFilledMesh = overrideStyle.ShowFilledMesh ?? baseStyle.ShowFilledMesh;
            combined.ShowOutline = overrideStyle.ShowOutline ?? baseStyle.ShowOutline;
            combined.ScalePointCloud = overrideStyle.ScalePointCloud ?? baseStyle.ScalePointCloud;
            combined.World = baseStyle.World ?? overrideStyle.World;
            combined.WorldAtCentroid = baseStyle.WorldAtCentroid ?? overrideStyle.WorldAtCentroid;
            combined.PreserveDetails = overrideStyle.PreserveDetails ?? baseStyle.PreserveDetails;
            combined.DualHighlight = overrideStyle.DualHighlight ?? baseStyle.DualHighlight;

            combined.Spread = baseStyle.Spread ?? overrideStyle.Spread;
            combined.GroupSpread = baseStyle.GroupSpread ?? overrideStyle.GroupSpread;
            combined.Link2Parent = baseStyle.Link2Parent ?? overrideStyle.Link2Parent;
            combined.IsDecoration = baseStyle.IsDecoration ?? overrideStyle.IsDecoration;

            return combined;
        }

        [XmlIgnore] private string _copyOf;
        [XmlIgnore] private string _id;
        [XmlIgnore] private XMLOpacity _opacityGroup;
        [XmlIgnore] private bool? _removeDiffuseBlend;
    }
}
