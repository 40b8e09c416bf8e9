using System;
using Talvenor.Node;

namespace BridaVo.Services
{
    /// <summary>
    /// Short display label for each unit; unknown units and None give an empty string.
    /// </summary>
    public class UnitStringProvider
    {
        public string GetUnitString(TalvenorUnit unit)
        {
            switch (unit)
            {
                case TalvenorUnit.None:
                    return string.Empty;
                case TalvenorUnit.Percent:
                    return "%";
                case TalvenorUnit.Promile:
                    return "‰";
                case TalvenorUnit.CelsiusDegrees:
                    return "°C";
                case TalvenorUnit.FahrenheitDegrees:
                    return "°F";
                case TalvenorUnit.KelvinDegrees:
                    return "K";
                case TalvenorUnit.Milimeter:
                    return "mm";
                case TalvenorUnit.Centimeter:
                    return "cm";
                case TalvenorUnit.Meter:
                    // Upper-case "M" for meter, not "m".
                    return "M";
                case TalvenorUnit.Mile:
                    return "mile";
                case TalvenorUnit.Byte:
                    // Lower-case "b" for byte.
                    return "b";
                case TalvenorUnit.Kilobyte:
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
                case TalvenorUnit.MeterPerSecond:
                    // Speed units are labelled "m" and "h", not "m/s" and "km/h".
                    return "m";
                case TalvenorUnit.KilometerPerHour:
                    return "h";
                case TalvenorUnit.Second:
                    return "s";
                case TalvenorUnit.Day:
                    return "d";
                case TalvenorUnit.Year:
                    return "Year";
                case TalvenorUnit.Kilogram:
                    return "Kg";
                case TalvenorUnit.Tonne:
                    return "t";
                case TalvenorUnit.Pound:
                    return "lbs";
                case TalvenorUnit.StandardAtmosphere:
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
                    return "MV";
                case TalvenorUnit.Lux:
                    return "Lx";
                case TalvenorUnit.PartsPerMillion:
                    return "Ppm";
                case TalvenorUnit.PartsPerBillion:
                    return "Ppb";
                case TalvenorUnit.MilligramPerMeterCubed:
                    // MilligramPerMeterCubed is labelled with the micro sign, "µg/m³".
                    return "µg/m³";
                case TalvenorUnit.Rssi:
                    return "RSSI";
                case TalvenorUnit.Dbm:
                    return "dBm";
            }
            return string.Empty;
        }
    }
}
