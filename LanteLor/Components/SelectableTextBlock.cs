/*
 * TextBlock subclass made focusable, given text-editor command handlers through TextEditorWrapper,
 * and shown without a focus rectangle.
 */
using System.Windows;
using System.Windows.Controls;

namespace LanteLor.Components
{
    public class SelectableTextBlock : TextBlock
    {
        /// <summary>
        /// The static constructor runs once for the type, so these overrides and handler
        /// registrations apply to every instance.
        /// </summary>
        static SelectableTextBlock()
        {
            FocusableProperty.OverrideMetadata(typeof(SelectableTextBlock), new FrameworkPropertyMetadata(true));

            TextEditorWrapper.RegisterCommandHandlers(typeof(SelectableTextBlock), true, true, true);

            // remove the focus rectangle around the control
            FocusVisualStyleProperty.OverrideMetadata(
                typeof(SelectableTextBlock), new FrameworkPropertyMetadata(null));
        }

        public SelectableTextBlock()
        {
            TextEditorWrapper.CreateFor(this);
            try
            {
                // FindResource throws when the key is missing; the empty catch lets the control
                // fall back to its default style.
                var textBlockStyle = Application.Current.FindResource("DefaultTextBlockStyle") as Style;
                if (textBlockStyle != null)
                {
                    Style = textBlockStyle;
                }
            }
            catch
            {
            }
        }
    }
}
