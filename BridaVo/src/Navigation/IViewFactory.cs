/*
 * Contract for building a Xamarin.Forms view from a view-model type.
 */
using System;
using Xamarin.Forms;

namespace BridaVo.Navigation
{
    public interface IViewFactory
    {
        View Create(Type viewModelType);
    }
}
