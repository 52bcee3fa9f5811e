/*
 * Checks how VersionNumber parses, compares, formats and copies dotted numbers, and how
 * ApplicationVersion is built from a triple or from one description string.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;

namespace XmlVifEditor.Tests
{
    public class VersionTests
    {
        [Fact]
        public void DottedNumbersParseAndCompare()
        {
            var v = new VersionNumber("1.10.3");
            Assert.Equal(new[] { 1, 10, 3 }, v.Numbers);
            // Parts compare as numbers, so 10 beats 9 in the second part.
            Assert.True(v.IsGreaterThan(new VersionNumber("1.9")));
            // An extra trailing part, even zero, makes the longer version greater.
            Assert.True(new VersionNumber("1.2.0").IsGreaterThan(new VersionNumber("1.2")));
            Assert.True(new VersionNumber("1.9").IsLessThan(v));
            Assert.True(v.IsTheSameAs(new VersionNumber("1.10.3")));
            // Versions with different part counts are not the same.
            Assert.False(v.IsTheSameAs(new VersionNumber("1.10")));
            Assert.Equal("--", new VersionNumber("").ToString());
            // An empty version prints as "--", and a null version ranks below any real one.
            Assert.True(new VersionNumber("0.1").IsGreaterThan(new VersionNumber((string)null)));
            // The text reader's "Version 3.1.2" keeps every dotted part.
            Assert.Equal("3.1.2", Regex.Match("Version 3.1.2", @"Version\s+" + VersionNumber.Regex).Groups[1].Value);
        }

        [Fact]
        public void MalformedVersionIsRefused()
        {
            // An empty part or a non-digit part throws FormatException.
            Assert.Throws<FormatException>(() => new VersionNumber("1..2"));
            Assert.Throws<FormatException>(() => new VersionNumber("1.a"));
        }

        [Fact]
        public void SpecVersionMinorShowsTwoDigits()
        {
            var spec = new VersionNumber("3.5");
            // Format specifier "00" on part index 1 pads the minor part, so 5 shows as 05.
            spec.SetFormatSpecifier(1, "00");
            Assert.Equal("3.05", spec.ToString());
            // The copy constructor keeps the format specifier.
            Assert.Equal("3.05", new VersionNumber(spec).ToString());
        }

        [Fact]
        public void ApplicationVersionFromDescriptionOrTriple()
        {
            var triple = new ApplicationVersion("Acme", "Tool", new VersionNumber("1.2"));
            var described = new ApplicationVersion("Acme Tool 1.2");
            // The triple prints as vendor, name and version joined by spaces.
            Assert.Equal("Acme Tool 1.2", triple.ToString());
            // Parsing the description yields the same three parts as the triple.
            Assert.True(described.IsTheSameAs(triple));
            Assert.True(described.IsTheSameAs(new ApplicationVersion("Acme Tool 1.2")));
            Assert.True(described.IsTheSameAs(new ApplicationVersion(described)));
            Assert.False(new ApplicationVersion("Acme Tool 1.3").IsTheSameAs(triple));
            // A differing version, including one with an extra part, breaks sameness.
            Assert.False(triple.IsTheSameAs(new ApplicationVersion("Acme", "Tool", new VersionNumber("1.2.1"))));
            // Comparing with null returns false.
            Assert.False(triple.IsTheSameAs(null));
        }
    }
}
