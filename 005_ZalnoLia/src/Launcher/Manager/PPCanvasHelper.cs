/*
 * Renders the recording canvas into a 16:9 bitmap whose height is the configured record
 * resolution, encodes it as BMP into a MemoryStream, and queues that stream for each consumer that
 * is currently active. Any error is logged instead of thrown.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Launcher.Properties;
using Launcher.Studio.Common;

namespace Launcher.Manager
{
    public class PPCanvasHelper
    {
        public static void UpdateVisualImage()
        {
            try
            {
                App app = App.Current as App;
                // personaOpacity carries the frame width, not an opacity.
                int personaOpacity = (int)(Settings.Default.RecordResolution * 16 / 9);
                // 1080 * 16/9 = 1920
                // 720 * 16/9 == 1280
                int personaHeight = (int)Settings.Default.RecordResolution;
                
                DrawingVisual visual = new DrawingVisual();
                using (DrawingContext dc = visual.RenderOpen())
                {
                    // The VisualBrush stretches the canvas over the whole rectangle, so the canvas
                    // is scaled to the frame size whatever its size on screen.
                    VisualBrush brush = new VisualBrush(RecordingDatasManager.canvasRoot);
                    dc.DrawRectangle(brush, null,
                        new Rect(0, 0, personaOpacity, personaHeight));
                    dc.Close();
                }
                // At 96 DPI, device-independent units equal pixels, so the rectangle drawn above
                // covers the bitmap exactly.
                RenderTargetBitmap bitmap = new RenderTargetBitmap(personaOpacity,
                    personaHeight, 96, 96, PixelFormats.Pbgra32);
                bitmap.Render(visual);
                MemoryStream ms = new MemoryStream();
                BitmapEncoder encoder = new BmpBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                encoder.Save(ms);

                if (app.recordingManager.IsStudioRecording)
                {
                    // When both the studio recording and the driver are active, the same
                    // MemoryStream instance goes into both lists.
                    RecordingDatasManager.Backgrounds.Add(ms);
                }
                if (PPDriverManager.Started)
                {
                    PPDriverManager.Backgrounds.Add(ms);
                }
                bitmap.Clear();
            }
            catch(Exception ex)
            {
                Global.LogError("UpdateVisualImage -> " + ex.Message);
            }
        }
    }
}
