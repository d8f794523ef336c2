// Stand-in for MahApps.Metro.Controls.Position: the side a flyout opens on.
namespace MahApps.Metro.Controls
{
    public enum Position
    {
        Left,
        Right,
        Top,
        Bottom,
    }
}
