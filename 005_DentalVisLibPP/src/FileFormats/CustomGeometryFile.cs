/*
 * Reads the whole file into memory and gives subclasses a MemoryStream over the bytes, plus a
 * read-only flag from the file's attributes; the stream is disposed once the subclass's read
 * completes.
 */
using System.IO;
using System.Threading.Tasks;
using Dental.Utils.Core.IO;

namespace Dental.VisLibPP.FileFormats;

public abstract class CustomGeometryFile : GeometryFile
{
  protected abstract Task<Geometry> Read(string path, MemoryStream stream, bool @readonly, uint defaultMaterialID = 0);
  public override async Task<Geometry> Read(string path, uint defaultMaterialID = 0)
  {
    var file = await LTSFile.GetFileFromPathAsync(path);
    var permissions = await file.GetAttributesAsync();
    var @readonly = permissions.Contains("r");
    var fileContents = await DataStorage.ReadBinaryFileAsync(file);
    using (var stream = new MemoryStream(fileContents))
      return await Read(path, stream, @readonly, defaultMaterialID);
  }
}
