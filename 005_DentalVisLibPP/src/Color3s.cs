/*
 * Supplies a fixed palette of named RGB colors as shared Vortice Color3 values, so rendering code
 * can pick a color by name instead of writing three channel floats. Each field is set once by a
 * static initializer from three floats in red, green, blue order. Every component shown lies
 * between 0 and 1 inclusive. The class has no methods and keeps no other state, so callers only
 * read the fields and no call order matters.
 */
using Vortice.Mathematics;

namespace Dental.VisLibPP;

/// <summary>
/// Fields are listed in alphabetical order by name. New entries should keep that order so a color
/// can be found by scanning. Color3 carries no alpha, so code that needs transparency must supply
/// its own alpha alongside these values.
/// </summary>
public static class Color3s
{
    /// <summary>
    /// Each channel is an 8-bit level divided by 255 and stored as a float. For example, 240/255
    /// gives 0.94117653 for red and green here, and 1f stands for 255/255.
    /// </summary>
    public static readonly Color3 AliceBlue = new(0.94117653f, 0.9725491f, 1f);
    public static readonly Color3 AntiqueWhite = new(0.9803922f, 0.9215687f, 0.8431373f);
    /// <summary>
    /// Aqua and Cyan further down hold identical components, so the two names are interchangeable
    /// and compare equal.
    /// </summary>
    public static readonly Color3 Aqua = new(0f, 1f, 1f);
    public static readonly Color3 Aquamarine = new(0.49803925f, 1f, 0.8313726f);
    public static readonly Color3 Azure = new(0.94117653f, 1f, 1f);
    public static readonly Color3 Beige = new(0.9607844f, 0.9607844f, 0.86274517f);
    public static readonly Color3 Bisque = new(1f, 0.8941177f, 0.7686275f);
    /// <summary>
    /// Black is all zeros, the lower end of every channel's range. White near the end of the list
    /// is all ones, the upper end.
    /// </summary>
    public static readonly Color3 Black = new(0f, 0f, 0f);
    public static readonly Color3 BlanchedAlmond = new(1f, 0.9215687f, 0.80392164f);
    /// <summary>
    /// Blue uses the pattern shared by Red and Lime: one channel at full intensity and the other
    /// two at zero.
    /// </summary>
    public static readonly Color3 Blue = new(0f, 0f, 1f);
    public static readonly Color3 BlueViolet = new(0.5411765f, 0.16862746f, 0.8862746f);
    public static readonly Color3 Brown = new(0.64705884f, 0.16470589f, 0.16470589f);
    public static readonly Color3 BurlyWood = new(0.8705883f, 0.72156864f, 0.5294118f);
    public static readonly Color3 CadetBlue = new(0.37254903f, 0.61960787f, 0.627451f);
    public static readonly Color3 Chartreuse = new(0.49803925f, 1f, 0f);
    public static readonly Color3 Chocolate = new(0.8235295f, 0.41176474f, 0.11764707f);
    public static readonly Color3 Coral = new(1f, 0.49803925f, 0.3137255f);
    public static readonly Color3 CornflowerBlue = new(0.3921569f, 0.58431375f, 0.9294118f);
    public static readonly Color3 Cornsilk = new(1f, 0.9725491f, 0.86274517f);
    public static readonly Color3 Crimson = new(0.86274517f, 0.078431375f, 0.23529413f);
    public static readonly Color3 Cyan = new(0f, 1f, 1f);
    public static readonly Color3 DarkBlue = new(0f, 0f, 0.54509807f);
    public static readonly Color3 DarkCyan = new(0f, 0.54509807f, 0.54509807f);
    public static readonly Color3 DarkGoldenrod = new(0.72156864f, 0.5254902f, 0.043137256f);
    /// <summary>
    /// DarkGray is lighter than Gray despite its name. Its channels are 169/255 (about 0.663),
    /// while Gray's are 128/255 (about 0.502), so choosing a shade by name alone can give the
    /// opposite of what is expected.
    /// </summary>
    public static readonly Color3 DarkGray = new(0.6627451f, 0.6627451f, 0.6627451f);
    public static readonly Color3 DarkGreen = new(0f, 0.3921569f, 0f);
    public static readonly Color3 DarkKhaki = new(0.7411765f, 0.7176471f, 0.41960788f);
    public static readonly Color3 DarkMagenta = new(0.54509807f, 0f, 0.54509807f);
    public static readonly Color3 DarkOliveGreen = new(0.33333334f, 0.41960788f, 0.18431373f);
    public static readonly Color3 DarkOrange = new(1f, 0.54901963f, 0f);
    public static readonly Color3 DarkOrchid = new(0.6f, 0.19607845f, 0.8000001f);
    public static readonly Color3 DarkRed = new(0.54509807f, 0f, 0f);
    public static readonly Color3 DarkSalmon = new(0.91372555f, 0.5882353f, 0.4784314f);
    public static readonly Color3 DarkSeaGreen = new(0.56078434f, 0.7372549f, 0.54509807f);
    public static readonly Color3 DarkSlateBlue = new(0.28235295f, 0.2392157f, 0.54509807f);
    public static readonly Color3 DarkSlateGray = new(0.18431373f, 0.30980393f, 0.30980393f);
    public static readonly Color3 DarkTurquoise = new(0f, 0.8078432f, 0.8196079f);
    public static readonly Color3 DarkViolet = new(0.5803922f, 0f, 0.82745105f);
    public static readonly Color3 DeepPink = new(1f, 0.078431375f, 0.5764706f);
    public static readonly Color3 DeepSkyBlue = new(0f, 0.7490196f, 1f);
    /// <summary>
    /// Neutral greys keep all three channels equal. From darkest to lightest they run DimGray
    /// 105/255, Gray 128, DarkGray 169, Silver 192, LightGray 211, Gainsboro 220 and WhiteSmoke
    /// 245.
    /// </summary>
    public static readonly Color3 DimGray = new(0.41176474f, 0.41176474f, 0.41176474f);
    public static readonly Color3 DodgerBlue = new(0.11764707f, 0.5647059f, 1f);
    public static readonly Color3 Firebrick = new(0.69803923f, 0.13333334f, 0.13333334f);
    public static readonly Color3 FloralWhite = new(1f, 0.9803922f, 0.94117653f);
    public static readonly Color3 ForestGreen = new(0.13333334f, 0.54509807f, 0.13333334f);
    /// <summary>
    /// Fuchsia has the same components as Magenta, which is full red plus full blue with green off.
    /// </summary>
    public static readonly Color3 Fuchsia = new(1f, 0f, 1f);
    public static readonly Color3 Gainsboro = new(0.86274517f, 0.86274517f, 0.86274517f);
    public static readonly Color3 GhostWhite = new(0.9725491f, 0.9725491f, 1f);
    public static readonly Color3 Gold = new(1f, 0.8431373f, 0f);
    public static readonly Color3 Goldenrod = new(0.854902f, 0.64705884f, 0.1254902f);
    public static readonly Color3 Gray = new(0.5019608f, 0.5019608f, 0.5019608f);
    /// <summary>
    /// Green is only half intensity on its channel (128/255, 0.5019608). The full-intensity pure
    /// green is Lime, (0, 1, 0).
    /// </summary>
    public static readonly Color3 Green = new(0f, 0.5019608f, 0f);
    public static readonly Color3 GreenYellow = new(0.6784314f, 1f, 0.18431373f);
    public static readonly Color3 Honeydew = new(0.94117653f, 1f, 0.94117653f);
    public static readonly Color3 HotPink = new(1f, 0.41176474f, 0.7058824f);
    public static readonly Color3 IndianRed = new(0.80392164f, 0.36078432f, 0.36078432f);
    public static readonly Color3 Indigo = new(0.29411766f, 0f, 0.50980395f);
    public static readonly Color3 Ivory = new(1f, 1f, 0.94117653f);
    public static readonly Color3 Khaki = new(0.94117653f, 0.90196085f, 0.54901963f);
    public static readonly Color3 Lavender = new(0.90196085f, 0.90196085f, 0.9803922f);
    public static readonly Color3 LavenderBlush = new(1f, 0.94117653f, 0.9607844f);
    public static readonly Color3 LawnGreen = new(0.48627454f, 0.98823535f, 0f);
    public static readonly Color3 LemonChiffon = new(1f, 0.9803922f, 0.80392164f);
    public static readonly Color3 LightBlue = new(0.6784314f, 0.8470589f, 0.90196085f);
    public static readonly Color3 LightCoral = new(0.94117653f, 0.5019608f, 0.5019608f);
    public static readonly Color3 LightCyan = new(0.87843144f, 1f, 1f);
    public static readonly Color3 LightGoldenrodYellow = new(0.9803922f, 0.9803922f, 0.8235295f);
    public static readonly Color3 LightGreen = new(0.5647059f, 0.9333334f, 0.5647059f);
    /// <summary>
    /// LightGray is 211/255 (0.82745105) on every channel. That puts it between Silver at 192/255
    /// and Gainsboro at 220/255.
    /// </summary>
    public static readonly Color3 LightGray = new(0.82745105f, 0.82745105f, 0.82745105f);
    public static readonly Color3 LightPink = new(1f, 0.7137255f, 0.7568628f);
    public static readonly Color3 LightSalmon = new(1f, 0.627451f, 0.4784314f);
    public static readonly Color3 LightSeaGreen = new(0.1254902f, 0.69803923f, 0.6666667f);
    public static readonly Color3 LightSkyBlue = new(0.5294118f, 0.8078432f, 0.9803922f);
    public static readonly Color3 LightSlateGray = new(0.4666667f, 0.53333336f, 0.6f);
    public static readonly Color3 LightSteelBlue = new(0.6901961f, 0.7686275f, 0.8705883f);
    public static readonly Color3 LightYellow = new(1f, 1f, 0.87843144f);
    /// <summary>
    /// Lime is the full-strength pure green, (0, 1, 0). Mixed channel by channel with Red it gives
    /// Yellow, and with Blue it gives Cyan.
    /// </summary>
    public static readonly Color3 Lime = new(0f, 1f, 0f);
    public static readonly Color3 LimeGreen = new(0.19607845f, 0.80392164f, 0.19607845f);
    public static readonly Color3 Linen = new(0.9803922f, 0.94117653f, 0.90196085f);
    /// <summary>
    /// Magenta duplicates Fuchsia exactly, so an equality check cannot tell which name a value came
    /// from.
    /// </summary>
    public static readonly Color3 Magenta = new(1f, 0f, 1f);
    /// <summary>
    /// Maroon is Red at half intensity: 128/255 on the red channel only.
    /// </summary>
    public static readonly Color3 Maroon = new(0.5019608f, 0f, 0f);
    public static readonly Color3 MediumAquamarine = new(0.40000004f, 0.80392164f, 0.6666667f);
    public static readonly Color3 MediumBlue = new(0f, 0f, 0.80392164f);
    public static readonly Color3 MediumOrchid = new(0.7294118f, 0.33333334f, 0.82745105f);
    public static readonly Color3 MediumPurple = new(0.5764706f, 0.43921572f, 0.8588236f);
    public static readonly Color3 MediumSeaGreen = new(0.23529413f, 0.7019608f, 0.4431373f);
    public static readonly Color3 MediumSlateBlue = new(0.48235297f, 0.40784317f, 0.9333334f);
    public static readonly Color3 MediumSpringGreen = new(0f, 0.9803922f, 0.6039216f);
    public static readonly Color3 MediumTurquoise = new(0.28235295f, 0.8196079f, 0.8000001f);
    public static readonly Color3 MediumVioletRed = new(0.7803922f, 0.08235294f, 0.52156866f);
    public static readonly Color3 MidnightBlue = new(0.098039225f, 0.098039225f, 0.43921572f);
    public static readonly Color3 MintCream = new(0.9607844f, 1f, 0.9803922f);
    public static readonly Color3 MistyRose = new(1f, 0.8941177f, 0.882353f);
    public static readonly Color3 Moccasin = new(1f, 0.8941177f, 0.70980394f);
    public static readonly Color3 NavajoWhite = new(1f, 0.8705883f, 0.6784314f);
    /// <summary>
    /// Navy is Blue at half intensity: 128/255 on the blue channel, with red and green off.
    /// </summary>
    public static readonly Color3 Navy = new(0f, 0f, 0.5019608f);
    public static readonly Color3 OldLace = new(0.9921569f, 0.9607844f, 0.90196085f);
    /// <summary>
    /// Olive is half-intensity red and green with blue off, the half-strength form of Yellow.
    /// </summary>
    public static readonly Color3 Olive = new(0.5019608f, 0.5019608f, 0f);
    public static readonly Color3 OliveDrab = new(0.41960788f, 0.5568628f, 0.13725491f);
    public static readonly Color3 Orange = new(1f, 0.64705884f, 0f);
    public static readonly Color3 OrangeRed = new(1f, 0.27058825f, 0f);
    public static readonly Color3 Orchid = new(0.854902f, 0.43921572f, 0.83921576f);
    public static readonly Color3 PaleGoldenrod = new(0.9333334f, 0.909804f, 0.6666667f);
    public static readonly Color3 PaleGreen = new(0.59607846f, 0.9843138f, 0.59607846f);
    public static readonly Color3 PaleTurquoise = new(0.6862745f, 0.9333334f, 0.9333334f);
    public static readonly Color3 PaleVioletRed = new(0.8588236f, 0.43921572f, 0.5764706f);
    public static readonly Color3 PapayaWhip = new(1f, 0.93725497f, 0.8352942f);
    public static readonly Color3 PeachPuff = new(1f, 0.854902f, 0.7254902f);
    public static readonly Color3 Peru = new(0.80392164f, 0.52156866f, 0.24705884f);
    public static readonly Color3 Pink = new(1f, 0.75294125f, 0.7960785f);
    public static readonly Color3 Plum = new(0.86666673f, 0.627451f, 0.86666673f);
    public static readonly Color3 PowderBlue = new(0.6901961f, 0.87843144f, 0.90196085f);
    /// <summary>
    /// Purple is half-intensity red and blue with green off, the half-strength form of Magenta.
    /// </summary>
    public static readonly Color3 Purple = new(0.5019608f, 0f, 0.5019608f);
    /// <summary>
    /// Red is (1, 0, 0), the full red channel with green and blue off.
    /// </summary>
    public static readonly Color3 Red = new(1f, 0f, 0f);
    public static readonly Color3 RosyBrown = new(0.7372549f, 0.56078434f, 0.56078434f);
    public static readonly Color3 RoyalBlue = new(0.25490198f, 0.41176474f, 0.882353f);
    public static readonly Color3 SaddleBrown = new(0.54509807f, 0.27058825f, 0.07450981f);
    public static readonly Color3 Salmon = new(0.9803922f, 0.5019608f, 0.44705886f);
    public static readonly Color3 SandyBrown = new(0.9568628f, 0.6431373f, 0.37647063f);
    public static readonly Color3 SeaGreen = new(0.18039216f, 0.54509807f, 0.34117648f);
    public static readonly Color3 SeaShell = new(1f, 0.9607844f, 0.9333334f);
    public static readonly Color3 Sienna = new(0.627451f, 0.32156864f, 0.1764706f);
    /// <summary>
    /// Silver is 192/255 (0.75294125) on every channel, between DarkGray and LightGray in
    /// brightness.
    /// </summary>
    public static readonly Color3 Silver = new(0.75294125f, 0.75294125f, 0.75294125f);
    public static readonly Color3 SkyBlue = new(0.5294118f, 0.8078432f, 0.9215687f);
    public static readonly Color3 SlateBlue = new(0.4156863f, 0.3529412f, 0.80392164f);
    public static readonly Color3 SlateGray = new(0.43921572f, 0.5019608f, 0.5647059f);
    public static readonly Color3 Snow = new(1f, 0.9803922f, 0.9803922f);
    public static readonly Color3 SpringGreen = new(0f, 1f, 0.49803925f);
    public static readonly Color3 SteelBlue = new(0.27450982f, 0.50980395f, 0.7058824f);
    public static readonly Color3 Tan = new(0.8235295f, 0.7058824f, 0.54901963f);
    /// <summary>
    /// Teal is half-intensity green and blue with red off, the half-strength form of Cyan.
    /// </summary>
    public static readonly Color3 Teal = new(0f, 0.5019608f, 0.5019608f);
    public static readonly Color3 Thistle = new(0.8470589f, 0.7490196f, 0.8470589f);
    public static readonly Color3 Tomato = new(1f, 0.38823533f, 0.2784314f);
    public static readonly Color3 Turquoise = new(0.2509804f, 0.87843144f, 0.81568635f);
    public static readonly Color3 Violet = new(0.9333334f, 0.50980395f, 0.9333334f);
    public static readonly Color3 Wheat = new(0.9607844f, 0.8705883f, 0.7019608f);
    /// <summary>
    /// White is (1, 1, 1), every channel at its upper bound.
    /// </summary>
    public static readonly Color3 White = new(1f, 1f, 1f);
    /// <summary>
    /// WhiteSmoke is the lightest neutral grey here short of White, at 245/255 (0.9607844) per
    /// channel.
    /// </summary>
    public static readonly Color3 WhiteSmoke = new(0.9607844f, 0.9607844f, 0.9607844f);
    /// <summary>
    /// Yellow is full red plus full green with blue off. It equals Red and Lime added channel by
    /// channel.
    /// </summary>
    public static readonly Color3 Yellow = new(1f, 1f, 0f);
    /// <summary>
    /// All fields are static readonly, so none can be reassigned after type initialization, and
    /// every reader sees the same values for the life of the process.
    /// </summary>
    public static readonly Color3 YellowGreen = new(0.6039216f, 0.80392164f, 0.19607845f);
}
