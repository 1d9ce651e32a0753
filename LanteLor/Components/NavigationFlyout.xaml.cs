/*
 * A slide-in navigation menu. Show updates the connect entry through the Redux store, copies the
 * store's flyout items into a bindable collection, makes the control visible, and slides the menu
 * panel in while fading the overlay. Hide runs the reverse animation and collapses the control
 * only when that animation finishes. If the panel has not been laid out yet, the slide-in waits
 * for its first non-zero width. Clicking an item raises MenuItemClicked with its MenuItems value,
 * and clicking the overlay hides the menu.
 */
using LanteLor.Models;
using LanteLor.State;
using LanteLor.State.Actions;
using Redux;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace LanteLor.Components
{
    /// <summary>
    /// Interaction logic for NavigationFlyout.xaml
    /// </summary>
    public partial class NavigationFlyout : UserControl
    {
        /// <summary>
        /// Click casts each entry's Tag to one of these values, so the tags set on the items must
        /// be MenuItems values.
        /// </summary>
        public enum MenuItems
        {
            Home,
            ValnovanConnect,
            Preferences,
            Quit
        }

        /// <summary>
        /// Show refills this collection from the store rather than replacing it, so bindings keep
        /// pointing at the same instance.
        /// </summary>
        public ObservableCollection<FlyoutItem> FlyoutItems { get; private set; }

        public event Action<MenuItems> MenuItemClicked;

        public NavigationFlyout()
        {
            // Created before InitializeComponent so the collection already exists when the XAML is
            // loaded.
            FlyoutItems = new ObservableCollection<FlyoutItem>();
            InitializeComponent();
        }

        /// <summary>
        /// Registered with no metadata, so there is no default value and no change callback.
        /// </summary>
        public static readonly DependencyProperty FrameProperty =
            DependencyProperty.Register("Frame", typeof(Frame), typeof(NavigationFlyout), null);

        public Frame Frame
        {
            get { return (Frame)this.GetValue(FrameProperty); }
            set
            {
                this.SetValue(FrameProperty, value);
            }
        }

        public void Show(IStore<AppState> store)
        {
            // Returns at once if the control is already visible. This also covers a running
            // slide-out, because the control collapses only when that animation completes.
            if (this.Visibility == Visibility.Visible) { return; }

            // The connect entry is updated with whether any connect status is present in the
            // state; the other two fields of the update are passed as null.
            bool isConnected = store.GetState().ValnovanConnectStatus != null;
            store.Dispatch(new MenuItemUpdateAction(MenuItems.ValnovanConnect, new FlyoutItemUpdate(null, isConnected, null)));

            // Made visible before the width check below, because a collapsed panel has no layout
            // and reports an ActualWidth of 0.
            this.Visibility = Visibility.Visible;
            // Runs after the dispatch so the copied items come from the state that the dispatch
            // produced.
            RefreshMenuItems(store);

            // Animate navigation changes only when we have a valid width fetched from layout pass.
            if (menuContent.ActualWidth > 0)
            {
                AnimateIn();
            }
            else
            {
                // On a first show before layout, the handler starts the animation once a real
                // width is known.
                menuContent.SizeChanged += MenuContent_SizeChanged;
            }
        }

        /// <summary>
        /// Clears and re-adds items instead of assigning a new collection, so bound lists get Reset
        /// and Add notifications.
        /// </summary>
        private void RefreshMenuItems(IStore<AppState> store)
        {
            FlyoutItems.Clear();
            foreach (var flyoutItem in store.GetState().MenuState.FlyoutItems)
            {
                FlyoutItems.Add(flyoutItem);
            }
        }

        /// <summary>
        /// To be used once when the window is first displayed and relies on layout belonging to localization for text sizes.
        /// </summary>
        private void MenuContent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Ignores zero-width passes and any time the control is not visible. After its first
            // animation the handler unsubscribes, so later resizes do not replay the slide-in.
            if (e.NewSize.Width > 0 && this.Visibility == Visibility.Visible)
            {
                AnimateIn();
                menuContent.SizeChanged -= MenuContent_SizeChanged;
            }
        }

        public void Hide()
        {
            // If the control is not collapsed, the slide-out runs and collapses it on completion.
            if (this.Visibility == Visibility.Collapsed) { return; }
            AnimateOut();
        }

        private void AnimateIn()
        {
            // FindResource returns the shared resource instances, so each call retargets and
            // rewrites the same animation objects.
            DoubleAnimation opacityAnimation = this.FindResource("FadeInOpacityAnimation") as DoubleAnimation;
            Storyboard.SetTarget(opacityAnimation, overlayButton);
            DoubleAnimation slideAnimation = this.FindResource("SlideInTransformAnimation") as DoubleAnimation;
            // The panel starts one full width off to the left: a 280-wide panel slides from -280
            // to 0.
            slideAnimation.From = -1 * menuContent.ActualWidth;
            slideAnimation.To = 0;
            Storyboard.SetTarget(slideAnimation, menuContent);

            Storyboard moveStoryBoard = new Storyboard
            {
                Children = { opacityAnimation, slideAnimation }
            };
            moveStoryBoard.Begin();
        }

        private void AnimateOut()
        {
            DoubleAnimation opacityAnimation = this.FindResource("FadeOutOpacityAnimation") as DoubleAnimation;
            Storyboard.SetTarget(opacityAnimation, overlayButton);
            DoubleAnimation slideAnimation = this.FindResource("SlideOutTransformAnimation") as DoubleAnimation;
            // Starts from the panel's current horizontal offset, so hiding during a slide-in
            // continues from wherever the panel is.
            slideAnimation.From = menuContent.RenderTransform.Value.OffsetX;
            slideAnimation.To = -1 * menuContent.ActualWidth;
            Storyboard.SetTarget(slideAnimation, menuContent);

            Storyboard moveStoryBoard = new Storyboard
            {
                Children = { opacityAnimation, slideAnimation }
            };
            // Collapsing waits until the slide-out ends so the animation stays visible.
            moveStoryBoard.Completed += (s, e) =>
            {
                this.Visibility = Visibility.Collapsed;
            };
            moveStoryBoard.Begin();
        }

        private void FlyoutOverlay_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void Click(object sender, RoutedEventArgs e)
        {
            // The sender's Tag carries the entry's MenuItems value.
            MenuItems item = (MenuItems)(sender as NavigationFlyoutItem)?.Tag;
            MenuItemClicked?.Invoke(item);
        }
    }
}
