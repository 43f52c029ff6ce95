/*
 * Drives the settings window's frame. The title area drags the window, and both the minimize and
 * the close buttons play the shared fade-out storyboard before acting. A flag records which button
 * started the fade, so that the storyboard's completion handler knows whether to minimize or to
 * shut the application down. When the view model raises Saved, the SbSaved storyboard plays.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using FileDirect.ViewModels;

namespace FileDirect.Views {
    public partial class SettingsWindow : Window {
        private bool isMinimizeButtonClicked;

        public SettingsWindow() {
            InitializeComponent();
            var viewModel = (SettingsViewModel) DataContext;
            viewModel.Saved += () => {
                var storyboard = (Storyboard) FindResource("SbSaved");
                storyboard?.Begin();
            };
        }

        private void grTitle_MouseDown(object sender, MouseButtonEventArgs e) {
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }

        private void BtnMinimize_Click(object sender, RoutedEventArgs e) {
            // This must be set before Begin, because SbFadeOutWindowCompleted reads it to choose
            // minimizing over shutdown.
            isMinimizeButtonClicked = true;
            var storyboard = FindResource("SbFadeOutWindow") as Storyboard;
            if (storyboard == null) {
                WindowState = WindowState.Minimized;
            }
            else {
                storyboard.Begin();
            }
        }


        private void BtnClose_Click(object sender, RoutedEventArgs e) {
            // This is cleared so that a fade started earlier by minimize doesn't turn this close
            // into a minimize.
            isMinimizeButtonClicked = false;
            var storyboard = FindResource("SbFadeOutWindow") as Storyboard;
            if (storyboard == null) {
                Application.Current.Shutdown();
            }
            else {
                storyboard.Begin();
            }
        }

        private void SbFadeOutWindowCompleted(object sender, EventArgs e) {
            if (isMinimizeButtonClicked) {
                WindowState = WindowState.Minimized;
            }
            else {
                Application.Current.Shutdown();
            }
        }
    }
}
