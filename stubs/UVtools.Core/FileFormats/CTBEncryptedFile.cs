// Stand-in for UVtools.Core.FileFormats.CTBEncryptedFile (package not served): an encrypted CTB
// printer file's settings; SaveAs writes the plain zip described in FileFormat.cs, not a CTB file.
namespace UVtools.Core.FileFormats;

public class CTBEncryptedFile : FileFormat
{

    public class SlicerSettings
    {
        public float DisplayWidth { get; set; }
        public float DisplayHeight { get; set; }
        public float MachineZ { get; set; }
        public float TotalHeightMillimeter { get; set; }
        public float LayerHeight { get; set; }
        public float ExposureTime { get; set; }
        public float BottomExposureTime { get; set; }
        public float LightOffDelay { get; set; }
        public uint BottomLayerCount { get; set; }
        public uint ResolutionX { get; set; }
        public uint ResolutionY { get; set; }
        public uint LayerCount { get; set; }
        public uint PrintTime { get; set; }
        public uint ProjectorType { get; set; }
        public float BottomLiftHeight { get; set; }
        public float BottomLiftSpeed { get; set; }
        public float LiftHeight { get; set; }
        public float LiftSpeed { get; set; }
        public float RetractSpeed { get; set; }
        public float MaterialMilliliters { get; set; }
        public float MaterialGrams { get; set; }
        public float MaterialCost { get; set; }
        public float BottomLightOffDelay { get; set; }
        public ushort LightPWM { get; set; }
        public ushort BottomLightPWM { get; set; }
        public float BottomLiftHeight2 { get; set; }
        public float BottomLiftSpeed2 { get; set; }
        public float LiftHeight2 { get; set; }
        public float LiftSpeed2 { get; set; }
        public float RetractHeight2 { get; set; }
        public float RetractSpeed2 { get; set; }
        public float RestTimeAfterLift { get; set; }
        public uint PerLayerSettings { get; set; }
        public float RestTimeAfterRetract { get; set; }
        public float RestTimeAfterLift2 { get; set; }
        public uint TransitionLayerCount { get; set; }
        public float BottomRetractSpeed { get; set; }
        public float BottomRetractSpeed2 { get; set; }
        public float RestTimeAfterRetract2 { get; set; }
        public float RestTimeAfterLift3 { get; set; }
        public float RestTimeBeforeLift { get; set; }
        public float BottomRetractHeight2 { get; set; }
        public uint LastLayerIndex { get; set; }
        public string MachineName { get; set; }
    }

    public SlicerSettings Settings { get; } = new SlicerSettings();

    protected override (uint Width, uint Height) Resolution => (Settings.ResolutionX, Settings.ResolutionY);

}
