/*
 * Slider that, on construction, uses reflection to null the ValidateValue callback of the Minimum
 * and Maximum bindable properties, so those values are set without that check.
 */
using Xamarin.Forms;

namespace BridaVo.Controls
{
	public class TalvenorSlider : Slider
	{
		public static readonly BindableProperty StepValueProperty = BindableProperty.Create(
			nameof(StepValue), typeof(double), typeof(TalvenorSlider), 1d);

		public double StepValue
		{
			get { return (double)GetValue(StepValueProperty); }
			set { SetValue(StepValueProperty, value); }
		}

		private void DisableValidation(BindableProperty property)
		{
			property.GetType()
				.GetProperty(
					"ValidateValue",
					System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public |
					System.Reflection.BindingFlags.Instance)
				.SetValue(property, null);
		}

		public TalvenorSlider()
		{
			// These property objects are static and shared by all Slider instances, so the change
			// reaches every slider.
			DisableValidation(MaximumProperty);
			DisableValidation(MinimumProperty);
		}
	}
}
