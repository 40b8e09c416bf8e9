/*
 * Maps view model types to view types, registered fluently through chained Add calls. Create
 * builds the view for a view model type with the view's parameterless constructor through
 * Activator.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace BridaVo.Navigation
{
    public class ViewFactory : IViewFactory
    {
        private readonly Dictionary<Type, Type> _viewModelToViewType = new Dictionary<Type, Type>();

        internal ViewFactory Add<TViewModel, TView>()
        {
            // Registering the same view model type twice makes Dictionary.Add throw.
            _viewModelToViewType.Add(typeof(TViewModel), typeof(TView));
            return this;
        }

        public View Create(Type viewModelType)
        {
            if (!_viewModelToViewType.TryGetValue(viewModelType, out var viewType))
                throw new Exception($"Don't know how to create view for type {viewModelType}");

            // The cast throws if the registered view type is not a View.
            return (View)Activator.CreateInstance(viewType);
        }
    }
}
