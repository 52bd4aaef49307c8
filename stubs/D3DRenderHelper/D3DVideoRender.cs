// Stand-in for D3DRenderHelper.D3DVideoRender (the maker's native Direct3D 9 renderer): no Direct3D device, so no scene surface is made.
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace D3DRenderHelper
{
    public class D3DVideoRender
    {
        private int m_width;
        private int m_height;

        public D3DVideoRender(int width, int height)
        {
            UpdateTextureSize(width, height);
        }

        // no Direct3D 9 device here: the caller sees that the scene cannot be rendered
        public IntPtr InitScene()
        {
            return IntPtr.Zero;
        }

        public void ReleaseScene()
        {
        }

        public Size RenderScene(double watermarkOpacity)
        {
            return new Size(m_width, m_height);
        }

        public void UpdateTextureSize(int width, int height)
        {
            m_width = width;
            m_height = height;
        }

        public bool SetSilhouette(BitmapSource image)
        {
            return false;
        }

        public bool SetWatermarkDark(BitmapSource image)
        {
            return false;
        }

        public bool SetWatermarkLight(BitmapSource image)
        {
            return false;
        }

        public void SetUserImage(BitmapSource image)
        {
        }

        public void SetUserImageRawPtr(long rawPtr, int width, int height)
        {
        }

        public void SetUserTranslation(double offset)
        {
        }

        public void DisplayGlass(bool display)
        {
        }

        public void InitBackgroundGlass(double opacity)
        {
        }
    }
}
