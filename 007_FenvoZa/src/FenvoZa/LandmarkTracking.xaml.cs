/*
 * Shows the shared landmark data as dots and lines on a canvas, rebuilt from scratch at most about
 * ten times a second. The constructor creates a LandmarkHelpers, which opens the shared region at
 * once. Window_Loaded then starts a worker thread that takes one snapshot per pass with
 * GetLandmark and hands it to the UI thread through Dispatcher.Invoke for drawing. Window_Closing
 * runs the close callback and clears _isGettingData, so the loop stops at its next check. Face
 * points use their coordinates as given, eye and pupil points are centered on the canvas, and hand
 * and pose points are mirrored left to right.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace FenvoZa
{
    /// <summary>
    /// Interaction logic for LandmarkTracking.xaml
    /// </summary>
    public partial class LandmarkTracking : Window
    {
        /// <summary>
        /// Created in the constructor, so the shared region is opened and the callback has run
        /// before the window loads.
        /// </summary>
        LandmarkHelpers LandMarkHelpers;

        /// <summary>
        /// Written by both the worker thread and the closing handler; the loop tests it once per
        /// pass.
        /// </summary>
        bool _isGettingData = false;
        /// <summary>
        /// Started in Window_Loaded and held only as a reference; nothing waits for it to end.
        /// </summary>
        Thread _gettingDataThread;


        /// <summary>
        /// Width and Height are the canvas's set size, not its rendered ActualWidth, so every
        /// position scales with the set value.
        /// </summary>
        private double CanvasWidth => drawCanvas.Width;
        private double CanvasHeight => drawCanvas.Height;

        public LandmarkTracking(AppMode appMode, Action sharedLandmarksInvoke)
        {
            InitializeComponent();

            LandMarkHelpers = new LandmarkHelpers(appMode, sharedLandmarksInvoke);
        }

        /// <summary>
        /// Maps a confidence to one of three opaque colors with blue always 0. A value of 0.7 or
        /// more gives pure green (r 0, g 255), a value from 0.5 up to 0.7 gives olive (128, 128),
        /// and anything lower, including NaN, gives pure red. For example, 0.65 lands in the middle
        /// band.
        /// </summary>
        private SolidColorBrush GetColorFollowConf(float conf)
        {
            byte g;
            byte r;
            if (conf >= 0.7)
            {
                g = (byte)(255 * 1);
                r = (byte)(255 * 0);
            }
            else if (conf >= 0.5)
            {
                g = 128;
                r = 128;
            }
            else
            {
                g = (byte)(255 * 0);
                r = (byte)(255 * 1);
            }

            return new SolidColorBrush(Color.FromArgb(255, r, g, 0));
        }



        /// <summary>
        /// Only the reading loop runs on the worker thread. Every canvas change goes through
        /// Dispatcher.Invoke, because WPF elements may only be touched on the thread that owns
        /// them.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _gettingDataThread = new Thread(() =>
            {
                _isGettingData = true;
                // If the helper never finished initializing, the thread ends here and the canvas
                // stays empty.
                if (LandMarkHelpers.IsInitialize())
                {
                    while (_isGettingData)
                    {
                        // landmarkData is a new local on each pass, so the closure below draws
                        // exactly this snapshot.
                        LandmarkHelpers.LandmarkSharedMemoryData landmarkData = LandMarkHelpers.GetLandmark();

                        // Invoke is synchronous: the worker waits until the frame is drawn, so
                        // frames never queue up, and the 100 ms sleep is added on top of the
                        // drawing time.
                        Dispatcher.Invoke(new Action(() =>
                        {
                            // Every pass removes all shapes and rebuilds them; nothing from the
                            // previous frame is kept.
                            drawCanvas.Children.Clear();

                            // i walks the flat face array in steps of 3. For example, i = 6 is
                            // point 2, with x at 6, y at 7 and confidence at 8.
                            if (landmarkData.enableTracking)
                            {
                                for (int i = 0; i < LandmarkHelpers.LandmarkSharedMemoryData.nPoints * 3; i += 3)
                                {
                                    SolidColorBrush color = GetColorFollowConf(landmarkData.landmarks[i + 2]);

                                    var sample = new System.Windows.Shapes.Ellipse
                                    {
                                        Width = 5,
                                        Height = 5,
                                        Stroke = color,
                                        Fill = color,
                                    };

                                    // Math.Abs moves negative coordinates to the positive side: x
                                    // = -0.25 on a 640-wide canvas becomes 160. SetLeft and SetTop
                                    // place the dot's top-left corner, not its center, at the
                                    // point.
                                    Canvas.SetLeft(sample, Math.Abs(landmarkData.landmarks[i]) * CanvasWidth);
                                    Canvas.SetTop(sample, Math.Abs(landmarkData.landmarks[i + 1]) * CanvasHeight);
                                    drawCanvas.Children.Add(sample);
                                }
                            }

                            // Eye and pupil points come from the 3D arrays and are centered on the
                            // canvas as x*W + W/2. With W = 640, x = 0.1 gives 384, and x = 0
                            // falls on the center line.
                            if (landmarkData.hasPupil)
                            {
                                Point right_eye_right = new Point(0, 0);
                                Point right_eye_left = new Point(0, 0);
                                // This loop over left_eye_idxs fills the points named right_eye_*.
                                // Index 36 is drawn white and becomes one end of the eye line, and
                                // index 39 becomes the other end.
                                foreach (int idx in LandmarkHelpers.left_eye_idxs)
                                {
                                    // idx*3 reads x and idx*3+1 reads y; the z value at idx*3+2 is
                                    // not used.
                                    double x3d_right = landmarkData.nFace3DLandmark[idx * 3 + 0] * CanvasWidth + CanvasWidth / 2;
                                    double y3d_right = landmarkData.nFace3DLandmark[idx * 3 + 1] * CanvasHeight + CanvasHeight / 2;

                                    Brush color = Brushes.Green;

                                    if (idx == LandmarkHelpers.left_eye_rightmost)
                                    {
                                        color = Brushes.White;
                                        right_eye_right = new Point(x3d_right, y3d_right);
                                    }
                                    if (idx == LandmarkHelpers.left_eye_leftmost)
                                    {
                                        right_eye_left = new Point(x3d_right, y3d_right);
                                    }


                                    var r_eye = new System.Windows.Shapes.Ellipse
                                    {
                                        Width = 5,
                                        Height = 5,
                                        Stroke = color,
                                        Fill = color,
                                    };

                                    Canvas.SetLeft(r_eye, x3d_right);
                                    Canvas.SetTop(r_eye, y3d_right);
                                    drawCanvas.Children.Add(r_eye);
                                }

                                // Drawn after the six eye dots, so it sits on top of them.
                                var eyeline = new Line
                                {
                                    X1 = right_eye_left.X,
                                    Y1 = right_eye_left.Y,
                                    X2 = right_eye_right.X,
                                    Y2 = right_eye_right.Y,
                                    Stroke = Brushes.White
                                };
                                drawCanvas.Children.Add(eyeline);

                                // Pupil 0 uses stride 3, like the eye points, and is drawn blue;
                                // pupil 1 below is drawn red.
                                double x3d_right_pupil = landmarkData.nFace3DPupilLandmark[0 * 3 + 0] * CanvasWidth + CanvasWidth / 2;
                                double y3d_right_pupil = landmarkData.nFace3DPupilLandmark[0 * 3 + 1] * CanvasHeight + CanvasHeight / 2;

                                Brush right_pupil_color = Brushes.Blue;


                                var r_pupil = new System.Windows.Shapes.Ellipse
                                {
                                    Width = 5,
                                    Height = 5,
                                    Stroke = right_pupil_color,
                                    Fill = right_pupil_color,
                                };

                                Canvas.SetLeft(r_pupil, x3d_right_pupil);
                                Canvas.SetTop(r_pupil, y3d_right_pupil);
                                drawCanvas.Children.Add(r_pupil);

                                Point left_eye_right = new Point(0, 0);
                                Point left_eye_left = new Point(0, 0);

                                // Same steps for right_eye_idxs (42 to 47), filling the points
                                // named left_eye_*: 42 is drawn white, and 42 and 45 are the
                                // line's ends.
                                foreach (int idx in LandmarkHelpers.right_eye_idxs)
                                {
                                    double x3d_left = landmarkData.nFace3DLandmark[idx * 3 + 0] * CanvasWidth + CanvasWidth / 2;
                                    double y3d_left = landmarkData.nFace3DLandmark[idx * 3 + 1] * CanvasHeight + CanvasHeight / 2;


                                    Brush color = Brushes.Green;

                                    if (idx == LandmarkHelpers.right_eye_rightmost)
                                    {
                                        color = Brushes.White;
                                        left_eye_right = new Point(x3d_left, y3d_left);
                                    }
                                    if (idx == LandmarkHelpers.right_eye_leftmost)
                                    {
                                        left_eye_left = new Point(x3d_left, y3d_left);
                                    }


                                    var l_eye = new System.Windows.Shapes.Ellipse
                                    {
                                        Width = 5,
                                        Height = 5,
                                        Stroke = color,
                                        Fill = color,
                                    };

                                    Canvas.SetLeft(l_eye, x3d_left);
                                    Canvas.SetTop(l_eye, y3d_left);
                                    drawCanvas.Children.Add(l_eye);
                                }

                                var eyeline2 = new Line
                                {
                                    X1 = left_eye_left.X,
                                    Y1 = left_eye_left.Y,
                                    X2 = left_eye_right.X,
                                    Y2 = left_eye_right.Y,
                                    Stroke = Brushes.White
                                };
                                drawCanvas.Children.Add(eyeline2);

                                double x3d_left_pupil = landmarkData.nFace3DPupilLandmark[1 * 3 + 0] * CanvasWidth + CanvasWidth / 2;
                                double y3d_left_pupil = landmarkData.nFace3DPupilLandmark[1 * 3 + 1] * CanvasHeight + CanvasHeight / 2;

                                Brush left_pupil_color = Brushes.Red;


                                var l_pupil = new System.Windows.Shapes.Ellipse
                                {
                                    Width = 5,
                                    Height = 5,
                                    Stroke = left_pupil_color,
                                    Fill = left_pupil_color,
                                };

                                Canvas.SetLeft(l_pupil, x3d_left_pupil);
                                Canvas.SetTop(l_pupil, y3d_left_pupil);
                                drawCanvas.Children.Add(l_pupil);
                            }

                            // Hand positions and hand points are mirrored, so x is drawn at (1 -
                            // x)*W while y is used as given. For example, x = 0.2 on a 640-wide
                            // canvas lands at 512.
                            if (landmarkData.hasLeftHand)
                            {
                                Brush pos_color = Brushes.Blue;
                                var pos = new System.Windows.Shapes.Ellipse
                                {
                                    Width = 5,
                                    Height = 5,
                                    Stroke = pos_color,
                                    Fill = pos_color,
                                };

                                Canvas.SetLeft(pos, (1 - landmarkData.leftHandPos[0]) * CanvasWidth);
                                Canvas.SetTop(pos, landmarkData.leftHandPos[1] * CanvasHeight);
                                drawCanvas.Children.Add(pos);

                                // All 21 hand points are drawn yellow; the third value of each
                                // triple is not read here.
                                for (int i = 0; i < LandmarkHelpers.LandmarkSharedMemoryData.nHandLandmarkPoints * 3; i += 3)
                                {
                                    SolidColorBrush color = Brushes.Yellow;

                                    var landmark = new System.Windows.Shapes.Ellipse
                                    {
                                        Width = 5,
                                        Height = 5,
                                        Stroke = color,
                                        Fill = color,
                                    };

                                    Canvas.SetLeft(landmark, (1 - landmarkData.leftHandLandmarks[i]) * CanvasWidth);
                                    Canvas.SetTop(landmark, landmarkData.leftHandLandmarks[i + 1] * CanvasHeight);
                                    drawCanvas.Children.Add(landmark);
                                }
                            }
                            // Same as the left hand, but with a purple position dot, reading
                            // rightHandPos and rightHandLandmarks.
                            if (landmarkData.hasRightHand)
                            {
                                Brush pos_color = Brushes.Purple;
                                var pos = new System.Windows.Shapes.Ellipse
                                {
                                    Width = 5,
                                    Height = 5,
                                    Stroke = pos_color,
                                    Fill = pos_color,
                                };

                                Canvas.SetLeft(pos, (1 - landmarkData.rightHandPos[0]) * CanvasWidth);
                                Canvas.SetTop(pos, landmarkData.rightHandPos[1] * CanvasHeight);
                                drawCanvas.Children.Add(pos);

                                for (int i = 0; i < LandmarkHelpers.LandmarkSharedMemoryData.nHandLandmarkPoints * 3; i += 3)
                                {
                                    SolidColorBrush color = Brushes.Yellow;

                                    var landmark = new System.Windows.Shapes.Ellipse
                                    {
                                        Width = 5,
                                        Height = 5,
                                        Stroke = color,
                                        Fill = color,
                                    };

                                    Canvas.SetLeft(landmark, (1 - landmarkData.rightHandLandmarks[i]) * CanvasWidth);
                                    Canvas.SetTop(landmark, landmarkData.rightHandLandmarks[i + 1] * CanvasHeight);
                                    drawCanvas.Children.Add(landmark);
                                }
                            }

                            // Each connection reads both ends' confidences at idx*4+3, then
                            // decides the line and each end dot separately.
                            if (landmarkData.hasPose)
                            {
                                foreach (var (idx_0, idx_1, color) in LandmarkHelpers.pose_connections)
                                {
                                    float conf_0 = landmarkData.poseLandmarks[idx_0 * 4 + 3];
                                    float conf_1 = landmarkData.poseLandmarks[idx_1 * 4 + 3];

                                    // The line needs both ends strictly above 0.5, so a confidence
                                    // of exactly 0.5 fails.
                                    if (conf_0 > LandmarkHelpers.pose_threshold && conf_1 > LandmarkHelpers.pose_threshold)
                                    {
                                        var lineFollow = new Line
                                        {
                                            X1 = (1 - landmarkData.poseLandmarks[idx_0 * 4]) * CanvasWidth,
                                            Y1 = landmarkData.poseLandmarks[idx_0 * 4 + 1] * CanvasHeight,
                                            X2 = (1 - landmarkData.poseLandmarks[idx_1 * 4]) * CanvasWidth,
                                            Y2 = landmarkData.poseLandmarks[idx_1 * 4 + 1] * CanvasHeight,
                                            Stroke = color,
                                            StrokeThickness = 3
                                        };
                                        drawCanvas.Children.Add(lineFollow);
                                    }
                                    // Each end gets its own dot whenever its own confidence
                                    // passes, even when the line was skipped. A point shared by
                                    // several connections is therefore drawn once per connection
                                    // at the same spot; point 11, for example, can be drawn three
                                    // times.
                                    if (conf_0 > LandmarkHelpers.pose_threshold)
                                    {
                                        Brush pose_landmark_color = Brushes.Green;

                                        var pose_landmark = new System.Windows.Shapes.Ellipse
                                        {
                                            Width = 5,
                                            Height = 5,
                                            Stroke = pose_landmark_color,
                                            Fill = pose_landmark_color,
                                        };

                                        Canvas.SetLeft(pose_landmark, (1 - landmarkData.poseLandmarks[idx_0 * 4]) * CanvasWidth);
                                        Canvas.SetTop(pose_landmark, landmarkData.poseLandmarks[idx_0 * 4 + 1] * CanvasHeight);
                                        drawCanvas.Children.Add(pose_landmark);
                                    }
                                    if (conf_1 > LandmarkHelpers.pose_threshold)
                                    {
                                        Brush pose_landmark_color = Brushes.Green;

                                        var pose_landmark = new System.Windows.Shapes.Ellipse
                                        {
                                            Width = 5,
                                            Height = 5,
                                            Stroke = pose_landmark_color,
                                            Fill = pose_landmark_color,
                                        };

                                        Canvas.SetLeft(pose_landmark, (1 - landmarkData.poseLandmarks[idx_1 * 4]) * CanvasWidth);
                                        Canvas.SetTop(pose_landmark, landmarkData.poseLandmarks[idx_1 * 4 + 1] * CanvasHeight);
                                        drawCanvas.Children.Add(pose_landmark);
                                    }
                                }
                            }
                        }));

                        // Pauses between frames; a close is noticed only after this sleep ends and
                        // the flag is tested again.
                        Thread.Sleep(100);
                    }
                }
            });
            _gettingDataThread.Start();
        }

        /// <summary>
        /// Runs the close callback first, then clears the flag. The worker thread is not joined, so
        /// it may still finish a pass after this handler returns.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            LandMarkHelpers.CloseLandMark();
            _isGettingData = false;
        }
    }
}
