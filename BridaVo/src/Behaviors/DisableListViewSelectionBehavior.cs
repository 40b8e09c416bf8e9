/*
 * Clears a ListView's selection whenever an item is tapped, so taps still raise ItemTapped but
 * leave no row selected; the handler is hooked on attach and unhooked on detach.
 */
using Xamarin.Forms;

namespace BridaVo.Behaviors
{
    public class DisableListViewSelectionBehavior : Behavior<ListView>
    {
        protected override void OnAttachedTo(ListView bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.ItemTapped += BindableOnItemTapped;
        }

        protected override void OnDetachingFrom(ListView bindable)
        {
            bindable.ItemTapped -= BindableOnItemTapped;
        }

        private void BindableOnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null) return;
            ((ListView)sender).SelectedItem = null;
        }
    }
}
