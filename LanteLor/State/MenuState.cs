/*
 * Seeds the flyout menu with its three entries in display order. Later reducers update entries in
 * this same collection by tag.
 */
namespace LanteLor.State
{
    using Common.Logging;
    using static LanteLor.Components.NavigationFlyout;
    using LanteLor.Models;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Holds readonly state for the flyout's menu.
    /// </summary>
    public class MenuState
    {
        /// <summary>
        /// Ordered list of items.
        /// </summary>
        public ObservableCollection<FlyoutItem> FlyoutItems { get; set; }

        /// <summary>
        /// The order of the Add calls sets the menu order. MenuStateReducer finds items by Tag, so
        /// it updates the first entry whose tag matches.
        /// </summary>
        public MenuState()
        {
            FlyoutItems = new ObservableCollection<FlyoutItem>();
            FlyoutItems.Add(new FlyoutItem(MenuItems.Home, "valnovan_icon_sidebar_homeDrawingImage", true, Resources.LocalizationResources.FlyoutMenu_Home));
            FlyoutItems.Add(new FlyoutItem(MenuItems.ValnovanConnect, "valnovan_icon_sidebar_duoconnectDrawingImage", false, Resources.LocalizationResources.FlyoutMenu_ValnovanConnect));
            FlyoutItems.Add(new FlyoutItem(MenuItems.Preferences, "valnovan_icon_sidebar_settingsDrawingImage", true, Resources.LocalizationResources.FlyoutMenu_Preferences));
        }

    }
}
