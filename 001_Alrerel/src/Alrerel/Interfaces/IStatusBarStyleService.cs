/*
 * Switches the status bar between dark and light styles.
 */
namespace Alrerel.Interfaces
{
    public enum StatusBarStyle
    {
        Dark,
        Light
    }

    public interface IStatusBarStyleService
    {
        void SetStyle(StatusBarStyle style);
    }
}
