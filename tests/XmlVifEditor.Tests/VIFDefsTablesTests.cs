/*
 * Checks tables in VIFDefs and VIFTextIo against each other, and checks the file name sanitizer.
 */
using System;
using System.Linq;
using Xunit;

namespace XmlVifEditor.Tests
{
    public class VIFDefsTablesTests
    {
        [Fact]
        public void FileNameLosesOnlyTheCharactersAFileNameMayNotHold()
        {
            // The slash becomes a hyphen while the space is kept.
            Assert.Equal("Acme Corp-Widget", VIFDefs.SanitizeFileName("Acme Corp/Widget"));
        }

        [Fact]
        public void NestedFieldsHaveOneBundleTypePerTextIndexAlongTheBundleLineage()
        {
            foreach (var kvp in VIFTextIo.TextFieldIdsToNames)
            {
                // A field missing from FieldTypes counts as zero bundle types.
                VIFDefs.FieldTypes.TryGetValue(kvp.Key, out var types);
                // Each '@' in a text field name stands for one bundle level, so the count must
                // match the bundle types listed.
                Assert.Equal(kvp.Value.Count(ch => ch == '@'), types?.Count ?? 0);
                if (types != null)
                {
                    // Example: types [A, B] require B's lineage up to Component to be [Component,
                    // A, B], so the list order follows the nesting.
                    Assert.Equal(new[] { BundleId.Component }.Concat(types),
                                 BundleInfo.Settings(types.Last()).GetLineage(BundleId.Component));
                }
            }
        }

        [Fact]
        public void ObsoleteNamesAreKeyedAsTheTextReaderLooksThemUp()
        {
            foreach (ObsoleteVIFId id in Enum.GetValues(typeof(ObsoleteVIFId)))
            {
                // Single fails if an obsolete id has no key or more than one.
                var entry = VIFDefs.StringToObsoleteVifId.Single(kvp => kvp.Value.ObsoleteId == id);
                // The key is the lowercased id name, prefixed with "$" when the field holds a
                // string.
                Assert.Equal((entry.Value.Type == ObsoleteFieldType.String ? "$" : "") + id.ToString().ToLower(), entry.Key);
            }
        }
    }
}
