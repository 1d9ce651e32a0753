/*
 * Flyout item control that exposes Icon and Text dependency properties for its markup and
 * re-raises its inner click as its own Click event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace LanteLor.Components
{
    [ContentProperty("Text")]
    public partial class NavigationFlyoutItem : UserControl
    {
        public event RoutedEventHandler Click;

        public NavigationFlyoutItem()
        {
            InitializeComponent();
        }

        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        /// <summary>
        /// ContentProperty makes child content written in XAML set this property; it is typed
        /// object, so it can hold any content, and it defaults to null.
        /// </summary>
        public object Text
        {
            get { return GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Sender is this item, so handlers receive the item itself.
            Click?.Invoke(this, e);
        }

        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(nameof(Icon), typeof(string), typeof(NavigationFlyoutItem), new PropertyMetadata(""));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(nameof(Text), typeof(object), typeof(NavigationFlyoutItem));
    }
}
