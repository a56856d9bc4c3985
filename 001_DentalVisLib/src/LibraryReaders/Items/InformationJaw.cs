/*
 * Jaw information whose only serialized data is the occlusion transformation matrix. The
 * constructor sets it to identity, so a missing element yields an untransformed matrix rather than
 * null.
 */
using System.Numerics;
using System.Xml.Serialization;
using Dental.Utils.LibraryReaders;
using Dental.Utils.XMLUtils;

namespace Dental.VisLib.LibraryReaders.Items
{
  public class InformationJaw : Library
  {
    #region Methods

    /// <inheritdoc />
    public InformationJaw()
    {
      this.OcclusionPositionMatrix = new XMLMatrix(Matrix4x4.Identity);
    }

    /// <inheritdoc />
    public override void AddLibraryEntries(Library entriesToAdd)
    {
      // Merging entries is not supported on jaw information, and every call throws.
      throw new System.NotImplementedException();
    }

    #endregion

    #region Properties

    [XmlElement("OcclusionTransformationMatrix")]
    public XMLMatrix OcclusionPositionMatrix { get; set; }

    #endregion
  }
}
