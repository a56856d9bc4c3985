/*
 * Calls WPF-style value converters directly, with a value, target type and parameter, and checks
 * both directions. The enum converter ties a bool toggle to the enum member named in the
 * parameter. It falls back to Undefined, or to the enum's default member, when unchecked or when
 * the name does not exist. The other converters invert bools, map null to empty text for nullable
 * doubles, and turn bools, text and objects into a bool.
 */
using System;
using Dental.Utils.Controls;
using Xunit;

namespace Dental.Tests.DentalUtils
{
    public class UIConverterTests
    {
        private enum Mode { Undefined, Edit, Remove }

        private enum Side { Left, Right }

        [Fact]
        public void EnumToggleChecksTheNamedMemberAndWritesItBack()
        {
            var c = new DirectEnumEqualityConverter();

            // The member name in the parameter is compared without regard to case.
            Assert.Equal(true, c.Convert(Mode.Edit, typeof(bool), "edit", null));
            Assert.Equal(false, c.Convert(Mode.Remove, typeof(bool), "Edit", null));
            Assert.Equal(Mode.Remove, c.ConvertBack(true, typeof(Mode), "Remove", null));
            // A nullable enum target type also yields the named member.
            Assert.Equal(Mode.Remove, c.ConvertBack(true, typeof(Mode?), "Remove", null));
        }

        [Fact]
        public void EnumToggleFallsBackToUndefinedOrTheDefaultMember()
        {
            var c = new DirectEnumEqualityConverter();

            // Unchecking, or naming a member that does not exist, yields Undefined rather than the
            // named member.
            Assert.Equal(Mode.Undefined, c.ConvertBack(false, typeof(Mode), "Edit", null));
            Assert.Equal(Mode.Undefined, c.ConvertBack(true, typeof(Mode), "NoSuchMember", null));
            // Side has no Undefined member, so the result is Left, the member whose value is zero.
            Assert.Equal(Side.Left, c.ConvertBack(false, typeof(Side), "Right", null));
            Assert.Equal(false, c.Convert(null, typeof(bool), "Edit", null));
            // A target type that is not an enum gives null.
            Assert.Null(c.ConvertBack(true, typeof(string), "Edit", null));
        }

        [Fact]
        public void InvertBoolFlipsBothWays()
        {
            var c = new InvertBoolConverter();

            Assert.Equal(false, c.Convert(true, typeof(bool), null, null));
            Assert.Equal(true, c.ConvertBack(false, typeof(bool), null, null));
            // Null is treated as false and flipped to true.
            Assert.Equal(true, c.Convert(null, typeof(bool), null, null));
        }

        [Fact]
        public void NullableNumberBoxKeepsEmptyTextAsNull()
        {
            var c = new DoubleNullStringConverter();

            Assert.Equal("", c.Convert(null, typeof(string), null, null));
            // Both directions use the current culture, which is why the expected text comes from
            // 2.5.ToString().
            Assert.Equal(2.5.ToString(), c.Convert(2.5, typeof(string), null, null));
            Assert.Equal(2.5, c.ConvertBack(2.5.ToString(), typeof(double?), null, null));
            Assert.Null(c.ConvertBack("", typeof(double?), null, null));
            // Both empty text and unparsable text read back as null.
            Assert.Null(c.ConvertBack("abc", typeof(double?), null, null));
        }

        [Fact]
        public void NonNullBoolTakesBoolsTextAndObjects()
        {
            var c = new NonNullBoolConverter();

            Assert.Equal(true, c.Convert(true, typeof(bool), null, null));
            Assert.Equal(false, c.Convert("", typeof(bool), null, null));
            // Any non-empty string or non-null object counts as true.
            Assert.Equal(true, c.Convert("x", typeof(bool), null, null));
            Assert.Equal(true, c.Convert(new object(), typeof(bool), null, null));
            // The parameter "!" turns a null value into true.
            Assert.Equal(true, c.Convert(null, typeof(bool), "!", null));
        }
    }
}
