/*
 * Attached property that turns text with ** markers into TextBlock inlines, alternating normal and
 * bold runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LanteLor.Components
{
    public class TextBlockFormatter
    {
        public static readonly DependencyProperty FormattedTextProperty =
            DependencyProperty.RegisterAttached("FormattedText",
            typeof(string), typeof(TextBlockFormatter),
            new PropertyMetadata(null, FormattedTextPropertyChanged));

        public static void SetFormattedText(DependencyObject textBlock, string value)
        {
            textBlock.SetValue(FormattedTextProperty, value);
        }

        public static string GetFormattedText(DependencyObject textBlock)
        {
            return (string)textBlock.GetValue(FormattedTextProperty);
        }

        private static void FormattedTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TextBlock).ClearValue(TextBlock.TextProperty);
            var tb = d as TextBlock;
            tb.Inlines.Clear();
            var spannedText = FormatText((string)e.NewValue ?? string.Empty);
            tb.Inlines.AddRange(spannedText);
        }

        public static IList<Run> FormatText(string text)
        {
            // Example: "a **b** c" splits into "a ", "b" and " c", giving normal, bold, normal;
            // "**x**" gives empty segments around x, which are dropped, leaving one bold run.
            var splitText = text.Split(new[] { "**" }, System.StringSplitOptions.None);

            // Every second segment lies between bold markers
            var parsedRuns = splitText.Select((t, i) => new Run()
            {
                Text = t,
                FontWeight = i % 2 == 0 ? FontWeights.Normal : FontWeights.Bold
            });

            return parsedRuns
                .Where(r => !string.IsNullOrEmpty(r.Text))
                .ToList();
        }
    }
}
