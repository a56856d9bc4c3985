/*
 * Holds one group of choices tagged with a value ID and copies it deeply. The copy constructor and
 * CopyTo each add a new Choice built from every source choice, so two groups never share Choice
 * objects.
 */
using System.Collections.Generic;
using Dental.Utils.MVVM;
using Newtonsoft.Json;


namespace Dental.Utils.WorkTypes.Json
{

    public class ValueGroup : PropertyChangedBase
    {
        [JsonProperty]
        public List<Choice> Choices
        {
            get => _choices;
            set => Set(ref _choices, value, nameof(Choices));
        }

        private List<Choice> _choices = new List<Choice>();

        private string _valueId;
        [JsonProperty]
        public string ValueID
        {
            get => _valueId;
            set => Set(ref _valueId, value, nameof(ValueID));
        }

        public ValueGroup() { }
        /// <summary>
        /// A null source leaves an empty group with a null ValueID.
        /// </summary>
        public ValueGroup(ValueGroup source)
        {
            if(source != null)
            {
                if (source.Choices != null)
                {
                    Choices.Clear();
                    foreach (var item in source.Choices)
                    {
                        Choices.Add(new Choice(item));
                    }
                }
                ValueID = source.ValueID;
            }
        }
        public virtual void CopyTo(ValueGroup destination)
        {
            if(destination != null)
            {
                // Clearing first makes the destination hold exactly this group's choices. A null
                // destination is ignored.
                destination.Choices.Clear();
                foreach (var item in Choices)
                {
                    destination.Choices.Add(new Choice(item));
                }
            }
        }
        public virtual void Reset()
        {
            // The list is cleared in place rather than replaced, so any holder of this list sees
            // it emptied.
            ValueID = null;
            Choices.Clear();
        }
    }

}
