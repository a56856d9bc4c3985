using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Dental.VisLib.LibraryReaders.Items
{
  /// <summary>
  ///   Information about the surface geometry of each tooth. Used for occlusal shell generation
  /// </summary>
  [XmlRoot("TeethDescriptors")]
  public class TeethDescriptors
  {
    #region Methods

    /// <summary>
    ///   Search for a <see cref="ToothDescriptor">tooth descriptor</see>
    /// </summary>
    /// <param name="side">The side. 1 = Right, 2 = Left</param>
    /// <param name="tooth">Tooth number.[1,8]</param>
    /// <returns></returns>
    public ToothDescriptor Query(int side, int tooth)
    {
      // Names are side then tooth, e.g. side 2, tooth 6 gives "26"; returns null when List is
      // null.
      return this.List?.FirstOrDefault(tm => string.Equals(tm.Name, FormatNodeName(side, tooth),
        System.StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    ///    Format the tooth node name by <paramref name="side"/> and <paramref name="tooth"/> numbers
    /// </summary>
    /// <param name="side">The side. 1 = Right, 2 = Left</param>
    /// <param name="tooth">Tooth number.[1,8]</param>
    /// <returns>The formated name</returns>
    private static string FormatNodeName(int side, int tooth)
    {
      // Two-digit values concatenate ambiguously: side 1, tooth 12 and side 11, tooth 2 both give
      // "112".
      return $"{side}{tooth}";
    }

    /// <summary>
    ///   Overwrite an existent descriptor. Doesn't change anything orientation
    /// </summary>
    /// <param name="side">The side. 1 = Right, 2 = Left</param>
    /// <param name="tooth">Tooth number. 1: Incisive, 2: Lateral Incisive, 3: Canine, 4: 1st Premolar,
    /// 5: 2nd Premolar, 6: 1th Molar, 7:  2th Molar, 8: 3th Molar </param>
    /// <param name="m"></param>
    /// <param name="path"></param>
    public void Overwrite(int side, int tooth, System.Numerics.Matrix4x4 m, string path)
    {
      // Creates the list on first write so XML without descriptors still accepts overwrites.
      this.List ??= [];

      ToothDescriptor desc;

      // Replaces the matrix and path of an existing entry in place, keeping the object and its
      // position in the list.
      if ((desc = this.Query(side, tooth)) == null)
      {
        desc = new ToothDescriptor {Name = FormatNodeName(side, tooth), Matrix = m, FilePath = path};
        this.List.Add(desc);
      }
      else
      {
        desc.Matrix = m;
        desc.FilePath = path;
      }
    }

    /// <summary>
    /// Removes by reference equality; does nothing when List is null or the entry is absent.
    /// </summary>
    public void Remove(ToothDescriptor desc)
    {
      this.List?.Remove(desc);
    }

    #endregion

    #region Properties

    [XmlElement("ToothDescriptor")]
    public List<ToothDescriptor> List { get; set; }

    #endregion
  }
}
