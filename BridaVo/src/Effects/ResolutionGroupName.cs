using Xamarin.Forms;

[assembly: ResolutionGroupName(BridaVo.Effects.ResolutionGroupName.Name)]
namespace BridaVo.Effects
{
    /// <summary>
    /// Group name the effects are resolved under: an effect named "BridaVo.ButtonEffect" is the
    /// "ButtonEffect" exported in this group.
    /// </summary>
    public static class ResolutionGroupName
    {
        public const string Name = "BridaVo";
    }
}
