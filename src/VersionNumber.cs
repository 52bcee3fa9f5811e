/*
 * Represents dotted version numbers as a list of integers, with an optional format string per
 * component that is used only for display. Comparisons go component by component, where the first
 * difference decides and otherwise the longer list wins. A version with no components prints "--",
 * and the ordering methods treat it as below any non-empty version.
 */
namespace XmlVifEditor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class VersionNumber
    {
        /// <summary>
        /// The text is split on dots. int.Parse throws for a non-numeric part or an empty one, as
        /// in "1..2". Null or empty text leaves both lists empty.
        /// </summary>
        public VersionNumber(string text)
        {
            Numbers = new List<int>();
            FormatSpecifiers = new List<string>();
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            var parts = text.Split('.');
            for (int index = 0; index < parts.Count(); ++index)
            {
                Numbers.Add(int.Parse(parts[index]));
            }

            // FormatSpecifiers ends up one entry longer than Numbers. For "1.2" it holds three
            // nulls, so the lookups in ToString stay in range.
            while (FormatSpecifiers.Count <= parts.Count())
            {
                FormatSpecifiers.Add(null);
            }
        }

        public List<int> Numbers { get; }

        private List<string> FormatSpecifiers;

        /// <summary>
        /// The index must lie within FormatSpecifiers, or List throws ArgumentOutOfRangeException.
        /// For a version built from empty text that list is empty, so any index throws.
        /// </summary>
        public void SetFormatSpecifier(int index, string specifier)
        {
            FormatSpecifiers[index] = specifier;
        }

        public VersionNumber(VersionNumber rhs)
        {
            // Both lists are copied, so SetFormatSpecifier on the copy leaves the source alone. A
            // null source gives an empty version that prints "--".
            Numbers = rhs == null ? new List<int>() : new List<int>(rhs.Numbers);
            FormatSpecifiers = rhs == null ? new List<string>() : new List<string>(rhs.FormatSpecifiers);
        }

        /// <summary>
        /// Each component uses its specifier when one is set. For example, Numbers [1, 2] with "00"
        /// at index 1 prints "1.02".
        /// </summary>
        public override string ToString()
        {
            if (0 == Numbers.Count)
            {
                return "--";
            }

            var text = "";
            for (int index = 0; index < Numbers.Count; ++index)
            {
                var number = Numbers[index];
                if (!string.IsNullOrEmpty(text))
                {
                    text += ".";
                }

                if (string.IsNullOrEmpty(FormatSpecifiers[index]))
                {
                    text += number.ToString();
                }
                else
                {
                    var format = "{0:" + FormatSpecifiers[index] + "}";
                    text += string.Format(format, number);
                }
            }

            return text;
        }

        /// <summary>
        /// Matches a version inside other text: two or more dot-separated digit runs, captured as
        /// group 1. "3.1" matches, but "3" alone does not.
        /// </summary>
        public static string Regex { get; } = @"(\d+(?:\.\d+)+)";

        /// <summary>
        /// Format specifiers are ignored, so "1.2" equals a "1.2" shown as "1.02". "1.2" and
        /// "1.2.0" differ because their counts differ.
        /// </summary>
        public bool IsTheSameAs(VersionNumber rhs)
        {
            if (rhs == null)
            {
                return false;
            }

            if (Numbers.Count != rhs.Numbers.Count)
            {
                return false;
            }

            for (int index = 0; index < Numbers.Count; ++index)
            {
                if (Numbers[index] != rhs.Numbers[index])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Compares up to the shorter length, where the first unequal component decides. For
        /// example, 1.10 &gt; 1.9 because 10 &gt; 9, and 1.2.1 &gt; 1.2 because the shared parts
        /// match and it is longer. A null or empty argument is beaten by any non-empty version.
        /// </summary>
        public bool IsGreaterThan(VersionNumber vn)
        {
            if (vn == null || 0 == vn.Numbers.Count)
            {
                return Numbers.Count > 0;
            }

            if (0 == Numbers.Count)
            {
                return false;
            }

            for (int index = 0; index < Math.Min(vn.Numbers.Count, Numbers.Count); ++index)
            {
                var number = Numbers[index];
                var vnNumber = vn.Numbers[index];
                if (number != vnNumber)
                {
                    return number > vnNumber;
                }
            }

            return Numbers.Count > vn.Numbers.Count;
        }

        /// <summary>
        /// Same walk as IsGreaterThan, except that equal components with equal counts give true.
        /// For example, 1.2 &gt;= 1.2 but not 1.2 &gt;= 1.2.0.
        /// </summary>
        public bool IsGreaterThanOrEqual(VersionNumber vn)
        {
            if (vn == null || 0 == vn.Numbers.Count)
            {
                return Numbers.Count > 0;
            }

            if (0 == Numbers.Count)
            {
                return false;
            }

            for (int index = 0; index < Math.Min(vn.Numbers.Count, Numbers.Count); ++index)
            {
                var number = Numbers[index];
                var vnNumber = vn.Numbers[index];
                if (number != vnNumber)
                {
                    return number > vnNumber;
                }
            }

            return Numbers.Count >= vn.Numbers.Count;
        }

        /// <summary>
        /// Each less-than test is the negation of the opposite greater-than test, so the two can
        /// never both be true.
        /// </summary>
        public bool IsLessThan(VersionNumber vn)
        {
            return !IsGreaterThanOrEqual(vn);
        }

        public bool IsLessThanOrEqual(VersionNumber vn)
        {
            return !IsGreaterThan(vn);
        }
    }
}
