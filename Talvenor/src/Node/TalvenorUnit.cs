/*
 * Units of measure for node values, grouped by physical quantity. Members take implicit values
 * from zero in declaration order, so None is 0, Percent 1 and Celsius 3. Inserting or reordering
 * members shifts every later number, which changes the meaning of any stored or transmitted
 * numeric unit.
 */
using System;

namespace Talvenor.Node
{
    public enum TalvenorUnit
    {
        None,

        // abstract:
        Percent,
        Permille,

        // temperature:
        Celsius,
        Fahrenheit,
        Kelvin,

        // length
        Millimetre,
        Centimetre,
        Meter,
        Mile,

        // Storage:
        Byte,
        Kilobyte,
        Megabyte,
        Gigabyte,
        Terabyte,

        // Frequency: 
        Hertz,
        Kilohertz,
        Megahertz,
        Gigahertz,

        // Time
        Minute,
        Hour,
        Second,
        Day,
        Year,

        // Mass:
        Kilogram,
        Tone,
        Pound,

        // pressure:
        Atmosphere,
        Bar,
        Millibar,
        Pascal,
        Hectopascal,
        Kilopascal,
        Gigapascal,
        Megapascal,
        Psi, 
        Torr,
        InHg,
        CmHg,

        // Voltage:
        Ampere,
        Millivolt,
        Volt,
        Kilovolt,
        Megavolt,

        // light:
        Lx,

        // Mass Density:
        Ppm,
        Ppb,
        UgPerM3,

        /// <summary>
        /// Rssi and the power units that follow are listed without group headings.
        /// </summary>
        Rssi, // Received Signal Strength Indicator

        dBm, // Decibels per Milliwatt
        mW, // Milliwatt
        W, // Watt
    }
}
