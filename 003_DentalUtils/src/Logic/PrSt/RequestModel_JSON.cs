using System.Numerics;
using System.Collections.Generic;
// NuGet using 
using Newtonsoft.Json;
// external namespace
using Dental.Utils.JSONUtils;

namespace Dental.Utils.Logic.PrSt
{
   /// <summary>
   /// Represents a JSON-serializable model for file processing operations including path, material,
   /// color, and 3D transformation matrix.
   /// </summary>
   public class FileJSON : IFile
   {
      /// <summary>Gets or sets the absolute path to the file.</summary>
      [JsonProperty("Path")]
      public string Path { get; set; }

      /// <summary>Gets or sets the material specification used for manufacturing.</summary>
      [JsonProperty("Material")]
      public string Material { get; set; }

      /// <summary>Gets or sets the visual color representation of the material.</summary>
      [JsonProperty("MaterialColor")]
      public string MaterialColor { get; set; }

      /// <summary>Gets or sets the 4x4 matrix representing position and orientation transformations.</summary>
      [JsonProperty("TransformationMatrix")]
      public JSONMatrix TransformationMatrix { get; set; }

      /// <summary>
      /// Gets or sets the 4x4 transformation matrix for spatial positioning of the file.
      /// Allows getting and setting transformation matrices directly using System.Numerics.
      /// </summary>
      public Matrix4x4 M
      {
         // Reading M when TransformationMatrix is null (for example, absent from the JSON) hands
         // null to NumCvt.
         get => TransformationMatrix.NumCvt();

         set => TransformationMatrix = value.NumCvt();

      }
   }




   /// <summary>
   /// Represents a 3D printing request in JSON format, containing file information.
   /// </summary>
   public class PrintRequestJSON : IPrintRequest
   {
      /// <summary>
      /// Gets or sets the list of JSON files included in this printing request.
      /// Provides access to manipulate the file collection stored in the internal _files list.
      /// </summary>
      /// <value>A list of JSON files to be printed or processed for 3D printing.</value>
      [JsonProperty("Files")]
      public List<FileJSON> Files
      {
         // Returns the live backing list, so changes made through the getter change this request.
         get => _files;

         set
         {
            // The setter copies the entries into the one backing list instead of keeping the
            // caller's list. Null leaves the list empty.
            _files.Clear();

            if (value is null) return;

            // Later changes to the caller's list do not affect this request.
            _files.AddRange(value);

         }
      }
      /// <summary>
      /// Gets a read-only list of files associated with this print request.
      /// Provides access to the file collection as an IReadOnlyList for safe iteration without modification.
      /// </summary>
      /// <value>A read-only list of IFile objects representing the files to be printed or processed.</value>
      [JsonIgnore]
      public IReadOnlyList<IFile> ReadOnlyFiles => [.. _files];

      /// <summary>
      /// Internal backing field for the Files collection in PrintRequestJSON.
      /// Stores the list of JSON files to be printed or processed for 3D printing.
      /// </summary>
      [JsonIgnore]
      private readonly List<FileJSON> _files = [];

   }
}
