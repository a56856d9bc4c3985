using System.Xml.Serialization;
using System.Numerics;
using System.Collections.Generic;
// external namespace
using Dental.Utils.XMLUtils;

namespace Dental.Utils.Logic.PrSt
{
   /// <summary>
   /// Represents a file processing model with path, material properties, and 3D transformation capabilities.
   /// This class serves as a data model for file operations including material specification, color identification,
   /// and 3D transformation matrices.
   /// </summary>
   public class FileXML : IFile
   {
      /// <summary>Gets or sets the absolute path to the file.</summary>
      [XmlElement(ElementName = "Path")]
      public string Path { get; set; }

      /// <summary>Gets or sets the material specification used for manufacturing.</summary>
      [XmlElement(ElementName = "Material")]
      public string Material { get; set; }

      /// <summary>Gets or sets the visual color representation of the material.</summary>
      [XmlElement(ElementName = "MaterialColor")]
      public string MaterialColor { get; set; }

      /// <summary>Gets or sets the 4x4 matrix representing position and orientation transformations.</summary>
      [XmlElement(ElementName = "TransformationMatrix")]
      public XMLMatrix TransformationMatrix { get; set; }

      public Matrix4x4 M
      {
         // Reading M when TransformationMatrix is null, for example when the element is absent
         // from the XML, throws NullReferenceException.
         get => TransformationMatrix.Matrix;

         // Each assignment creates a new XMLMatrix, so earlier references to the old wrapper no
         // longer track M.
         set => TransformationMatrix = new XMLMatrix(value);

      }
   }

   /// <summary>
   /// The element names here set the XML shape: PrintRequest, then Files, then one File element per
   /// entry.
   /// </summary>
   [XmlRoot(ElementName = "PrintRequest")]
   public class PrintRequestXML: IPrintRequest
   {

      /// <summary>
      /// The getter returns the live list, so a deserializer can fill it through either the getter
      /// or the setter.
      /// </summary>
      [XmlArray(ElementName = "Files")]
      [XmlArrayItem(ElementName = "File", Type = typeof(FileXML))]
      public List<FileXML> Files
      {
         get => _files;
         
         set
         {
            _files.Clear();
            
            // A null assignment clears the list instead of storing null, so Files is never null.
            if (value is null) return;
            
            _files.AddRange(value);
            
         }
      }

      /// <summary>
      /// Returns a new array on every call, so callers cannot change _files through it.
      /// </summary>
      [XmlIgnore]
      public IReadOnlyList<IFile> ReadOnlyFiles => [.. _files];

      [XmlIgnore]
      private readonly List<FileXML>  _files = [];
   }

}
