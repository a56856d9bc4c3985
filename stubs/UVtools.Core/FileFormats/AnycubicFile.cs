// Stand-in for UVtools.Core.FileFormats.AnycubicFile (package not served): an Anycubic printer file's
// header and extra settings; SaveAs writes the plain zip described in FileFormat.cs, not a printer file.
namespace UVtools.Core.FileFormats;

public class AnycubicFile : FileFormat
{

    public class Header
    {
        public float LayerHeight { get; set; }
        public float ExposureTime { get; set; }
        public float WaitTimeBeforeCure { get; set; }
        public float BottomExposureTime { get; set; }
        public uint BottomLayersCount { get; set; }
        public float LiftHeight { get; set; }
        public float LiftSpeed { get; set; }
        public float RetractSpeed { get; set; }
        public float VolumeMl { get; set; }
        public uint AntiAliasing { get; set; }
        public uint ResolutionX { get; set; }
        public uint ResolutionY { get; set; }
        public float WeightG { get; set; }
        public float Price { get; set; }
        public bool PerLayerOverride { get; set; }
        public uint PrintTime { get; set; }
        public uint TransitionLayerCount { get; set; }
        public uint TransitionLayerType { get; set; }
    }

    public class Extra
    {
        public float BottomLiftHeight1 { get; set; }
        public float BottomLiftSpeed1 { get; set; }
        public float BottomRetractSpeed1 { get; set; }
        public float BottomLiftHeight2 { get; set; }
        public float BottomLiftSpeed2 { get; set; }
        public float BottomRetractSpeed2 { get; set; }
        public float LiftHeight1 { get; set; }
        public float LiftSpeed1 { get; set; }
        public float RetractSpeed1 { get; set; }
        public float LiftHeight2 { get; set; }
        public float LiftSpeed2 { get; set; }
        public float RetractSpeed2 { get; set; }
    }

    public Header HeaderSettings { get; } = new Header();

    public Extra ExtraSettings { get; } = new Extra();

    protected override (uint Width, uint Height) Resolution => (HeaderSettings.ResolutionX, HeaderSettings.ResolutionY);

}
