/*
 * Holds a list of dependent textual parameters and copies it deeply. Both the copy constructor and
 * CopyTo build a new DependentTextualParameter from each item, so the source and the copy never
 * share item objects.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dental.Utils.WorkTypes.Json
{

    public class DependentParameterList
    {
        [JsonProperty]
        public List<DependentTextualParameter> DependentTextualParameters = new ();

        public DependentParameterList(){}
        /// <summary>
        /// A null source, or a source whose list is null, leaves the new instance with its empty
        /// list.
        /// </summary>
        public DependentParameterList(DependentParameterList source)
        {
            if(source != null && source.DependentTextualParameters != null)
            {
                DependentTextualParameters.Clear();
                foreach (var item in source.DependentTextualParameters)
                {
                    DependentTextualParameters.Add(new DependentTextualParameter(item));
                }
            }
        }
        public virtual void CopyTo(DependentParameterList destination)
        {
            if (destination == null) return;

            // Clearing first makes the destination hold exactly this list's items instead of
            // appending to what it had. The destination's list must not be null.
            destination.DependentTextualParameters.Clear();
            foreach (var item in DependentTextualParameters)
            {
                destination.DependentTextualParameters.Add(new DependentTextualParameter(item));
            }
        }
        public virtual void Reset()
        {
            DependentTextualParameters.Clear();
        }
    }
}
