/*
 * Builds one FormattedText from a FlowDocument so that its measured size can be used. Paragraphs
 * are flattened to their runs and joined with newlines. Each run's font family, size, style and
 * weight is then applied to its own character range.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Media;

namespace RenviRo
{
    public static class FlowDocumentExtension
    {
        /// <summary>
        /// 按文档中每段文字的字体、字号排出的文字(用来让文本框宽度跟随文字)
        /// </summary>
        public static FormattedText GetFormattedText(this FlowDocument doc)
        {
            // Only Paragraph blocks count. Runs descends into Spans such as Bold or Italic and
            // drops other inlines, which add no text.
            List<List<Run>> lines = doc.Blocks.OfType<Paragraph>().Select(p => Runs(p.Inlines).ToList()).ToList();
            string text = string.Join("\n", lines.Select(l => string.Concat(l.Select(r => r.Text))));
            FormattedText output = new FormattedText(text, CultureInfo.CurrentCulture, doc.FlowDirection,
                new Typeface(doc.FontFamily, doc.FontStyle, doc.FontWeight, doc.FontStretch), doc.FontSize, doc.Foreground, new DPI().Dpi_x / 96.0);
            int offset = 0;
            foreach (List<Run> line in lines)
            {
                foreach (Run run in line)
                {
                    output.SetFontFamily(run.FontFamily, offset, run.Text.Length);
                    output.SetFontSize(run.FontSize, offset, run.Text.Length);
                    output.SetFontStyle(run.FontStyle, offset, run.Text.Length);
                    output.SetFontWeight(run.FontWeight, offset, run.Text.Length);
                    offset += run.Text.Length;
                }
                // Skips the newline between paragraphs: for "ab" and "c" the text is "ab\nc", the
                // first run covers offsets 0–1 and the second starts at 3.
                offset++;
            }
            return output;
        }

        private static IEnumerable<Run> Runs(InlineCollection inlines)
        {
            return inlines.SelectMany(i => i is Span span ? Runs(span.Inlines) : i is Run run ? new[] { run } : Enumerable.Empty<Run>());
        }
    }
}
