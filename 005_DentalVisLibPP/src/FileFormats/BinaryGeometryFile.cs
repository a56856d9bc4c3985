/*
 * Base for geometry formats handled as whole byte arrays. Reading resolves the path, fetches the
 * whole file and passes its bytes to the subclass. Writing lets the subclass fill a byte list,
 * which is then stored in one call.
 */
using System;
using Dental.Utils;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dental.VisLibPP.FileFormats;

public abstract class BinaryGeometryFile : GeometryFile
{
  protected abstract Task<Geometry> Read(string path, byte[] contents, bool @readonly, uint defaultMaterialID = 0);
  public override async Task<Geometry> Read(string path, uint defaultMaterialID = 0)
  {
    var file = await LTSFile.GetFileFromPathAsync(path);
    var permissions = await file.GetAttributesAsync();
    // The file counts as read-only when its attribute string contains "r".
    var @readonly = permissions.Contains("r");
    var fileContents = await DataStorage.ReadBinaryFileAsync(file);
    return await Read(path, fileContents, @readonly, defaultMaterialID);
  }

  protected abstract Task Write(Geometry g, string path, List<byte> contents);
  public override async Task<bool> Write(string path, Geometry g)
  {
    try
    {
      var fileContents = new List<byte>();
      await Write(g, path, fileContents);
      await DataStorage.WriteFileAsync(await LTSFile.GetFileFromPathAsync(path), fileContents.ToArray());

      return true;
    }
    catch (Exception e)
    {
      // Any failure while serializing or storing is logged and reported as false rather than
      // thrown.
      RunningLog.Instance.LogException(e);

      return false;
    }
  }
}
