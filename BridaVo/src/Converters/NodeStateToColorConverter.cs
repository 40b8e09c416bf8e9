/*
 * Maps a ClientNodeState to the color of a node's state indicator. A value that is not a
 * ClientNodeState gives null, an undefined enum value throws ArgumentOutOfRangeException, and
 * converting back throws.
 */
using System;
using Talvenor.Client.Node;
using Xamarin.Forms;

namespace BridaVo.Converters
{
    public class NodeStateToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The pattern match also rejects null, because a null object never matches a
            // value-type pattern.
            if (!(value is ClientNodeState state))
                return null;

            // Idle is transparent, so the indicator is invisible without being hidden.
            switch (state)
            {
                case ClientNodeState.Idle:
                    return Color.Transparent;
                case ClientNodeState.Requesting:
                    return Color.MediumBlue;
                case ClientNodeState.ChangingValue:
                    return Color.Yellow;
                case ClientNodeState.Error:
                    return Color.Red;
                case ClientNodeState.Offline:
                    return Color.LightGray;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
