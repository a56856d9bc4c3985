/*
 * Evaluates a condition tree through an injected analyzer. With no analyzer the result is false.
 * An invalid analyzer raises IncorrectCamlException tagged Conditions; otherwise the analyzer's
 * operation is evaluated.
 */
namespace Dental.Utils.Caml
{
    public class TranslatorFromCaml
    {
        private readonly IAnalyzer _analyzerForConditions;

        public TranslatorFromCaml(IAnalyzer analyzerForConditions)
        {
            this._analyzerForConditions = analyzerForConditions;
        }

        public bool ToResult()
        {
            return ToResult(_analyzerForConditions, Tags.Conditions);
        }

        private bool ToResult(IAnalyzer analyzer, string tag)
        {
            if (analyzer == null)
            {
                return false;
            }

            // GetOperation is called only after IsValid returns true.
            if (!analyzer.IsValid())
            {
                throw new IncorrectCamlException(tag);
            }

            return analyzer.GetOperation().ToResult();
        }
    }
}
