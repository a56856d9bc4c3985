/*
 * Writes index.xml into the export zip. The file holds the printing material's name, short name,
 * XY scaling and offset, followed by one layer element per volume plane. Each layer element gives
 * the plane's index, its accumulated z height and its image file name. SliceFileName builds those
 * names with zero padding sized to the plane count.
 */
namespace Dental.CAD.Logic.PrSt
{
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using System.Xml;
    using System.Xml.Linq;
    using Dental.Utils.Core.IO;
    using Dental.VisLibPP.Application3D;

    /// <summary>
    /// W2PFormatExporter
    /// </summary>
    public class W2PFormatExporter : ZipFormatExporter
    {
        /// <summary>
        /// W2PFormatExporter
        /// </summary>
        public W2PFormatExporter(bool withMesh, bool withSupports, PrintStudioCore.ExportHelper press, PrintStudioCore.ExportHelper print)
            : base(withMesh, withSupports, press, print)
        {
        }

        /// <summary>
        /// WritingAsync
        /// </summary>
        protected override async System.Threading.Tasks.Task<bool> WritingAsync(PrintStudioPlatform pla, LTSFile zipFile, System.Tuple<ZipArchive, LTSFile, MemoryStream> zip, SlicingRequest request)
        {
            var core = PrintStudioCore.Instance;

            // root node
            var root = new XElement("root");
            root.Add(new XElement("name", core.GetPrintingMaterial()?.DisplayName ?? string.Empty));
            root.Add(new XElement("data0", core.PrintingMaterialShortName.Value));
            root.Add(new XElement("data1", core.ScalingXY.Value));
            root.Add(new XElement("data2", core.OffsetXY.Value));

            // layer nodes
            decimal zPos = 0.0M;
            var layers = request.Layers.ToList();
            var planesNum = core._volume.Planes.Count;
            for (int sliceNumber = 0; sliceNumber < planesNum; sliceNumber++)
            {
                // Slice ranges are inclusive at both ends. If ranges overlap, the first matching
                // layer wins. A slice outside every range gets a null prefix.
                var layer = layers.FirstOrDefault(_ => _.StartSlice <= sliceNumber && sliceNumber <= _.EndSlice);
                var prefix = layer?.Name;
                // Looks up "<layer name>Thickness", falling back to ModelThickness as the default,
                // then converts thousandths to units. With a null prefix the key is just
                // "Thickness". For example, a value of 100 gives 0.1.
                var thickness = core.GetIntParameter($"{prefix}Thickness", $"{core.GetIntParameter("ModelThickness", "0")}") * 0.001m;
                root.Add(new XElement("layer",
                    new XElement("index", sliceNumber),
                    new XElement("zvalue", zPos),
                    new XElement("filename", this.SliceFileName(sliceNumber + 1))));
                // zvalue is written before adding, so it is the bottom of each slice. With 0.1
                // thickness, slices 0, 1 and 2 get 0, 0.1 and 0.2.
                zPos += thickness;
            }

            // index.xml
            var sb = new StringBuilder();
            // Tab-indented output with no XML declaration.
            var xws = new XmlWriterSettings { Indent = true, IndentChars = "\t", OmitXmlDeclaration = true };
            using (var xw = XmlWriter.Create(sb, xws))
            {
                var document = new XDocument(root);
                document.Save(xw);
            }

            // The XmlWriter has been disposed by this point, so the StringBuilder holds the
            // complete document before it is copied into the zip entry.
            var entry = zip.Item1.CreateEntry("index.xml");
            using (var entryStream = entry.Open())
            using (var dataWriter = new StreamWriter(entryStream))
            {
                await dataWriter.WriteAsync(sb.ToString());
            }

            return true;
        }

        /// <summary>
        /// SliceFileName
        /// </summary>
        /// <param name="i">i</param>
        protected override string SliceFileName(int i)
        {
            // Pads to the digit count of the plane count, and names are 1-based. For example, 250
            // planes gives "D3", so slice index 6 becomes layer_007.png.
            return "layer_" + i.ToString($"D{PrintStudioCore.Instance._volume.Planes.Count.ToString("D").Length}") + ".png";
        }
    }
}
