/*
 * Entity for legacy project rows, with string columns and byte-array date columns. Three read-only
 * properties turn those bytes into DateTime values. ProjectConversion reads title, notes,
 * CreationDate and DeletionDate from it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text;

namespace Dental.Utils.Project.ZALNOTORManager
{
    public partial class Projects
    {
        [Key]
        public string uid { get; set; }

        public string patient { get; set; }

        [Timestamp]
        public byte[] creationdate { get; set; }

        [Timestamp]
        public byte[] lastchange { get; set; }

        [Timestamp]
        public byte[] deletiondate { get; set; }

        public string title { get; set; }

        public string notes { get; set; }

        public string description { get; set; }

        public string type { get; set; }


        public DateTime CreationDate
        {
            get
            {
                try
                {
                    // The bytes are decoded as UTF-8 text and parsed with DateTime.TryParse under
                    // the current culture. Null bytes, unparseable text or an exception all give
                    // DateTime.MinValue, which ProjectConversion treats as no date.
                    if (creationdate != null && DateTime.TryParse(Encoding.UTF8.GetString(creationdate), out var dt))
                    {
                        return dt;
                    }
                    return DateTime.MinValue;
                }
                catch
                {
                    return DateTime.MinValue;
                }

                
            }
        }

        public DateTime DeletionDate
        {
            get
            {
                try
                {
                    // Same parsing as CreationDate; ProjectConversion marks a project deleted only
                    // when this is not DateTime.MinValue.
                    if (deletiondate != null && DateTime.TryParse(Encoding.UTF8.GetString(deletiondate), out var dt))
                    {
                        return dt;
                    }
                    return DateTime.MinValue;
                }
                catch
                {
                    return DateTime.MinValue;
                }

            }
        }

        public DateTime LastChange
        {
            get
            {
                try
                {
                    // Same parsing and DateTime.MinValue fallback as CreationDate.
                    if (lastchange != null && DateTime.TryParse(Encoding.UTF8.GetString(lastchange), out var dt))
                    {
                        return dt;
                    }
                    return DateTime.MinValue;
                }
                catch
                {
                    return DateTime.MinValue;
                }
            }
        }
    }

}
