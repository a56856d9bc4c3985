/*
 * Entity with an integer key and string name, value and patient columns, mapped through data
 * annotations.
 */
using System.ComponentModel.DataAnnotations;

namespace Dental.Utils.Project.ZALNOTORManager
{
    public partial class Parameters
    {
        [Key]
        public int id { get; set; }

        public string name { get; set; }

        public string value { get; set; }

        public string patient { get; set; }
    }
}
