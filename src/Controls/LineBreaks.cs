using System.Globalization;

namespace Sollaza.Controls
{
    /// <summary>Finds the line break opportunities of a text by the Unicode line breaking algorithm
    /// (UAX #14) in its pair-table form, on the line break classes of Unicode 5.2.0.</summary>
    internal static class LineBreaks
    {
        /// <summary>What may happen after a character.</summary>
        public enum BreakActions : byte
        {
            /// <summary>No break after the character, even before spaces.</summary>
            ProhibitedBreak,
            /// <summary>A break may follow the character.</summary>
            DirectBreak,
            /// <summary>A break may follow the character, a space that ends a run of spaces.</summary>
            IndirectBreak,
            /// <summary>A break may follow the space before a combining mark.</summary>
            CombiningIndirectBreak,
            /// <summary>No break before the combining mark that follows.</summary>
            CombiningProhibitedBreak,
            /// <summary>The line ends after the character; the newline character that follows is not shown.</summary>
            ExplicitBreak
        }

        /// <summary>The line break classes, in the order of the CharacterBreakClasses_5_2_0 resource.
        /// The first 27 are those of the pair table.</summary>
        private enum BreakClasses : byte
        {
            OP, CL, CP, QU, GL, NS, EX, SY, IS, PR, PO, NU, AL, ID, IN, HY, BA, BB, B2, ZW, CM, WJ, H2, H3, JL, JV, JT,
            AI, BK, CB, CR, LF, NL, SA, SG, SP, XX
        }

        // The pair table of Unicode 5.2.0: the row is the class before, the column the class after.
        // _ direct break, % indirect break, # combining indirect break, @ combining prohibited break, ^ prohibited break.
        private static readonly string[] PairTable = {
            "^^^^^^^^^^^^^^^^^^^^@^^^^^^", // OP
            "_^^%%^^^^%%____%%__^#^_____", // CL
            "_^^%%^^^^%%%%__%%__^#^_____", // CP
            "^^^%%%^^^%%%%%%%%%%^#^%%%%%", // QU
            "%^^%%%^^^%%%%%%%%%%^#^%%%%%", // GL
            "_^^%%%^^^______%%__^#^_____", // NS
            "_^^%%%^^^______%%__^#^_____", // EX
            "_^^%%%^^^__%___%%__^#^_____", // SY
            "_^^%%%^^^__%%__%%__^#^_____", // IS
            "%^^%%%^^^__%%%_%%__^#^%%%%%", // PR
            "%^^%%%^^^__%%__%%__^#^_____", // PO
            "%^^%%%^^^%%%%_%%%__^#^_____", // NU
            "%^^%%%^^^__%%_%%%__^#^_____", // AL
            "_^^%%%^^^_%___%%%__^#^_____", // ID
            "_^^%%%^^^_____%%%__^#^_____", // IN
            "_^^%_%^^^__%___%%__^#^_____", // HY
            "_^^%_%^^^______%%__^#^_____", // BA
            "%^^%%%^^^%%%%%%%%%%^#^%%%%%", // BB
            "_^^%%%^^^______%%_^^#^_____", // B2
            "___________________^_______", // ZW
            "%^^%%%^^^__%%_%%%__^#^_____", // CM
            "%^^%%%^^^%%%%%%%%%%^#^%%%%%", // WJ
            "_^^%%%^^^_%___%%%__^#^___%%", // H2
            "_^^%%%^^^_%___%%%__^#^____%", // H3
            "_^^%%%^^^_%___%%%__^#^%%%%_", // JL
            "_^^%%%^^^_%___%%%__^#^___%%", // JV
            "_^^%%%^^^_%___%%%__^#^____%", // JT
        };

        private static readonly byte[] CharacterBreakClasses = Properties.Resources.CharacterBreakClasses_5_2_0;

        /// <summary>Returns one break action for each character of the text: the action at i is the one after character i.
        /// A mandatory break stands as ExplicitBreak on the character before the newline that makes it.</summary>
        public static BreakActions[] GetBreaks(string text)
        {
            var classes = new BreakClasses[text.Length];
            for (int i = 0; i < text.Length; i++)
            {
                classes[i] = ResolveClass((BreakClasses)CharacterBreakClasses[text[i]], text[i]);
            }

            var breaks = new BreakActions[text.Length];
            for (int start = 0; start < text.Length; )
            {
                start += FindLineBreaks(new SubArray<BreakClasses>(classes, start), new SubArray<BreakActions>(breaks, start));
                int last = start - 1;
                if (IsNewline(classes[last]))
                {
                    // The label ends the line before the newline and skips the newline itself.
                    breaks[last] = BreakActions.ProhibitedBreak;
                    if (last > 0)
                    {
                        breaks[last - 1] = BreakActions.ExplicitBreak;
                    }
                }
            }
            return breaks;
        }

        // Rule LB1: classes that the pair table does not hold.
        private static BreakClasses ResolveClass(BreakClasses breakClass, char character)
        {
            switch (breakClass)
            {
                case BreakClasses.AI:
                case BreakClasses.SG:
                case BreakClasses.XX:
                case BreakClasses.CB:
                    return BreakClasses.AL;
                case BreakClasses.SA:
                    UnicodeCategory category = char.GetUnicodeCategory(character);
                    return (category == UnicodeCategory.NonSpacingMark || category == UnicodeCategory.SpacingCombiningMark) ? BreakClasses.CM : BreakClasses.AL;
                default:
                    return breakClass;
            }
        }

        private static bool IsNewline(BreakClasses breakClass)
        {
            return breakClass == BreakClasses.BK || breakClass == BreakClasses.CR || breakClass == BreakClasses.LF || breakClass == BreakClasses.NL;
        }

        private static BreakActions LookUpPair(BreakClasses before, BreakClasses after)
        {
            switch (PairTable[(int)before][(int)after])
            {
                case '_': return BreakActions.DirectBreak;
                case '%': return BreakActions.IndirectBreak;
                case '#': return BreakActions.CombiningIndirectBreak;
                case '@': return BreakActions.CombiningProhibitedBreak;
                default: return BreakActions.ProhibitedBreak;
            }
        }

        /// <summary>Fills in the break actions up to and including the first mandatory break; returns how many characters that took.</summary>
        private static int FindLineBreaks(SubArray<BreakClasses> classes, SubArray<BreakActions> breaks)
        {
            BreakClasses current = classes[0];
            if (current == BreakClasses.LF || current == BreakClasses.NL)
            {
                current = BreakClasses.BK;
            }
            else if (current == BreakClasses.SP)
            {
                current = BreakClasses.WJ;
            }

            int i = 1;
            for (; i < classes.Length && current != BreakClasses.BK && (current != BreakClasses.CR || classes[i] == BreakClasses.LF); i++)
            {
                BreakClasses next = classes[i];
                if (next == BreakClasses.SP)
                {
                    breaks[i - 1] = BreakActions.ProhibitedBreak;
                    continue;
                }
                if (IsNewline(next))
                {
                    breaks[i - 1] = BreakActions.ProhibitedBreak;
                    current = next == BreakClasses.CR ? BreakClasses.CR : BreakClasses.BK;
                    continue;
                }

                BreakActions action = LookUpPair(current, next);
                bool afterSpace = classes[i - 1] == BreakClasses.SP;
                bool combining = action == BreakActions.CombiningIndirectBreak || action == BreakActions.CombiningProhibitedBreak;
                if (!afterSpace && (action == BreakActions.IndirectBreak || action == BreakActions.CombiningIndirectBreak))
                {
                    action = BreakActions.ProhibitedBreak;
                }
                breaks[i - 1] = action;
                if (combining && !afterSpace)
                {
                    // Rule LB9: a combining mark takes the class of the character that it follows.
                    continue;
                }
                current = next;
            }
            breaks[i - 1] = BreakActions.ExplicitBreak;
            return i;
        }
    }
}
