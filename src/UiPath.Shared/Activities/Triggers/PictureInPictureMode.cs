/*
 * Three modes, with Main as 0 and so the enum's default value.
 */
namespace UiPath.Shared.Activities.Triggers
{
    public enum PictureInPictureMode
    {
        Main,
        PictureInPictureSession,
        PictureInPictureDesktop
    }
}
