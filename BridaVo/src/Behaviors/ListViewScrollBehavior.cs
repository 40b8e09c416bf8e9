/*
 * Lets a view model scroll a Xamarin.Forms ListView through a bindable ListViewController. When
 * the controller raises OnScrollToItemRequested, the behavior scrolls to the event's argument. The
 * handler moves from the old controller to the new one when the property changes. It is
 * re-subscribed on attach and on binding-context change, and removed on detach. The behavior also
 * records the index of the last row that appeared.
 */
using BridaVo.ViewModel.Logs;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace BridaVo.Behaviors
{
    public class ListViewScrollBehavior : BindableBehavior<ListView>
    {
        /// <summary>
        /// Two-way bindable property whose change callback moves the scroll subscription from the
        /// old controller to the new one.
        /// </summary>
        public static readonly BindableProperty ListControllerProperty =
            BindableProperty.Create(
                nameof(ListController),
                typeof(ListViewController),
                typeof(ListViewScrollBehavior),
                null,
                BindingMode.TwoWay,
                propertyChanged: OnListControllerChanged);

        private ListView _listView;
        /// <summary>
        /// Set on every ItemAppearing event; IndexOf yields -1 if the item is not in ItemsSource.
        /// </summary>
        private int _lastItemAppearedIdx;
        protected override void OnAttachedTo(ListView listView)
        {
            _listView = listView;
            // Removing before adding keeps the controller from holding the handler twice, since a
            // second += would add a duplicate.
            UnregisterFromListControllerEvents(ListController);
            RegisterForListControllerEvents(ListController);
            _listView.ItemAppearing += ListViewOnItemAppearing;
            base.OnAttachedTo(listView);
        }

        private void ListViewOnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Both casts throw InvalidCastException unless ItemsSource is an IList of
            // LogItemViewModel and the item is a LogItemViewModel.
            _lastItemAppearedIdx = ((IList<LogItemViewModel>)_listView.ItemsSource).IndexOf((LogItemViewModel)e.Item);
        }

        protected override void OnDetachingFrom(ListView bindable)
        {
            UnregisterFromListControllerEvents(ListController);
            _listView.ItemAppearing -= ListViewOnItemAppearing;
            _listView = null;
            base.OnDetachingFrom(bindable);
        }

        public ListViewController ListController
        {
            get => (ListViewController)GetValue(ListControllerProperty);
            set => SetValue(ListControllerProperty, value);
        }

        private static void OnListControllerChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ListViewScrollBehavior)bindable).OnListViewControllerChanged(
                oldValue as ListViewController, newValue as ListViewController);
        }

        void OnListViewControllerChanged(ListViewController oldValue, ListViewController newValue)
        {
            // Either value may be null; both helpers then return without touching events.
            UnregisterFromListControllerEvents(oldValue);
            RegisterForListControllerEvents(newValue);
        }

        private void RegisterForListControllerEvents(ListViewController listViewController)
        {
            if (listViewController == null)
            {
                return;
            }
            listViewController.OnScrollToItemRequested += ListViewControllerOnOnScrollToItemRequested;
        }


        private void UnregisterFromListControllerEvents(ListViewController listViewController)
        {
            if (listViewController == null)
            {
                return;
            }
            listViewController.OnScrollToItemRequested -= ListViewControllerOnOnScrollToItemRequested;
        }

        private void ListViewControllerOnOnScrollToItemRequested(object sender, object e)
        {
            ScrollToItem(e);
        }

        protected override void OnBindingContextChanged()
        {
            UnregisterFromListControllerEvents(ListController);
            RegisterForListControllerEvents(ListController);
            base.OnBindingContextChanged();
        }

        /// <summary>
        /// ScrollToPosition.End places the item at the bottom of the visible area, and false
        /// disables animation.
        /// </summary>
        private void ScrollToItem(object toScroll)
        {
            _listView.ScrollTo(toScroll, ScrollToPosition.End, false);
        }
    }
}
