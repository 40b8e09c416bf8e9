// Stands in for android.view.animation.Animation (a view's current animation; none run here).
namespace Android.Views.Animations
{
    public abstract class Animation : Java.Lang.Object
    {
    }
}
