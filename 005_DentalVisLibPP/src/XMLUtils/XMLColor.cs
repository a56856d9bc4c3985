/*
 * Holds RGB colors read from XML attributes, stored in a Vortice Color3. The Name, CopyOf, Blend
 * and Scale setters rework the channels: they copy another named color, scale the channels, or
 * move them toward black or white. Each acts on the current channels, so the result depends on the
 * order the setters run. XMLColor4 adds an alpha channel that Blend leaves alone, and its
 * extra-dark and extra-light factors are 0.2 where XMLColor uses 0.1.
 */
using System;
using System.Numerics;
using System.Xml.Serialization;

using Vortice.Mathematics;

using Dental.Utils.Core;
using Dental.Utils.XMLUtils;

namespace Dental.VisLibPP.XMLUtils
{   
    public class XMLColor
    {
        public static readonly XMLColor White = new XMLColor() { R = 1.0f, G = 1.0f, B = 1.0f };
        public static readonly XMLColor Gray75p = new XMLColor() { R = 0.75f, G = 0.75f, B = 0.75f };
        public static readonly XMLColor Gray50p = new XMLColor() { R = 0.50f, G = 0.50f, B = 0.50f };
        public static readonly XMLColor Gray25p = new XMLColor() { R = 0.25f, G = 0.25f, B = 0.25f };
        public static readonly XMLColor Black = new XMLColor() { R = 0.00f, G = 0.00f, B = 0.00f };

        /// <summary>
        /// When Access returns a color, the channels take that color's values times the remembered
        /// _scale. For example, a base of (0.8, 0.4, 0.2) with _scale 0.5 gives (0.4, 0.2, 0.1).
        /// _scale is 1 unless Scale was set earlier.
        /// </summary>
        [XmlAttribute("Name")]
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                var baseColor = AllXMLEntities<XMLColor>.Instance.Access(this, color => color._name);
                if (baseColor != null)
                {
                    R = baseColor.R * _scale;
                    G = baseColor.G * _scale;
                    B = baseColor.B * _scale;
                }
            }
        }

        /// <summary>
        /// The channels are copied as they are, without applying _scale. The getter returns an
        /// empty string, so only the effect is kept, not the name.
        /// </summary>
        [XmlAttribute("CopyOf")]
        public string CopyOf
        {
            get { return string.Empty; }
            set
            {
                XMLColor baseColor = AllXMLEntities<XMLColor>.Instance.Search(value, color => color._name);
                if (baseColor == null)
                {
                    RunningLog.Instance.WriteLine("{0} *** Cannot find the base color '{1}' for '{2}'", nameof(XMLColor), value, _name);
                    return;
                }
                R = baseColor.R;
                G = baseColor.G;
                B = baseColor.B;
            }
        }

        /// <summary>
        /// Dark modes multiply each channel, and light modes move it toward 1 by the same factor.
        /// With R = 0.4: "dark" gives 0.2, "extradark" gives 0.04, "light" gives 1 - 0.6 × 0.5 =
        /// 0.7, and "extralight" gives 1 - 0.6 × 0.1 = 0.94. Any other value changes nothing.
        /// </summary>
        [XmlAttribute("Blend")]
        public string Blend
        {
            get { return string.Empty; }
            set
            {
                if (value.Equals("extradark", StringComparison.OrdinalIgnoreCase))
                {
                    R *= 0.1f;
                    G *= 0.1f;
                    B *= 0.1f;
                }
                if (value.Equals("dark", StringComparison.OrdinalIgnoreCase))
                {
                    R *= 0.5f;
                    G *= 0.5f;
                    B *= 0.5f;
                }
                if (value.Equals("light", StringComparison.OrdinalIgnoreCase))
                {
                    R = 1.0f - (1.0f - R) * 0.5f;
                    G = 1.0f - (1.0f - G) * 0.5f;
                    B = 1.0f - (1.0f - B) * 0.5f;
                }
                if (value.Equals("extralight", StringComparison.OrdinalIgnoreCase))
                {
                    R = 1.0f - (1.0f - R) * 0.1f;
                    G = 1.0f - (1.0f - G) * 0.1f;
                    B = 1.0f - (1.0f - B) * 0.1f;
                }
            }
        }

        [XmlAttribute("R")]
        public float R { get { return _color3.R; } set { _color3 = new Color3(value, _color3.G, _color3.B); } }

        [XmlAttribute("G")]
        public float G { get { return _color3.G; } set { _color3 = new Color3(_color3.R, value, _color3.B); } }

        [XmlAttribute("B")]
        public float B { get { return _color3.B; } set { _color3 = new Color3(_color3.R, _color3.G, value); } }

        /// <summary>
        /// The current channels are multiplied at the moment Scale is set, and the factor is
        /// remembered for a later Name. Setting Scale twice multiplies twice, for example 0.5 then
        /// 0.5 turns R = 0.8 into 0.2, while _scale keeps only the last factor.
        /// </summary>
        [XmlAttribute("Scale")]
        public float Scale
        {
            get { return _scale; }
            set
            {
                _scale = value;
                _color3 = new Color3(_color3.R * _scale, _color3.G * _scale, _color3.B * _scale);
            }
        }

        // The written channels already carry the scale, so Scale is not written with them.
        public bool ShouldSerializeScale() => false;

        [XmlIgnore]
        private float _scale = 1.0f;

        [XmlIgnore]
        public Color3 Color3 => _color3;

        /// <summary>
        /// Unlike Color, which always has alpha 1, this lets the caller choose the alpha.
        /// </summary>
        public Color4 GetColor4(float a = 1.0f) => new Color4(_color3.R, _color3.G, _color3.B, a);

        [XmlIgnore]
        public Color Color => new Color(_color3.R, _color3.G, _color3.B, 1.0f);

        [XmlIgnore]
        public Vector3 Vector3 => new Vector3(_color3.R, _color3.G, _color3.B);

        [XmlIgnore]
        private Color3 _color3;

        [XmlIgnore]
        private string _name;
    }

    /// <summary>
    /// Black here also has alpha 0, so it is fully transparent as well as black.
    /// </summary>
    public class XMLColor4
    {
        public static readonly XMLColor4 Black = new XMLColor4() { R = 0.0f, G = 0.0f, B = 0.0f, A = 0.0f };

        [XmlAttribute("R")]
        public float R { get { return _color.R; } set { _color = new Color4(value, _color.G, _color.B, _color.A); } }

        [XmlAttribute("G")]
        public float G { get { return _color.G; } set { _color = new Color4(_color.R, value, _color.B, _color.A); } }

        [XmlAttribute("B")]
        public float B { get { return _color.B; } set { _color = new Color4(_color.R, _color.G, value, _color.A); } }

        [XmlAttribute("A")]
        public float A { get { return _color.A; } set { _color = new Color4(_color.R, _color.G, _color.B, value); } }

        [XmlAttribute("Blend")]
        public string Blend
        {
            get { return string.Empty; }
            set
            {
                // The same formulas as XMLColor apply, but the extra modes use 0.2: "extralight"
                // turns R = 0.4 into 1 - 0.6 × 0.2 = 0.88.
                if (value.Equals("extradark", StringComparison.OrdinalIgnoreCase))
                {
                    R *= 0.2f;
                    G *= 0.2f;
                    B *= 0.2f;
                }
                if (value.Equals("dark", StringComparison.OrdinalIgnoreCase))
                {
                    R *= 0.5f;
                    G *= 0.5f;
                    B *= 0.5f;
                }
                if (value.Equals("light", StringComparison.OrdinalIgnoreCase))
                {
                    R = 1.0f - (1.0f - R) * 0.5f;
                    G = 1.0f - (1.0f - G) * 0.5f;
                    B = 1.0f - (1.0f - B) * 0.5f;
                }
                if (value.Equals("extralight", StringComparison.OrdinalIgnoreCase))
                {
                    R = 1.0f - (1.0f - R) * 0.2f;
                    G = 1.0f - (1.0f - G) * 0.2f;
                    B = 1.0f - (1.0f - B) * 0.2f;
                }
            }
        }

        public Color4 Color => _color;

        [XmlIgnore]
        private Color4 _color;
    }

    class XMLNamedResource
    {
    }
}
