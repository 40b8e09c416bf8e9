/*
 * Builds a Font Awesome Light glyph icon for a node, 20 units high in the app's PrimaryColor
 * resource. The glyph is chosen from the node's type, value type, name and unit.
 */
using System;
using Talvenor.Node;
using Talvenor.Value;
using BridaVo.Helpers;
using BridaVo.MarkupExtensions;
using Xamarin.Forms;

namespace BridaVo.Services
{
    class NodeIconProvider
    {
        public ImageSource GetNodeIcon(ITalvenorNode node)
        {
            
            return new FontImageSource
            {
                Glyph = new string((char)GetIconChar(node), 1),
                Size = 20,
                Color = (Color)Application.Current.Resources["PrimaryColor"],
                FontFamily = FontAwesomeHelpers.GetFontFromKind(FaKind.Light)
            };
        }

        /// <summary>
        /// Rules are tried in order and the first match wins. For example, a basic Bool node named
        /// "Kitchen LED" gives Lamp. The "humid" and "bright" checks use case-sensitive Contains,
        /// so a Percent node named "Humidity" misses the Humidity rule. It also misses every unit
        /// case and ends at Lightbulb.
        /// </summary>
        private IconChar GetIconChar(ITalvenorNode node)
        {
            if (node.Type == NodeType.BasicValue)
            {
                if (node.Value.Type == TalvenorType.Bool)
                {
                    if (node.Name.IndexOf("led", StringComparison.InvariantCultureIgnoreCase) != -1 
                        || node.Name.IndexOf("lamp", StringComparison.InvariantCultureIgnoreCase) != -1)
                    {
                        return IconChar.Lamp;
                    }
                    // Any other Bool basic value is shown as a toggle; non-Bool basic values go on
                    // to the checks below.
                    return IconChar.ToggleOff;
                }
            }

            // This and the later checks apply to every node type, not only basic values.
            if (node.Value.Type == TalvenorType.Color)
            {
                return IconChar.Palette;
            }

            if (node.Name.Contains("humid") && node.UnitType == TalvenorUnit.Percent)
            {
                return IconChar.Humidity;
            }

            if (node.Name.Contains("bright"))
            {
                return IconChar.Eye;
            }
            switch (node.UnitType)
            {
                case TalvenorUnit.Celsius:
                case TalvenorUnit.Fahrenheit:
                    return IconChar.ThermometerFull;
                case TalvenorUnit.Pascal:
                case TalvenorUnit.Hectopascal:
                case TalvenorUnit.Megapascal:
                case TalvenorUnit.Psi:
                    return IconChar.TachometerAlt;
                case TalvenorUnit.Lx:
                    return IconChar.Sun;

                case TalvenorUnit.Ppm:
                case TalvenorUnit.Ppb:
                case TalvenorUnit.UgPerM3:
                    return IconChar.Smog;
            }

           
            // Fallback for nodes whose name and unit match none of the rules above, such as
            // Percent without "humid".
            return IconChar.Lightbulb;
        }
    }
}
