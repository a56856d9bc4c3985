/*
 * Describes an XML-configurable input slot that selects HandleEx objects by condition text, with
 * defaults, a resolve mode and an expected match count. Setting Conditions, Default or ResolveAs
 * reparses it at once. PatchAdd and PatchRemove adjust the inputs of a slot that has already
 * matched.
 */
using Dental.Utils;
using Dental.Utils.Core;
using Dental.VisLib.Core;
using Dental.VisLib.Grammar;
using Dental.VisLibPP.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Dental.VisLib.Core
{
   [XmlRoot("InputSlot")]
   public class InputSlot : Match<HandleEx>
   {
       /// <summary>
       /// A Matches value of -1 is what PatchAdd requires, and the parameterless constructor uses
       /// it too.
       /// </summary>
       public InputSlot(string conditions, int matches = -1)
        {
            Matches = matches;
            Conditions = conditions;
        }


        public InputSlot()
        {
            _conditions = string.Empty;
            Matches = -1;
        }

        [XmlAttribute("Conditions")]
        public string Conditions
        {
            get { return _conditions; }
            set
            {
                // The new value is compared before lowercasing, so a differently cased copy of the
                // current text is still reparsed.
                if (_conditions == value) 
                    return;

                _conditions = value.ToLowerInvariant();
                Tokenize();
                Parse();
            }
        }
        [XmlAttribute("ResolveAs")]
        public string ResolveAs
        {
            get { return _resolveAs; }
            set
            {
                _resolveAs = value; ParseResolveAs();
            }
        }
        [XmlAttribute("Default")]
        public string Default
        {
            get { return _default; }
            set
            {
                _default = value.ToLowerInvariant(); ParseDefault();
            }
        }
        [XmlAttribute("Matches")]
        public int Matches
        {
            get { return _matches; }
            set
            {
                _matches = value;
            }
        }

        [XmlAttribute("Options")]
        public string Options
        {
            // Write-only for XML: the getter returns null, and the setter turns CastNull on only
            // when the text contains CastNullResolution, ignoring case.
            get { return null; }
            set
            {
                CastNull = value?.Contains(CastNullResolution, StringComparison.InvariantCultureIgnoreCase) ?? false;
            }
        }


        /// <summary>
        /// A term that does not parse falls back to eDentalObject.Null before the state machine
        /// lookup.
        /// </summary>
        protected override HandleEx GetDefaultOf(string term)
        {
            return StateMachine.Instance.GetHandleExOf(term.AsEnum<eDentalObject>() ?? eDentalObject.Null);
        }

        [XmlIgnore]
        public IEnumerable<eDentalObject> DefaultItems => 
            _defaults?.Select(i => i.AsEnum<eDentalObject>() ?? eDentalObject.Null) ?? new eDentalObject[0];


        /// <summary>
        /// Throws ArgumentException unless Matches is -1, the slot has matched, and h satisfies the
        /// slot's evaluator. Only then is h added to both input lists.
        /// </summary>
        public void PatchAdd(HandleEx h)
        {
            if (-1 != _matches)
                throw new System.ArgumentException(nameof(h));

            if (!Matched)
                throw new System.ArgumentException(nameof(h));


            if (!h.Match(_evaluator))
                throw new System.ArgumentException(nameof(h));

            AllInputsAdd(h);
            InputsAdd(h);
        }

        /// <summary>
        /// Removes h from both lists without the checks PatchAdd makes.
        /// </summary>
        public void PatchRemove(HandleEx h)
        {
            AllInputsRemove(h);
            InputsRemove(h);
        }
    }
}
