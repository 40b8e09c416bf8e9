namespace BridaVo.MarkupExtensions
{
    /// <summary>
    /// Glyph codes of the Font Awesome 5 icon font the app uses. Each value is one UTF-16 code
    /// unit, so it can be cast straight to char.
    /// </summary>
    public enum IconChar
    {
        Times = 0xF00D,
        ExclamationTriangle = 0xF071,
        Eye = 0xF06E,
        PlusCircle = 0xF055,
        Key = 0xF084,
        SignOut = 0xF08B,
        Upload = 0xF093,
        Lightbulb = 0xF0EB,
        Sun = 0xF185,
        Google = 0xF1A0,
        ShareAlt = 0xF1E0,
        Wifi = 0xF1EB,
        ToggleOff = 0xF204,
        ThermometerFull = 0xF2C7,
        TrashAlt = 0xF2ED,
        FacebookF = 0xF39E,
        TachometerAlt = 0xF3FD,
        Lamp = 0xF4CA,
        Palette = 0xF53F,
        Humidity = 0xF750,
        Smog = 0xF75F,
    }
}
