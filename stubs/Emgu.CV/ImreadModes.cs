// Stand-in for Emgu.CV.CvEnum.ImreadModes (package not served): how Imdecode reads an image.
namespace Emgu.CV.CvEnum;

public enum ImreadModes
{

    /// <summary>Keep the colour type stored in the image.</summary>
    AnyColor = 4

}
