using BradaLin;
using BradaLin.KeyAssignmentSets;
using Xunit;

namespace Jalmetor.Tests;

public class KeyboardTests
{
    [Fact]
    public void NumericKeypadKeysTypeTheCharactersOnTheirButtons()
    {
        // The keypad pairs its i-th button (1-9, 0, minus, decimal point, colon) with the i-th
        // assignment; no key is a letter and shift changes none, so each types its button's glyph.
        var keys = KeyAssignmentSet.For(VirtualKeyboardLayout.English).KeyAssignmentsNumeric;
        Assert.Equal("1234567890-.:", string.Concat(keys.Select(k => (char)k.UnshiftedCodePoint)));
        Assert.All(keys, k =>
        {
            Assert.False(k.IsLetter);
            Assert.Equal(k.UnshiftedCodePoint, k.ShiftedCodePoint);
        });
    }
}
