/*
 * Picks a DataTemplate from the item's runtime type name with "ViewModel" removed. It looks the
 * name up in the Resources of the container and then of each parent element in turn, and caches
 * the outcome per type.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace BridaVo.Ui
{
    public class TypeTemplateSelector : DataTemplateSelector
    {
        private readonly Dictionary<Type, DataTemplate> _templateDictionary = new Dictionary<Type, DataTemplate>();

	    DataTemplate FindTemplateByString(Element element, string name)
	    {
		    // Elements that are not VisualElement have no Resources here, so the search skips them
		    // and goes on to their parent.
		    ResourceDictionary resources = (element as VisualElement)?.Resources;
		    if (resources != null)
		    {
			    resources.TryGetValue(name, out object template);
			    if (template is DataTemplate dt)
			    {
				    return dt;
			    }
		    }
		    var parent = element.Parent;
		    if (parent != null)
		    {
			    return FindTemplateByString(parent, name);
		    }
		    return null;
	    }

	    protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (!(container is VisualElement visualContainer))
            {
                // Containers that are not VisualElement, and null items, get no template and are
                // not cached.
                return null;
            }

            if (item == null)
            {
                return null;
            }
            Type type = item.GetType();

            if (_templateDictionary.TryGetValue(type, out DataTemplate template))
            {
                return template;
            }

			
		    string name = type.Name;
		    // Every occurrence is removed, so LampViewModel looks up the key "Lamp".
		    name = name.Replace("ViewModel", "");

		    var nameTemplate = FindTemplateByString(visualContainer, name);
            // A null result is cached as well, so a type with no matching resource is not searched
            // again.
            _templateDictionary.Add(type, nameTemplate);

		    return nameTemplate;

        }
    }
}
