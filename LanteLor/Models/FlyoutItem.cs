/*
 * A flyout menu entry identified by its MenuItems tag. Apply builds a new entry by laying an
 * update's non-null fields over an existing one, and the tag can never change.
 */
using static LanteLor.Components.NavigationFlyout;

namespace LanteLor.Models
{
    public class FlyoutItem
    {
        public MenuItems Tag { get; set; }
        public string Icon { get; set; }
        public bool Visible { get; set; }
        public string Text { get; set; }

        public FlyoutItem(MenuItems tag, string icon, bool visible, string text)
        {
            this.Icon = icon;
            this.Tag = tag;
            this.Visible = visible;
            this.Text = text;
        }

        public static FlyoutItem Apply(FlyoutItem flyoutItem, FlyoutItemUpdate update)
        {
            // For example, an update that only sets Visible to false yields the same Icon and Text
            // with Visible false, and the original item is left untouched.
            return new FlyoutItem(
                flyoutItem.Tag,
                update.Icon ?? flyoutItem.Icon,
                update.Visible ?? flyoutItem.Visible,
                update.Text ?? flyoutItem.Text
            );
        }
    }
}
