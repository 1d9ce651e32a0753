/*
 * Redux action pairing a MenuItems tag with a FlyoutItemUpdate from NavigationFlyout; unlike
 * sibling actions it exposes public writable fields.
 */
using static LanteLor.Components.NavigationFlyout;
using LanteLor.Models;
using Redux;

namespace LanteLor.State.Actions
{
    public class MenuItemUpdateAction : IAction
    {
        public MenuItems ItemTag;
        public FlyoutItemUpdate Update;

        public MenuItemUpdateAction(MenuItems itemTag, FlyoutItemUpdate update)
        {
            ItemTag = itemTag;
            Update = update;
        }
    }
}
