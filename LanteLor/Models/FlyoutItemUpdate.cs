/*
 * Carries optional changes for a flyout item; any property left null keeps the item's current
 * value when FlyoutItem.Apply merges it.
 */
using static LanteLor.Components.NavigationFlyout;

namespace LanteLor.Models {
    public class FlyoutItemUpdate {
        public string Icon { get; set; }
        public bool? Visible { get; set; }
        public string Text { get; set; }

        public FlyoutItemUpdate(string icon = null, bool? visible = null, string text = null) {
            this.Icon = icon;
            this.Visible = visible;
            this.Text = text;
        }
    }
}
