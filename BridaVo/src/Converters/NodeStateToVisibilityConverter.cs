using System;
using Talvenor.Client.Node;
using Xamarin.Forms;

namespace BridaVo.Converters
{
    public class NodeStateToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not a ClientNodeState gives null.
            if (!(value is ClientNodeState state))
                return null;

            if (state == ClientNodeState.Idle)
                return false;

            // Depends on the enum order: every member from Requesting to
            // Offline counts as visible. Reordering or inserting members changes the result.
            // Anything outside that range throws.
            if (state >= ClientNodeState.Requesting && state <= ClientNodeState.Offline)
                return true;

            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// One-way binding only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
