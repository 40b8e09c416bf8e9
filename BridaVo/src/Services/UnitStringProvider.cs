/*
 * Maps each TalvenorUnit value to the short label shown beside a value, using one switch with a
 * direct return per case. Cases with no entry reach the final empty string, the same result as
 * None, so a caller cannot tell an unlabelled unit from None by the label alone. A unit added to
 * the enum without a case shows no label instead of failing.
 */
using System;
using Talvenor.Node;

namespace BridaVo.Services
{
    /// <summary>
    /// Short display label for each unit; unknown units and None give an empty string.
    /// </summary>
    public class UnitStringProvider
    {
        /// <summary>
        /// Keeps no state, so the result depends only on the unit passed in.
        /// </summary>
        public string GetUnitString(TalvenorUnit unit)
        {
            switch (unit)
            {
                // Returns the same empty string as the fallback at the end of the method.
                case TalvenorUnit.None:
                    return string.Empty;
                case TalvenorUnit.Percent:
                    return "%";
                case TalvenorUnit.Permille:
                    // Uses the per-mille sign, one character.
                    return "‰";
                case TalvenorUnit.Celsius:
                    return "°C";
                case TalvenorUnit.Fahrenheit:
                    return "°F";
                case TalvenorUnit.Kelvin:
                    return "K";
                case TalvenorUnit.Millimetre:
                    return "mm";
                case TalvenorUnit.Centimetre:
                    return "cm";
                case TalvenorUnit.Meter:
                    return "m";
                case TalvenorUnit.Mile:
                    // Spelled out in full rather than abbreviated.
                    return "mile";
                case TalvenorUnit.Byte:
                    return "B";
                case TalvenorUnit.Kilobyte:
                    // Casing is fixed per label rather than derived from a prefix rule: KB, KHz
                    // and Kg use an uppercase K, while kPa and kV use a lowercase k.
                    return "KB";
                case TalvenorUnit.Megabyte:
                    return "MB";
                case TalvenorUnit.Gigabyte:
                    return "GB";
                case TalvenorUnit.Terabyte:
                    return "TB";
                case TalvenorUnit.Hertz:
                    return "Hz";
                case TalvenorUnit.Kilohertz:
                    return "KHz";
                case TalvenorUnit.Megahertz:
                    return "MHz";
                case TalvenorUnit.Gigahertz:
                    return "GHz";
                case TalvenorUnit.Minute:
                    // "min", as "m" is the metre.
                    return "min";
                case TalvenorUnit.Hour:
                    return "h";
                case TalvenorUnit.Second:
                    return "s";
                case TalvenorUnit.Day:
                    return "d";
                case TalvenorUnit.Year:
                    // A full word, unlike the single letters used for day, hour and second.
                    return "Year";
                case TalvenorUnit.Kilogram:
                    return "Kg";
                case TalvenorUnit.Tone:
                    return "t";
                case TalvenorUnit.Pound:
                    return "lbs";
                case TalvenorUnit.Atmosphere:
                    return "atm";
                case TalvenorUnit.Bar:
                    return "bar";
                case TalvenorUnit.Pascal:
                    return "Pa";
                case TalvenorUnit.Hectopascal:
                    return "hPa";
                case TalvenorUnit.Kilopascal:
                    return "kPa";
                case TalvenorUnit.Megapascal:
                    return "MPa";
                case TalvenorUnit.Gigapascal:
                    return "GPa";
                case TalvenorUnit.Ampere:
                    return "A";
                case TalvenorUnit.Millivolt:
                    return "mV";
                case TalvenorUnit.Volt:
                    return "V";
                case TalvenorUnit.Kilovolt:
                    return "kV";
                case TalvenorUnit.Megavolt:
                    // Only the case of the first letter separates this from Millivolt's "mV", so
                    // upper-casing these labels for display would make the two identical.
                    return "MV";
                case TalvenorUnit.Lx:
                    return "Lx";
                case TalvenorUnit.Ppm:
                    return "Ppm";
                case TalvenorUnit.Ppb:
                    return "Ppb";
                case TalvenorUnit.UgPerM3:
                    // Micrograms per cubic metre, with the micro sign.
                    return "µg/m³";
                // Shown as an acronym with no physical unit symbol.
                case TalvenorUnit.Rssi:
                    return "RSSI";
                case TalvenorUnit.dBm:
                    return "dBm";
            }
            // Reached by any enum value without a case above, including integers cast to
            // TalvenorUnit that match no named member.
            return string.Empty;
        }
    }
}
