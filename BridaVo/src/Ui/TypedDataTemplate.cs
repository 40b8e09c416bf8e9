/*
 * A DataTemplate that also carries a settable DataType; each constructor simply passes its
 * argument to the matching base DataTemplate constructor.
 */
using System;
using Xamarin.Forms;

namespace BridaVo.Ui
{
	public class TypedDataTemplate : DataTemplate
    {
        public TypedDataTemplate()
        {
        }

        public TypedDataTemplate(Type type) : base(type)
        {
        }

        public TypedDataTemplate(Func<object> loadTemplate) : base(loadTemplate)
        {
        }

        public Type DataType { get; set; }
    }
}
