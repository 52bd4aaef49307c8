/*
 * Runs a nine-step guided tour over the main project window. The tour shows panels boarding1 to
 * boarding9 in turn, with navigation panels boardingNext1 to boardingNext9. On load it takes the
 * main window's ProjectMainViewModel and calls DoAddaScreen(true). Some Next buttons then drive
 * that view model (Step1, Step3, Step4, Step5, OnboardingFinished) or publish global commands.
 * Skip ends the tour early; step 9's Complete button ends it normally. Both paths clear
 * Global.IsOnboardingWindow, maximize the main window if requested, and close
 * WindowManager.OnBoardingWindow. Moving this window moves the main window with it.
 */
using Launcher.Control;
using Launcher.LocalText;
using Launcher.Manager;
using Launcher.Studio.Common;
using Launcher.Studio.ViewModels;
using Newtonsoft.Json;
using NuvixaLive;
using StudioResources.UserControls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Launcher.Studio.Views.HomePage
{
    public partial class OnBoardingView : Window
    {
        /// <summary>
        /// Assigned in Loaded; every step handler that calls into the view model relies on it being
        /// set by then.
        /// </summary>
        private ProjectMainViewModel projectViewModel;
        public OnBoardingView()
        {
            // Set on construction and cleared by Skip and by step 9's Complete handler.
            Global.IsOnboardingWindow = true;
            InitializeComponent();
            this.Loaded += OnBoardingView_Loaded;
            LocationChanged += OnBoardingView_LocationChanged;
        }

        private void OnBoardingView_LocationChanged(object sender, EventArgs e)
        {
            // Keeps the main window under the tour window while it is dragged.
            WindowManager.MainWindow.Left = Left;
            WindowManager.MainWindow.Top = Top;
        }
        /// <summary>
        /// When true, Skip and Complete call DoMaxmize on the main window before closing the tour.
        /// </summary>
        public bool IsNeedMaxmized
        {
            get { return isNeedMaxmized; }
            set { isNeedMaxmized = value; }
        }
        bool isNeedMaxmized = false;
        private void OnBoardingView_Loaded(object sender, RoutedEventArgs e)
        {
            projectViewModel = WindowManager.MainWindow.DataContext as ProjectMainViewModel;
            // DoAddaScreen(true) here is paired with DoAddaScreen(false) in btnComplete_Click.
            projectViewModel.DoAddaScreen(true);
            // Aligns the tour window to the main window once at load; afterwards LocationChanged
            // syncs in the other direction.
            WindowManager.OnBoardingWindow.Left = WindowManager.MainWindow.Left;
            WindowManager.OnBoardingWindow.Top = WindowManager.MainWindow.Top;
            boarding1.Show();
        }

        private void Skip()
        {
            // Raises the rename event with null arguments, only if it has subscribers.
            if (Global.RenameOnboardingProjectEvent != null) Global.RenameOnboardingProjectEvent(null, null);
            if (isNeedMaxmized)
            {
                (WindowManager.MainWindow as ProjectMainView).DoMaxmize();
            }
            Global.IsOnboardingWindow = false;
            WindowManager.OnBoardingWindow.Close();
        }

        #region step 1
        private void btnSkip1_Click(object sender, RoutedEventArgs e)
        {
            Skip();
        }

        private void btnNextStep1_Click(object sender, RoutedEventArgs e)
        {
            // Each Next handler hides the current navigation panel, runs that step's work, and
            // then shows the next panel and its overlay.
            boardingNext1.Visibility = Visibility.Collapsed;

            projectViewModel.Step1(null, null);
            boardingNext2.Visibility = Visibility.Visible;
            boarding2.Show();
            // Waits 1000 ms on a pool thread so the UI stays responsive. Dispatcher.Invoke then
            // publishes AddSceneFromHomepage on the window's thread.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                System.Threading.Thread.Sleep(1000);
                this.Dispatcher.Invoke((Action)delegate
                {
                    Global.Publish(new GlobalEventArgs(EnumCommandType.AddSceneFromHomepage));
                });
            });
        }

        #endregion

        #region step2
        private void btnSkip2_Click(object sender, RoutedEventArgs e)
        {
            Skip();
        }

        private void btnNextStep2_Click(object sender, RoutedEventArgs e)
        {
            // Step 2 only advances the panels and does not call into the view model.
            boardingNext2.Visibility = Visibility.Collapsed;
            boardingNext3.Visibility = Visibility.Visible;
            boarding3.Show();
        }

        #endregion

        #region step3
        private void btnSkip3_Click(object sender, RoutedEventArgs e)
        {
            Skip();
        }

        private void btnNextStep3_Click(object sender, RoutedEventArgs e)
        {
            boardingNext3.Visibility = Visibility.Collapsed;

            projectViewModel.Step3(null, null);
            boardingNext4.Visibility = Visibility.Visible;
            boarding4.Show();
        }

        #endregion

        #region step4
        private void btnSkip4_Click(object sender, RoutedEventArgs e)
        {
            Skip();
        }

        private void btnNextStep4_Click(object sender, RoutedEventArgs e)
        {
            // Publishes OnboardingAddImage before running Step4 and advancing.
            Global.Publish(new GlobalEventArgs(EnumCommandType.OnboardingAddImage));
            boardingNext4.Visibility = Visibility.Collapsed;

            projectViewModel.Step4(null, null);
            boardingNext5.Visibility = Visibility.Visible;
            boarding5.Show();
        }

        #endregion

        #region step5
        private void btnSkip5_Click(object sender, RoutedEventArgs e)
        {
            Skip();
        }

        private void btnNextStep5_Click(object sender, RoutedEventArgs e)
        {
            boardingNext5.Visibility = Visibility.Collapsed;

            projectViewModel.Step5(null, null);
            boardingNext6.Visibility = Visibility.Visible;
            boarding6.Show();
        }

        #endregion

        #region step6
        private void btnSkip6_Click(object sender, RoutedEventArgs e)
        {
            Skip();
        }

        private void btnNextStep6_Click(object sender, RoutedEventArgs e)
        {
            boardingNext6.Visibility = Visibility.Collapsed;
            boardingNext7.Visibility = Visibility.Visible;
            boarding7.Show();
        }

        #endregion

        #region step7
        private void btnSkip7_Click(object sender, RoutedEventArgs e)
        {
            Skip();
        }

        private void btnNextStep7_Click(object sender, RoutedEventArgs e)
        {
            boardingNext7.Visibility = Visibility.Collapsed;
            boardingNext8.Visibility = Visibility.Visible;
            boarding8.Show();
        }

        #endregion

        #region step8
        private void btnSkip8_Click(object sender, RoutedEventArgs e)
        {
            Skip();
        }

        private void btnNextStep8_Click(object sender, RoutedEventArgs e)
        {
            boardingNext8.Visibility = Visibility.Collapsed;

            // OnboardingFinished is called here, before the final panel is shown, not when
            // Complete is pressed.
            projectViewModel.OnboardingFinished(null, null);
            boardingNext9.Visibility = Visibility.Visible;
            boarding9.Show();
        }

        #endregion
        #region step9
        private void btnComplete_Click(object sender, RoutedEventArgs e)
        {
            // Unlike Skip, completion raises no rename event. It undoes DoAddaScreen, resets
            // isNeedMaxmized, focuses the main window and deletes the onboarding scene.
            if (isNeedMaxmized)
            {
                (WindowManager.MainWindow as ProjectMainView).DoMaxmize();
            }
            projectViewModel.DoAddaScreen(false);
            isNeedMaxmized = false;
            WindowManager.MainWindow.Focus();
            Global.IsOnboardingWindow = false;
            (projectViewModel.onboardPage.SceneListView.DataContext as SceneListViewModel).DeleteOnBoardingScene();
            WindowManager.OnBoardingWindow.Close();
        }

        #endregion

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void btnTestSave_Click(object sender, RoutedEventArgs e)
        {
            boarding4.Test2();
        }

        private void btnTestClear_Click(object sender, RoutedEventArgs e)
        {
            boarding4.Test1();
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove is only called while the left button is held; moving the window then
            // triggers LocationChanged, which moves the main window too.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
    }
}
