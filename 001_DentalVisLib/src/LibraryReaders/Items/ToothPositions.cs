/*
 * Holds named tooth points read from Tooth elements and serves them per jaw in a fixed order.
 * Teeth is built once from ToothList, keyed by each name trimmed and lower-cased. The two jaw
 * lists are filled lazily from that lookup on first read. The dictionary helpers turn a jaw list
 * into name-to-Vector3 entries for callers that transform the positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Xml.Serialization;

namespace Dental.VisLib.LibraryReaders.Items
{
    [XmlRoot("ToothPositions")]
    public class ToothPositions
    {
        /// <summary>
        /// Lazily built lookup; once it exists, later changes to ToothList are not reflected in it.
        /// </summary>
        [XmlIgnore]
        private Dictionary<String, Tooth> _teeth;
        [XmlElement("Tooth")]
        public List<Tooth> ToothList { get; set; }
        [XmlIgnore]
        private List<Tooth> _upperJawToothPoints = new List<Tooth>();

        [XmlIgnore]
        public List<Tooth> UpperJawToothPoints
        {
            get
            {
                // Fills only while the list is empty, taking at most 14 teeth: 27 down to 21, then
                // 11 up to 17. Teeth 18 and 28 are never included, and absent names are skipped.
                // If none are found, the list stays empty and the lookup runs again on the next
                // read.
                if (this._upperJawToothPoints.Count < 1)
                {
                    AddElement(Teeth, "27", _upperJawToothPoints);
                    AddElement(Teeth, "26", _upperJawToothPoints);
                    AddElement(Teeth, "25", _upperJawToothPoints);
                    AddElement(Teeth, "24", _upperJawToothPoints);
                    AddElement(Teeth, "23", _upperJawToothPoints);
                    AddElement(Teeth, "22", _upperJawToothPoints);
                    AddElement(Teeth, "21", _upperJawToothPoints);
                    AddElement(Teeth, "11", _upperJawToothPoints);
                    AddElement(Teeth, "12", _upperJawToothPoints);
                    AddElement(Teeth, "13", _upperJawToothPoints);
                    AddElement(Teeth, "14", _upperJawToothPoints);
                    AddElement(Teeth, "15", _upperJawToothPoints);
                    AddElement(Teeth, "16", _upperJawToothPoints);
                    AddElement(Teeth, "17", _upperJawToothPoints);

                }

                return _upperJawToothPoints;
            }
        }

        /// <summary>
        /// Normalises the key the same way as Teeth's keys and appends the tooth only when it is
        /// present, so a missing tooth leaves no placeholder entry.
        /// </summary>
        private static void AddElement(Dictionary<String, Tooth> teeth, String key, List<Tooth> list)
        {
            key = key.Trim().ToLower();

            if (!teeth.ContainsKey(key))
                return;
            list.Add(teeth[key]);
        }

        [XmlIgnore]
        private List<Tooth> _lowerJawToothPoints = new List<Tooth>();

        [XmlIgnore]
        public List<Tooth> LowerJawToothPoints
        {
            get
            {
                // Same rule for the lower jaw: 37 down to 31, then 41 up to 47.
                if (this._lowerJawToothPoints.Count < 1)
                {
                    AddElement(Teeth, "37", _lowerJawToothPoints);
                    AddElement(Teeth, "36", _lowerJawToothPoints);
                    AddElement(Teeth, "35", _lowerJawToothPoints);
                    AddElement(Teeth, "34", _lowerJawToothPoints);
                    AddElement(Teeth, "33", _lowerJawToothPoints);
                    AddElement(Teeth, "32", _lowerJawToothPoints);
                    AddElement(Teeth, "31", _lowerJawToothPoints);
                    AddElement(Teeth, "41", _lowerJawToothPoints);
                    AddElement(Teeth, "42", _lowerJawToothPoints);
                    AddElement(Teeth, "43", _lowerJawToothPoints);
                    AddElement(Teeth, "44", _lowerJawToothPoints);
                    AddElement(Teeth, "45", _lowerJawToothPoints);
                    AddElement(Teeth, "46", _lowerJawToothPoints);
                    AddElement(Teeth, "47", _lowerJawToothPoints);
                }

                return _lowerJawToothPoints;
            }
        }

        [XmlIgnore]
        private Dictionary<String, Tooth> Teeth
        {
            get
            {
                // ToothList must be non-null on first read. When two names normalise to the same
                // key, the later tooth wins.
                if (this._teeth == null)
                {
                    this._teeth = new Dictionary<String, Tooth>();
                    foreach (var toothPoint in this.ToothList)
                    {
                        this._teeth[toothPoint.Name.Trim().ToLower()] = toothPoint;
                    }
                }
                return this._teeth;
            }

            set
            {
            }
        }


        /// <summary>
        /// Keys use each tooth's original Name rather than the normalised key. The names are
        /// distinct, because each entry came from a different key.
        /// </summary>
        public IDictionary<String, Vector3> UpperJawToDictionary()
        {
            var dic = new Dictionary<String, Vector3>();

            foreach (var point in this.UpperJawToothPoints)
            {
                dic.Add(point.Name, new Vector3(point.X, point.Y, point.Z));
            }
            return dic;
        }

        /// <summary>
        /// Same conversion for the lower-jaw list.
        /// </summary>
        public IDictionary<String, Vector3> LowerJawToDictionary()
        {
            var dic = new Dictionary<String, Vector3>();

            foreach (var point in this.LowerJawToothPoints)
            {
                dic.Add(point.Name, new Vector3(point.X, point.Y, point.Z));
            }
            return dic;
        }
    }
}
