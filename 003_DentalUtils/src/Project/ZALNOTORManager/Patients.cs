/*
 * Entity for patient rows, keyed by the string uid and mapped through data annotations. The
 * date-like columns, including birthday, carry [Timestamp] and are held as raw byte arrays. Unlike
 * Projects, this class offers no conversion of them to DateTime.
 */
using System.ComponentModel.DataAnnotations;

namespace Dental.Utils.Project.ZALNOTORManager
{
    public partial class Patients
    {
        [Key]
        public string uid { get; set; }

        [Timestamp]
        public byte[] creationdate { get; set; }

        [Timestamp]
        public byte[] lastchange { get; set; }

        [Timestamp]
        public byte[] deletiondate { get; set; }

        public string lastname { get; set; }

        public string firstname { get; set; }

        public string code { get; set; }

        public string address { get; set; }

        public string city { get; set; }

        public string postalcode { get; set; }

        public string state { get; set; }

        public string country { get; set; }

        [Timestamp]
        public byte[] birthday { get; set; }

        public string birthplace { get; set; }

        public string phone1 { get; set; }

        public string phone2 { get; set; }

        public string email { get; set; }

        public string notes { get; set; }
        
        public string customernumber { get; set; }
    }
}
