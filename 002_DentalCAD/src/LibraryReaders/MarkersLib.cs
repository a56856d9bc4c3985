/*
 * Loads a marker library's config.xml under the shared libraries folder and reads its asymmetric
 * axis into a Marker with a precomputed rotation. LoadAsync is the only factory and returns null
 * when the libraries folder, marker folder or config file is missing; GetMarkerInfo reads the
 * parsed document afterwards.
 */
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using System.Xml.Linq;
using Dental.Utils;
using Dental.Utils.Core.IO;
using Dental.VisLib.LibraryReaders.Items;

namespace Dental.CAD.LibraryReaders
{
    public class MarkersLib
    {
        public class Marker
        {
            public AxisAsymmetric AxisAsymmetric
            {
                // Setting the axis recomputes AxisTransform at once; until it is set,
                // AxisTransform is the all-zero default matrix, not identity.
                get => _axisAsymmetric; set { _axisAsymmetric = value;
                    AxisTransform = LibraryReaderHelper.getRotationMatrixFrom(value);}
            }
            public Matrix4x4 AxisTransform { get; private set; }
            
            private AxisAsymmetric _axisAsymmetric;
        }
        
        private XDocument _xmlDoc = null;

        private MarkersLib() { }

        public static async Task<MarkersLib> LoadAsync(string markersPath)
        {
            var librariesPath = await AbutmentsLib.GetLibraryPathAsync();
            if (librariesPath is null) return null;
            var pathPart = DataStorage.MakeFolderPath(librariesPath.Path);
            // Strips the libraries root path so the folder is looked up relative to that root;
            // Replace removes every occurrence, not only a leading one.
            markersPath = markersPath.Replace(pathPart, string.Empty);
            var markersFolder = await librariesPath.GetFolderAsync(markersPath);
            if (markersFolder is null) return null;
            var configFile = await markersFolder.GetFileAsync("config.xml");
            if (configFile is null) return null;
            var configDataContent = await DataStorage.ReadTextFileAsync(configFile);
            MarkersLib markersLib = new MarkersLib();
            markersLib._xmlDoc = XDocument.Parse(configDataContent);
            return markersLib;
        }

        public Marker GetMarkerInfo()
        {
            var axisAsymmetricXml =
                _xmlDoc.Descendants("AxisAsymmetric").SingleOrDefault();
            if (axisAsymmetricXml == null) return null;
            Marker returnVal = new Marker()
            {
                AxisAsymmetric = GetAxisAsymmetric(axisAsymmetricXml)
            };
            return returnVal;
        }
        
        private AxisAsymmetric GetAxisAsymmetric(XElement axisAsymmetric)
        {
            return new AxisAsymmetric()
            {
                X = ((string)axisAsymmetric.Element("x")).AsInt().GetValueOrDefault(),
                Y = ((string)axisAsymmetric.Element("y")).AsInt().GetValueOrDefault(),
                Z = ((string)axisAsymmetric.Element("z")).AsInt().GetValueOrDefault()
            };
        }
    }
}
