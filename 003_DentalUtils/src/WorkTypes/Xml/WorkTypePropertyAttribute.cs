/*
 * Attribute that tags a member with a property Type and a short name; both are fixed by the
 * constructor and exposed read-only.
 */
using System;

namespace Dental.Utils.WorkTypes.Xml
{
    public class WorkTypePropertyAttribute : System.Attribute
    {
        #region Fields

        private Type _propertyType;
        private string _shortName;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Both values are required positional arguments wherever the attribute is applied.
        /// </summary>
        public WorkTypePropertyAttribute(Type propertyType, string shortName)
        {
            _propertyType = propertyType;
            _shortName = shortName;
        }

        #endregion Constructors

        #region Properties

        public Type PropertyType
        {
            get
            {
                return _propertyType;
            }
        }

        public string ShortName
        {
            get
            {
                return _shortName;
            }
        }

        #endregion Properties
    }
}
