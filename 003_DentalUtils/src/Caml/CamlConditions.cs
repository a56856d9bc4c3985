using System.Xml.Linq;

namespace Dental.Utils.Caml
{
    /// <summary>
    ///     The CAML conditions class.
    /// </summary>
    public class CamlConditions
    {
        private readonly TranslatorFromCamlFactory _translatorFactory;

        private static CamlConditions _instance;


        /// <summary>
        ///     The CAML conditions ctor.
        /// </summary>
        /// <param name="translatorFactory"></param>
        private CamlConditions(TranslatorFromCamlFactory translatorFactory)
        {
            _translatorFactory = translatorFactory;
        }

        /// <summary>
        ///     The to result.
        /// </summary>
        /// <param name="input">The input xml.</param>
        /// <returns>The <see cref="bool" />.</returns>
        private bool ToResult(XElement input)
        {
            return _translatorFactory.Create(input).ToResult();
        }

        /// <summary>
        ///     The evaluate conditions.
        /// </summary>
        /// <param name="input">The input xml.</param>
        /// <returns>The <see cref="bool" />.</returns>
        public static bool Evaluate(XElement input)
        {
            // A missing condition counts as satisfied.
            if (input == null)
            {
                return true;
            }

            // The instance is created lazily without a lock, so concurrent first calls may each
            // build one; they are equivalent.
            if (_instance == null)
            {
                _instance = new CamlConditions(new TranslatorFromCamlFactory(new AnalyzerFromCamlFactoryBase()));
            }

            return _instance.ToResult(input);
        }
    }
}
