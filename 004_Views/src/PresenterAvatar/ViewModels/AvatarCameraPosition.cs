namespace PresenterAvatar.ViewModels
{
    public struct AvatarCameraPosition
    {
        public double CameraWidth;
        public double CameraHeight;
        public double CameraZoom;
    }
}
