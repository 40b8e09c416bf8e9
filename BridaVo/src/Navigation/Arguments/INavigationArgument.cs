namespace BridaVo.Navigation.Arguments
{
    /// <summary>
    /// Marker for the optional argument passed with a main navigation request; the page's
    /// ITopViewModel receives it in OnNavigated and picks out its own argument type.
    /// </summary>
    public interface INavigationArgument
    {
    }
}
