/*
 * Represents a language as a serialized ID and name, and offers a shared Empty instance, with ID
 * Guid.Empty and name "---", to stand for no valid language.
 */
using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Newtonsoft.Json;
using System;

namespace Dental.Utils.Portal
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Language : PropertyChangedBase
    {
        /// <summary>
        /// Placeholder language standing for no valid language.
        /// </summary>
        public static Language Empty;

        /// <summary>
        /// LanguageID
        /// </summary>
        [JsonProperty] public UIPropertyS<Guid> ID { get; }

        /// <summary>
        /// LanguageName
        /// </summary>
        [JsonProperty] public UIPropertyC<string> Name { get; }
        
        /// <summary>
        /// Runs once before Language is first used, so Empty is ready before any caller reads it.
        /// </summary>
        static Language() 
        {
            Empty = new Language();
            Empty.ID.Set(Guid.Empty);
            Empty.Name.Set("---");
        }

        public Language()
        {
            ID = new(UID(nameof(ID))) { Uncopyable = true };
            Name = new(UID(nameof(Name)));
        }
    }
}
