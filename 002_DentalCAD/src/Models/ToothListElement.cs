using Dental.CAD.Messages;
using Dental.Utils;


namespace Dental.CAD.Models
{
    /// <summary>
    /// Class ToothListElement
    /// </summary>
    public class ToothListElement
    {
        /// <summary>
        /// Gets or sets a value indicating whether [handled].
        /// </summary>
        /// <value><c>true</c> if [handled]; otherwise, <c>false</c>.</value>
        public bool Handled { get; set; }

        /// <summary>
        /// Gets or sets the type of the screw.
        /// </summary>
        /// <value>The type of the screw.</value>
        public string ScrewType { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the reliability.
        /// </summary>
        /// <value>The reliability.</value>
        public string Reliability { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [skipped].
        /// </summary>
        /// <value>
        /// <c>true</c> if [skipped]; otherwise, <c>false</c>.
        /// </value>
        public bool Skipped { get; set; }
    }
}
