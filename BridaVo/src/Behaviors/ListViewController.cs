using System;
using Talvenor.Helpers;

namespace BridaVo.Behaviors
{
    /// <summary>
    /// Класс для операторного управления
    /// элементами listview в представлении
    /// </summary>
    public class ListViewController
    {
        /// <summary>
        /// Событие, возбуждается, когда выполняют программное
        /// прокручивание списка до определенного элемента.
        /// </summary>
        public event EventHandler<object> OnScrollToItemRequested;

        /// <summary>
        /// Прокрутить
        /// </summary>
        /// <param name="item">Элемент, до которого нужно прокрутить</param>
        public void ScrollToItem(object item)
        {
            // A null item raises nothing, so handlers always receive an item.
            if (item == null) return;

            // The item is passed as the event argument; the view scrolls to it in its handler.
            OnScrollToItemRequested.SafeRaiseEvent(this, item);
        }
    }
}
