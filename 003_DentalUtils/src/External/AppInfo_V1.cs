using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dental.Utils.External
{
   /// <summary>
   /// Represents application information including working directory, language settings,
   /// executable paths, and hardware configuration details.
   /// </summary>
   [XmlRoot(ElementName = "Root")]
   public class AppInfo_V1
   {
      /// <summary>
      /// Gets or sets the working directory path for the dental CAD application.
      /// </summary>
      [XmlElement(ElementName = "WorkDir")]
      public string WorkDir { get; set; }

      /// <summary>
      /// Gets or sets the file path to the implant planning information file.
      /// </summary>
      [XmlElement(ElementName = "ImplantPlanningInfoPath")]
      public string ImplantPlanningInfoPath { get; set; }

      /// <summary>
      /// Gets or sets the dental project path.
      /// </summary>
      [XmlElement(ElementName = "DentalProject")]
      public string DentalProject { get; set; }

      /// <summary>
      /// Gets or sets the language code used to identify the language file for the application.
      /// </summary>
      [XmlElement(ElementName = "Lang")]
      public string Lang { get; set; }

      /// <summary>
      /// Gets or sets the language code used to identify the language file for the application.
      /// </summary>
      [XmlElement(ElementName = "Language")]
      public string Language { get; set; }

      /// <summary>
      /// Gets or sets the localized name of the language (in the language itself, i.e. en: English de: Deutsch).
      /// </summary>
      [XmlElement(ElementName = "LanguageName")]
      public string LanguageName { get; set; }

      /// <summary>
      /// Gets or sets the scanner hardware model being used.
      /// </summary>
      [XmlElement(ElementName = "Scanner")]
      public string Scanner { get; set; }

      /// <summary>
      /// Gets or sets the executables configuration containing the list of available executable programs.
      /// </summary>
      [XmlElement(ElementName = "Executables")]
      public Executables Executables { get; set; }
   }

   /// <summary>
   /// This root name applies only when Executables is serialized on its own. Inside AppInfo_V1 the
   /// element name comes from the property's XmlElement.
   /// </summary>
   [XmlRoot(ElementName = "Executables")]
   public class Executables
   {

      /// <summary>
      /// XmlElement without XmlArray means Entry elements sit directly under Executables, with no
      /// wrapper element.
      /// </summary>
      [XmlElement(ElementName = "Entry")]
      public List<ExecutablesEntry> Entries { get; set; }
   }

   /// <summary>
   /// Both fields are plain strings; Params is kept as one unparsed string.
   /// </summary>
   [XmlRoot(ElementName = "Entry")]
   public class ExecutablesEntry
   {
      [XmlElement(ElementName = "Path")]
      public string Path { get; set; }

      [XmlElement(ElementName = "Params")]
      public string Params { get; set; }
   }
}
