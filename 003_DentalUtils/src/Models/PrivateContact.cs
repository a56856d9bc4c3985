/*
 * Models a private person's contact record as observable properties, each created in the
 * constructor with a key from UID(name). Fields marked JsonProperty carry the stored data for
 * Newtonsoft.Json. The JsonIgnore fields are values that UIAutoCompute derives from other
 * properties: TxtBirthday from Birthday, IsEmpty from Id, and Initials, FullName and
 * DisplaySortName from LastName and FirstName. MatchSearch lets a search host test a contact
 * against a subset of these properties.
 */
using System;
using System.Linq;

using Newtonsoft.Json;

using Dental.Utils.MVVM;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.SearchHost;



namespace Dental.Utils.Models
{
    /// <summary>
    /// Contact
    /// </summary>
    /// <remarks>Private to separate Contacts from company</remarks>
    public class PrivateContact : PropertyChangedBase, IDirectSearchable
    {
        [JsonProperty]
        public readonly UIPropertyS<Guid> Id;
        [JsonProperty]
        public readonly UIPropertyC<string> ZALNOTORId;
        [JsonProperty]
        public readonly UIPropertyC<string> CustomerNumber;
        [JsonProperty]
        public readonly UIPropertyC<string> LastName;
        [JsonProperty]
        public readonly UIPropertyC<string> FirstName;
        [JsonProperty]
        public readonly UIPropertyC<string> Phone1;
        [JsonProperty]
        public readonly UIPropertyC<string> Phone2;
        [JsonProperty]
        public readonly UIPropertyC<string> Email;

        [JsonProperty]
        public readonly UIPropertyC<string> Street;
        [JsonProperty]
        public readonly UIPropertyC<string> Zip;
        [JsonProperty]
        public readonly UIPropertyC<string> City;

        [JsonProperty]
        public readonly UIPropertyS<Guid> CountryID;
        [JsonProperty]
        public readonly UIPropertyC<string> Country;

        [JsonProperty]
        public readonly UIPropertyS<DateTime> Birthday;
        [JsonProperty]
        public readonly UIPropertyC<string> BirthPlace;
        [JsonProperty]
        public readonly UIPropertyC<string> Comment;

        /// <summary>
        /// The derived display values below are left out of JSON because each is rebuilt from
        /// stored fields.
        /// </summary>
        [JsonIgnore]
        public readonly UIPropertyC<string> TxtBirthday;

        [JsonIgnore]
        public readonly UIPropertyC<string> Initials;

        [JsonIgnore]
        public readonly UIPropertyS<bool> IsEmpty;

        [JsonIgnore]
        public readonly UIPropertyC<string> FullName;

        [JsonIgnore]
        public readonly UIPropertyC<string> DisplaySortName;

        public PrivateContact()
        {
            // Id is handed a new Guid from Guid.NewGuid() along with the name IsEmpty, the
            // property later computed from Id; Birthday below gets DateTime.Now in the same
            // argument position.
            Id = new(UID(nameof(Id)), new UIPropertyCA<Guid>(null, Guid.NewGuid(), new[] { nameof(IsEmpty) }, null));
            ZALNOTORId = new(UID(nameof(ZALNOTORId)));
            CustomerNumber = new(UID(nameof(CustomerNumber)));
            LastName = new(UID(nameof(LastName)));
            FirstName = new(UID(nameof(FirstName)));
            Phone1 = new(UID(nameof(Phone1)));
            Phone2 = new(UID(nameof(Phone2)));
            Email = new(UID(nameof(Email)));

            Street = new(UID(nameof(Street)));
            Zip = new(UID(nameof(Zip)));
            City = new(UID(nameof(City)));

            CountryID = new(UID(nameof(CountryID)));
            Country = new(UID(nameof(Country)));

            Birthday = new(UID(nameof(Birthday)), new UIPropertyCA<DateTime>(null, DateTime.Now, null, null));
            BirthPlace = new(UID(nameof(BirthPlace)));
            Comment = new(UID(nameof(Comment)));

            // Formats with the current culture's short date pattern ("d"), so the text follows the
            // user's locale.
            TxtBirthday = new(UID(nameof(TxtBirthday)), UIAutoCompute.Get<string, DateTime>(Birthday,
                (birthday) => birthday.ToString("d") ?? "-"));

            Initials = new(UID(nameof(Initials)), UIAutoCompute.Get<string, string, string>(LastName, FirstName, (lastName, firstName) =>
            {
                // A missing name part becomes a space instead of letting First() throw on an empty
                // string. The first name's letter comes first: FirstName "anna" and LastName
                // "Smith" give "AS", and an empty LastName gives "A ".
                var a = string.IsNullOrEmpty(lastName) ? ' ' : lastName.First();
                var b = string.IsNullOrEmpty(firstName) ? ' ' : firstName.First();

                return $"{b}{a}".ToUpper();
            }));

            // True only when Id holds Guid.Empty.
            IsEmpty = new(UID(nameof(IsEmpty)), UIAutoCompute.Get(Id, (id) => id == Guid.Empty));

            // FirstName "Anna" and LastName "Smith" give "Anna Smith" here and "Smith, Anna" for
            // DisplaySortName below.
            FullName = new(UID(nameof(FullName)), UIAutoCompute.Get(LastName, FirstName, (lastName, firstName) => firstName + " " + lastName));

            // This is registered under its own key, so each computed property has its own
            // UID.
            DisplaySortName = new(UID(nameof(DisplaySortName)), UIAutoCompute.Get(LastName, FirstName, (lastName, firstName) => lastName + ", " + firstName));
        }

        public bool MatchSearch(ISearchHost host)
        {
            // Returns true on the first property that matches the host. Phone, address, birthday
            // and comment fields are not searched.
            return FirstName.MatchSearch(host) ||
                   LastName.MatchSearch(host) ||
                   FullName.MatchSearch(host) ||
                   DisplaySortName.MatchSearch(host) ||
                   Email.MatchSearch(host) ||
                   CustomerNumber.MatchSearch(host);
        }
    }
}
