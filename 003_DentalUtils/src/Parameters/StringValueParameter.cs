/*
 * String parameter that also exposes Value as AsTextField for text box binding. It raises a change
 * notification for AsTextField whenever Value changes or events are resent, so both bindings show
 * the same text.
 */
namespace Dental.Utils.Parameters
{
    public class StringValueParameter : ValueParameter<string>
    {
        #region Public Constructors

        public StringValueParameter(string name, string value) : base(name, value) { }

        #endregion Public Constructors

        #region Public Properties

        public string AsTextField
        {
           get { return Value; }
           set { Value = value; }
        }

        #endregion Public Properties

        #region Protected Methods

        protected override void AfterSetter()
        {
            OnPropertyChanged(nameof(AsTextField));
            base.AfterSetter();
        }

        #endregion Protected Methods

        #region Public Methods

        public override void ResendEvents()
        {
            OnPropertyChanged(nameof(AsTextField));
            base.ResendEvents();
        }
        #endregion Public Methods
    }
}
