/*
 * Routing effect that the platform side resolves by the id BridaVo.TalvenorSliderEffect.
 */
using Xamarin.Forms;

namespace BridaVo.Effects
{
    public class TalvenorSliderEffect : RoutingEffect
    {
        public TalvenorSliderEffect() : base("BridaVo.TalvenorSliderEffect")
        {
        }
    }
}
