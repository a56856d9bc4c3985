/*
 * Reads the abutment library's config.xml from an optional package folder and turns its XML into
 * two views: per-article AbutmentInfo records with nested library and implant type data, and flat
 * Abutment records for healing abutments. LoadAsync finds the folder through GetLibraryPathAsync,
 * parses the file once and keeps the XDocument. Both list properties walk that document again on
 * every read. Each Abutment carries its axis values and a matrix derived from them, which the
 * AxisAsymmetric setter keeps in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
 
namespace Dental.CAD.LibraryReaders
{
    using System.Xml.Linq;
    using Dental.Utils;
    using Dental.Utils.Core.IO;
    using Dental.Utils.LibraryReaders;
    using Items;
    using Dental.VisLib.LibraryReaders.Items;

     

    public class AbutmentsLib
    {
        /// <summary>
        /// Parsed config.xml. Only LoadAsync sets it, and both list properties read from it.
        /// </summary>
        XDocument _xmlDoc;


        /// <summary>
        /// Private, so instances come only from LoadAsync, which always sets _xmlDoc before
        /// returning one.
        /// </summary>
        private AbutmentsLib()
        {
        }

        /// <summary>
        /// Returns null when the library folder or config.xml cannot be found; malformed XML makes
        /// XDocument.Parse throw instead.
        /// </summary>
        public static async Task<AbutmentsLib> LoadAsync()
        {
            var dir = await GetLibraryPathAsync();

            if (dir is null)
                return null!;

            var file = await dir.GetFileAsync("config.xml");
            if (file is null)
                return null!;
            var src = await DataStorage.ReadTextFileAsync(file);
            var lib = new AbutmentsLib();
            lib._xmlDoc = XDocument.Parse(src);
            return lib;
        }


        /// <summary>
        /// Walks from the installed package's root to library/EncodeLibrary, returning null as soon
        /// as the package or the library folder is missing.
        /// </summary>
        public static async Task<LTSFolder> GetLibraryPathAsync()
        {
            var dir = await OptionalPackages.GetInstalledLocationAsync("Dental.Libraries.EncodeLibrary");

            if (dir is null)
                return null!;

            dir = await dir.GetFolderAsync("library");

            if (dir is null)
                return null!;

            // This result is not checked here; a null is passed on and LoadAsync handles it.
            dir = await dir.GetFolderAsync("EncodeLibrary");

            return dir;
        }


        /// <summary>
        /// Builds a new list on every get, one entry per Item element found at any depth, with no
        /// caching, so callers reading it repeatedly should keep the result.
        /// </summary>
        public List<AbutmentInfo> AbutmentInfoList
        {
            get
            {

                List<AbutmentInfo> abutmentInfoList = new List<AbutmentInfo>();

                foreach (var item in _xmlDoc.Descendants("Item"))
                {
                    var abutmentInfo = new AbutmentInfo();

                    // Casting an absent XAttribute to string gives null, so a missing attribute
                    // leaves its field null rather than throwing.
                    abutmentInfo.ArticleNumber = (string)item.Attribute("itemNumber");
                    abutmentInfo.ScrewDisplayInformation = (string)item.Attribute("screwDisplayInformation");
                    abutmentInfo.ComponentDisplayName = (string)item.Attribute("componentsDisplayname");
                    // Falls back to 0 when the conversion yields no value, for example when the
                    // implantDiameter attribute is missing.
                    abutmentInfo.ImplantDiameter = Conversions.AsInt((string)item.Attribute("implantDiameter")).GetValueOrDefault();
                    abutmentInfo.LockInfo = (string)item.Attribute("lock");

                    List<ItemLibrary> itemLibraries = new List<ItemLibrary>();
                    // Descendants rather than Elements, so Library, ImplantTypeConfig and
                    // ImplantSubtypeConfig elements are collected at any depth below their parent.
                    foreach (var libraryItem in item.Descendants("Library"))
                    {
                        var itemLibrary = new ItemLibrary();
                        itemLibrary.Name = (string)libraryItem.Attribute("name");
                        itemLibrary.DisplayName = (string)libraryItem.Attribute("displayname");

                        List<ImplantTypeConfig> implantTypeConfigs = new List<ImplantTypeConfig>();
                        foreach (var typeItem in libraryItem.Descendants("ImplantTypeConfig"))
                        {
                            var implantTypeConfig = new ImplantTypeConfig();
                            // Child element values are read through the string cast, so a missing
                            // child element gives null.
                            implantTypeConfig.DisplayInformation = (string)typeItem.Element("DisplayInformation");
                            implantTypeConfig.Material = (string)typeItem.Element("MaterialShortName");
                            implantTypeConfig.Keyword = (string)typeItem.Element("Keyword");

                            List<ImplantSubtypeConfig> implantSubtypeConfigs = new List<ImplantSubtypeConfig>();
                            foreach (var subItem in typeItem.Descendants("ImplantSubtypeConfig"))
                            {
                                ImplantSubtypeConfig subTypeConfig = new ImplantSubtypeConfig();
                                subTypeConfig.DisplayInformation = (string)subItem.Element("DisplayInformation");
                                subTypeConfig.Keyword = (string)subItem.Element("Keyword");

                                implantSubtypeConfigs.Add(subTypeConfig);
                            }
                            // Each level's list is assigned even when empty, so the list fields
                            // are never null for objects built here.
                            implantTypeConfig.subtypeConfigs = implantSubtypeConfigs;

                            implantTypeConfigs.Add(implantTypeConfig);
                        }

                        itemLibrary.implantTypeConfigs = implantTypeConfigs;

                        itemLibraries.Add(itemLibrary);
                    }
                    abutmentInfo.itemLibraries = itemLibraries;
                    abutmentInfoList.Add(abutmentInfo);
                }
                return abutmentInfoList;
            }
        }
        /// <summary>
        /// Flattens the document into one Abutment per EncodeTypeConfig and reads each value from
        /// the level that holds it. TypeScrew supplies screw system, screw type and axis.
        /// EnCodeHealingAbutment supplies diameters, platform switch and library names.
        /// EncodeTypeConfig supplies code, file name, display name and gingiva height. For example,
        /// a TypeScrew with two EnCodeHealingAbutment children of three EncodeTypeConfig each
        /// yields six entries, all sharing that screw's values. The list is built afresh on every
        /// get.
        /// </summary>
        public List<Abutment> Abutments
        {
            get
            {
                var result = new List<Abutment>();
                var typesscrews = _xmlDoc.Descendants("TypeScrew");

                if (typesscrews == null)
                    return null;

                foreach (var item in typesscrews)
                {
                    // Elements matches direct children only, unlike the Descendants search for
                    // TypeScrew.
                    var encodehealingabutments = item.Elements("EnCodeHealingAbutment");

                    foreach (var encodehealingabutment in encodehealingabutments)
                    {
                        var encodetypeconfigs = encodehealingabutment.Elements("EncodeTypeConfig");
                        foreach (var encodetypeconfig in encodetypeconfigs)
                        {
                            var abutment = new Abutment();
                            // Numeric, bool and enum values that fail to convert become their
                            // type's default: 0, false or the default EScrewSystem.
                            abutment.ScrewSystem = Conversions.AsEnum<EScrewSystem>((string)item.Element("ScrewGeometry")).GetValueOrDefault();
                            // platformswitch is read as an attribute of the healing abutment, not
                            // as a child element.
                            abutment.PlatformSwitch = Conversions.AsBool((string)encodehealingabutment.Attributes("platformswitch").FirstOrDefault()).GetValueOrDefault();
                            abutment.Code = Conversions.AsByte((string)encodetypeconfig.Element("Code")).GetValueOrDefault();
                            abutment.EPDiameter = Conversions.AsUInt((string)encodehealingabutment.Element("EPDiameter")).GetValueOrDefault();
                            abutment.DiameterNominal = Conversions.AsFloat((string)encodehealingabutment.Element("DiameterNominal")).GetValueOrDefault();
                            abutment.FileName = (string)encodetypeconfig.Element("AbutmentFilename");
                            abutment.ScrewType = (string)item.Element("DisplayInformation");
                            abutment.DisplayName = (string)encodetypeconfig.Element("DisplayInformation");
                            abutment.GingivaHeight = Conversions.AsInt((string)encodetypeconfig.Element("GingivaHeight")).GetValueOrDefault();
                            abutment.ImplantDiameter = Conversions.AsInt((string)encodehealingabutment.Element("ImplantDiameter")).GetValueOrDefault();
                            // Assigning through the property also computes AxisTransform for this
                            // abutment.
                            abutment.AxisAsymmetric = GetAxisAsymmetric(item.Element("AxisAsymmetric"));
                            abutment.ZalnotorLibrary = (string)encodehealingabutment.Element("ZalnotorLibrary");
                            // Empty string rather than null when the element is absent, unlike
                            // ZalnotorLibrary.
                            abutment.ScanBodyFor3ShapeExport = (string)encodehealingabutment.Element("ScanBodyFor3ShapeExport") ?? string.Empty;

                            result.Add(abutment);
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Expects the TypeScrew's AxisAsymmetric element; with a null argument the Element calls
        /// throw. Missing or unconvertible x, y or z children become 0.
        /// </summary>
        private AxisAsymmetric GetAxisAsymmetric(XElement axisAsymmetric)
        {
            return new AxisAsymmetric
            {
                X = Conversions.AsInt((string)axisAsymmetric.Element("x")).GetValueOrDefault(),
                Y = Conversions.AsInt((string)axisAsymmetric.Element("y")).GetValueOrDefault(),
                Z = Conversions.AsInt((string)axisAsymmetric.Element("z")).GetValueOrDefault()
            };
        }

        /// <summary>
        /// One healing abutment variant. The Abutments getter does not fill Reliability or the
        /// LikeliHood values from the XML.
        /// </summary>
        public class Abutment
        {
            AxisAsymmetric _axisAsymmetric;

            /// <summary>
            /// Returns a new Abutment with the listed properties; the AxisAsymmetric setter
            /// rebuilds AxisTransform rather than copying it.
            /// </summary>
            public Abutment Copy()
            {
                return new Abutment
                {
                    ScrewSystem = ScrewSystem,
                    FileName = FileName,
                    PlatformSwitch = PlatformSwitch,
                    ScrewType = ScrewType,
                    DisplayName = DisplayName,
                    GingivaHeight = GingivaHeight,
                    Code = Code,
                    EPDiameter = EPDiameter,
                    ImplantDiameter = ImplantDiameter,
                    DiameterNominal = DiameterNominal,
                    ZalnotorLibrary = ZalnotorLibrary,
                    Reliability = Reliability,
                    LikeliHoodSystem = LikeliHoodSystem,
                    LikeliHoodRadius = LikeliHoodRadius,
                    LikeliHoodCode = LikeliHoodCode,
                    AxisAsymmetric = AxisAsymmetric
                };
            }

            /// <summary>
            /// Overwrites a subset of dst's properties. The matrix is assigned directly, which the
            /// private setter allows inside this class, so dst.AxisAsymmetric keeps its earlier
            /// value while AxisTransform comes from this instance.
            /// </summary>
            public void CopyTo(Abutment dst)
            {
                dst.FileName = FileName;
                dst.PlatformSwitch = PlatformSwitch;
                dst.AxisTransform = AxisTransform;
                dst.ImplantDiameter = ImplantDiameter;
                dst.GingivaHeight = GingivaHeight;
                dst.Code = Code;
                dst.ZalnotorLibrary = ZalnotorLibrary;
                dst.ScrewType = ScrewType;
            }

            public EScrewSystem ScrewSystem { get; set; }
            public string FileName { get; set; }
            public bool PlatformSwitch { get; set; }
            public string ScrewType { get; set; }
            public string DisplayName { get; set; }
            public int GingivaHeight { get; set; }
            public byte Code { get; set; }
            public uint EPDiameter { get; set; }
            public int ImplantDiameter { get; set; }
            public float DiameterNominal { get; set; }
            /// <summary>
            /// Settable only within the assembly, where Abutments fills it from the XML.
            /// </summary>
            public string ZalnotorLibrary { get; internal set; }
            public string ScanBodyFor3ShapeExport { get; internal set; }
            public string Reliability { get; set; }
            public float LikeliHoodSystem { get; set; }
            public float LikeliHoodRadius { get; set; }
            public float LikeliHoodCode { get; set; }
            /// <summary>
            /// Besides CopyTo, this setter is the only writer of AxisTransform, so the matrix
            /// follows every assignment of the axis values.
            /// </summary>
            public AxisAsymmetric AxisAsymmetric
            {
                get
                {
                    return _axisAsymmetric;
                }
                set
                {
                    _axisAsymmetric = value;
                    AxisTransform = LibraryReaderHelper.getRotationMatrixFrom(value);
                }
            }

            /// <summary>
            /// Stays the default all-zero matrix until AxisAsymmetric is assigned or CopyTo sets
            /// it.
            /// </summary>
            public Matrix4x4 AxisTransform { get; private set; }
        }

        public class ItemLibrary
        {
            public string Name { get; set; }
            public string DisplayName { get; set; }
            public List<ImplantTypeConfig> implantTypeConfigs;
        }
        /// <summary>
        /// A struct holding a list reference: copying an AbutmentInfo copies the reference, so both
        /// copies see the same itemLibraries list.
        /// </summary>
        public struct AbutmentInfo
        {
            public string ScrewDisplayInformation { get; set; }
            public string ComponentDisplayName { get; set; }
            public int ImplantDiameter { get; set; }
            public string LockInfo { get; set; }
            public string ArticleNumber { get; set; }
            public List<ItemLibrary> itemLibraries;
        }
    }
}
