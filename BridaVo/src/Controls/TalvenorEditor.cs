/*
 * Editor that remeasures itself on every text change, so its layout can follow the text as it
 * grows or shrinks; it also carries a bindable IsReadOnly value, false by default.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BridaVo.Controls
{
	public class TalvenorEditor : Editor
	{
		public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create(nameof(IsReadOnly),
			typeof(bool), typeof(TalvenorEditor), false);
		public bool IsReadOnly
		{
			get { return (bool)GetValue(IsReadOnlyProperty); }
			set { SetValue(IsReadOnlyProperty, value); }
		}

		public TalvenorEditor()
		{
			TextChanged += OnTextChanged;
		}

		void OnTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
		{
			InvalidateMeasure();
			InvalidateMeasureNonVirtual(InvalidationTrigger.RendererReady);
		}
	}
}
