/*
 * Converts the robot runtime's picture-in-picture mode into this library's own enum of the same
 * name. JobInformation.CreateFrom uses it so that the runtime type is not exposed.
 */
using Runtimes = UiPath.Robot.Activities.Api;

namespace UiPath.Shared.Activities.Triggers
{
    internal static class PictureInPictureModeExtensions
    {
        public static PictureInPictureMode ToLocalPictureInPictureMode(
            this Runtimes.PictureInPictureMode pictureInPictureMode)
        {
            switch (pictureInPictureMode)
            {
                case Runtimes.PictureInPictureMode.Main:
                    return PictureInPictureMode.Main;
                case Runtimes.PictureInPictureMode.PictureInPictureSession:
                    return PictureInPictureMode.PictureInPictureSession;
                case Runtimes.PictureInPictureMode.PictureInPictureDesktop:
                    return PictureInPictureMode.PictureInPictureDesktop;
                // Any value without a case above throws ArgumentOutOfRangeException instead of
                // falling back to a default. This includes an integer cast to the enum that
                // matches no member.
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(pictureInPictureMode));
            }
        }
    }
}
