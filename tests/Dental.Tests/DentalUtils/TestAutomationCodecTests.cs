/*
 * Round-trips values through the LosslessStringification codecs and checks what comes back.
 * Doubles, strings, nulls and enums must survive exactly. Text that cannot be parsed falls back to
 * a default value, and a type with no codec yields a null codec.
 */
using System;
using Dental.Utils.TestAutomation;
using Xunit;

namespace Dental.Tests.DentalUtils
{
    public class TestAutomationCodecTests
    {
        [Fact]
        public void RecordedValuesReadBackUnchanged()
        {
            var codecs = LosslessStringification.Instance;

            var d = codecs.GetCodec<double?>();
            // 0.1 + 0.2 is not exactly 0.3 as a double, so only a lossless text form gives back
            // the same value.
            Assert.Equal(0.1 + 0.2, d.ConvertBack(d.Convert(0.1 + 0.2)));
            Assert.Null(d.ConvertBack(d.Convert(null)));

            var s = codecs.GetCodec<string>();
            // The encoded text of "a?b" must contain no question mark, yet it must decode back to
            // "a?b".
            Assert.DoesNotContain("?", s.Convert("a?b"));
            Assert.Equal("a?b", s.ConvertBack(s.Convert("a?b")));

            var e = codecs.GetCodec<DayOfWeek>();
            Assert.Equal(DayOfWeek.Friday, e.ConvertBack(e.Convert(DayOfWeek.Friday)));
        }

        [Fact]
        public void EmptyStringsAndUnreadableTextFallBack()
        {
            var codecs = LosslessStringification.Instance;

            var s = codecs.GetCodec<string>();
            Assert.Null(s.ConvertBack(s.Convert(null)));
            // Null and the empty string must stay distinct after encoding.
            Assert.Equal(string.Empty, s.ConvertBack(s.Convert(string.Empty)));

            // Text that is not a number decodes to 0 instead of throwing.
            Assert.Equal(0, codecs.IntCodec.ConvertBack("not a number"));
            // "yes" is not accepted as true, so it decodes to false.
            Assert.False(codecs.GetCodec<bool>().ConvertBack("yes"));
            // No codec exists for Version, so GetCodec returns null.
            Assert.Null(codecs.GetCodec<Version>());
        }
    }
}
