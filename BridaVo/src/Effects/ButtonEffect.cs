/*
 * Routing effect that the platform side resolves by the id BridaVo.ButtonEffect.
 */
using Xamarin.Forms;

namespace BridaVo.Effects
{
    public class ButtonEffect : RoutingEffect
    {
        public ButtonEffect() : base("BridaVo.ButtonEffect")
        {
        }
    }
}
