/*
 * Builds WPF's internal TextEditor over a TextBlock's own text container by reflection, giving the
 * block the selection and copy handling a read-only TextBox has. The static fields resolve the
 * internal types, members and method once, when the class is first used. RegisterCommandHandlers
 * registers the editor's commands for a control type, while CreateFor builds one editor for each
 * TextBlock instance and keeps it in the wrapper.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace LanteLor.Components
{
    /// <summary>
    /// Reaches WPF's internal TextEditor so that a TextBlock's text can be selected and copied
    /// (what SelectableTextBlock needs; TextBox does this with the same editor).
    /// </summary>
    public class TextEditorWrapper
    {
        private static readonly Type TextEditorType =
            typeof(FrameworkElement).Assembly.GetType("System.Windows.Documents.TextEditor");
        private static readonly Type TextContainerType =
            typeof(FrameworkElement).Assembly.GetType("System.Windows.Documents.ITextContainer");
        private static readonly PropertyInfo IsReadOnlyProperty =
            TextEditorType.GetProperty("IsReadOnly", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly PropertyInfo TextViewProperty =
            TextEditorType.GetProperty("TextView", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly MethodInfo RegisterMethod =
            TextEditorType.GetMethod("RegisterCommandHandlers", BindingFlags.Static | BindingFlags.NonPublic,
                null, new[] { typeof(Type), typeof(bool), typeof(bool), typeof(bool) }, null);
        private static readonly PropertyInfo TextContainerTextViewProperty = TextContainerType.GetProperty("TextView");
        private static readonly PropertyInfo TextBlockTextContainerProperty =
            typeof(TextBlock).GetProperty("TextContainer", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// The internal TextEditor instance, held as object because its type can only be reached by
        /// reflection.
        /// </summary>
        private readonly object editor;

        private TextEditorWrapper(object textContainer, FrameworkElement uiScope, bool isUndoEnabled)
        {
            // Calls the non-public constructor with the container, the owning element and the undo
            // flag.
            this.editor = Activator.CreateInstance(TextEditorType,
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.CreateInstance,
                null, new[] { textContainer, uiScope, isUndoEnabled }, null);
        }

        public static void RegisterCommandHandlers(Type controlType, bool acceptsRichContent, bool readOnly, bool registerEventListeners)
        {
            // The method is static, so the target passed to Invoke is null.
            RegisterMethod.Invoke(null, new object[] { controlType, acceptsRichContent, readOnly, registerEventListeners });
        }

        public static TextEditorWrapper CreateFor(TextBlock textBlock)
        {
            var textContainer = TextBlockTextContainerProperty.GetValue(textBlock);
            var wrapper = new TextEditorWrapper(textContainer, textBlock, false);
            // Read-only is set after construction, so the editor handles selection and copy but
            // not edits.
            IsReadOnlyProperty.SetValue(wrapper.editor, true);
            TextViewProperty.SetValue(wrapper.editor, TextContainerTextViewProperty.GetValue(textContainer));
            return wrapper;
        }
    }
}
