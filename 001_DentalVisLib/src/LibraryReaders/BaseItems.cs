/*
 * Binds the item list of every BaseItem library to repeated Teethmaster XML elements.
 */
using Dental.VisLib.LibraryReaders.Items;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dental.VisLib.LibraryReaders;

public class BaseItems<T> : LibraryItems<T> where T : BaseItem
{
  [XmlElement("Teethmaster")]
  public override List<T> AllItems { get; set; } = new();
}
