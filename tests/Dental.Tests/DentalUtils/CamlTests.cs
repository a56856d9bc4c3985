/*
 * Tests the CAML condition translator. Translate builds a translator from markup through the
 * factory, and ToResult evaluates it against the condition fields held in the DataManager
 * singleton. The fields are shared state, so each evaluating test resets DataManager before it
 * sets fields and again at its end. Markup that is malformed or not supported is rejected already
 * when the translator is created.
 */
using System;
using Dental.Utils.Caml;
using Xunit;

namespace Dental.Tests.DentalUtils
{
    public class CamlTests
    {
        private static TranslatorFromCaml Translate(string caml)
            => new TranslatorFromCamlFactory(new AnalyzerFromCamlFactoryBase()).Create(caml);

        [Fact]
        public void ConditionIsTranslatedAndEvaluatedAgainstTheFields()
        {
            // And over Implant and Not Bridge: true only while Implant is set and Bridge is not.
            var translator = Translate("<Conditions><And><Field>Implant</Field><Not><Field>Bridge</Field></Not></And></Conditions>");
            var data = DataManager.Instance;
            data.Reset();

            data.SetConditionField("Implant", true);
            Assert.True(translator.ToResult());

            data.SetConditionField("Bridge", true);
            Assert.False(translator.ToResult());

            // ResetConditionField clears Bridge, so it reads as unset again and the Not turns true
            // once more.
            data.ResetConditionField("Bridge");
            Assert.True(translator.ToResult());
            data.Reset();
        }

        [Fact]
        public void OrIsTrueWhenAnyFieldIsSetAndUnsetFieldsReadFalse()
        {
            // After Reset neither a nor b is set, so Or reads false; setting b alone is enough to
            // make it true.
            var translator = Translate("<Conditions><Or><Field>a</Field><Field>b</Field></Or></Conditions>");
            DataManager.Instance.Reset();
            Assert.False(translator.ToResult());
            DataManager.Instance.SetConditionField("b", true);
            Assert.True(translator.ToResult());
            DataManager.Instance.Reset();
        }

        /// <summary>
        /// Both a wrong root element and unclosed markup must raise an exception whose type name is
        /// XmlNotWellFormedException.
        /// </summary>
        [Theory]
        [InlineData("<Other><Field>a</Field></Other>")]
        [InlineData("<Conditions><Field>a</Field>")]
        public void MarkupThatIsNotAConditionsDocumentIsRejected(string caml)
            => Assert.Equal("XmlNotWellFormedException", Assert.ThrowsAny<Exception>(() => Translate(caml)).GetType().Name);

        [Fact]
        public void ConditionsWithMoreThanOneChildOrUnknownTagsAreRejected()
        {
            // A Conditions root with two children and an unknown Xor tag both raise
            // CamlAnalysisException.
            Assert.Throws<CamlAnalysisException>(() => Translate("<Conditions><Field>a</Field><Field>b</Field></Conditions>"));
            Assert.Throws<CamlAnalysisException>(() => Translate("<Conditions><Xor><Field>a</Field></Xor></Conditions>"));
        }

        /// <summary>
        /// Markup of only whitespace raises ArgumentNullException.
        /// </summary>
        [Fact]
        public void EmptyMarkupIsRejected()
            => Assert.Throws<ArgumentNullException>(() => Translate(" "));
    }
}
