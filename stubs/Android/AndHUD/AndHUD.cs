// Stand-in for AndHUD: the progress HUD is a line on the device's screen.
using Android.Content;
using Android.Runtime;

namespace AndroidHUD
{
    public enum MaskType
    {
        None = 1,
        Clear = 2,
        Black = 3
    }

    public class AndHUD
    {
        public static AndHUD Shared { get; } = new AndHUD();

        public void Show(Context context, string status, int progress, MaskType maskType)
        {
            Host.Hud = status;
        }

        public void Dismiss(Context context)
        {
            Host.Hud = null;
        }
    }
}
