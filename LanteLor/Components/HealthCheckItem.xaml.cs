/*
 * User control that re-raises its inner click handler as its own Click event.
 */
using System.Windows;
using System.Windows.Controls;

namespace LanteLor.Components
{
    public partial class HealthCheckItem : UserControl
    {
        public event RoutedEventHandler Click;
        public HealthCheckItem()
        {
            InitializeComponent();
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Sender becomes this control; with no subscribers nothing fires.
            Click?.Invoke(this, e);
        }
    }
}
