/*
 * Lets the user rebind keyboard shortcuts: each stored entry is shown in the TextBox named after
 * its lowercased Name, and a key released in that box becomes the new binding. GotFocus records
 * the box's current text and a key before editing. KeyUp then checks the new key against the other
 * entries, updates the list, raises KeyCodeChangedEvent.KeyChanged, shows a fading mini message
 * and saves the list to application settings. Three check boxes collapse or show the persona,
 * annotate and presets groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Launcher.Studio.Common;
using Launcher.Studio.Common.Events;
using Launcher.Studio.Models.Project;
using StudioResources.UserControls;


namespace Launcher.Studio.Views.SettingsViews
{
    public partial class Shortcuts : UserControl
    {
        /// <summary>
        /// Working list of bindings, taken from application settings and written back there after
        /// each accepted change.
        /// </summary>
        private List<ShortcutEntityModel> ShortcutsDic = new List<ShortcutEntityModel>();
        /// <summary>
        /// Captured when a box gains focus: a rejected key restores oldKeyChar, and oldKey is
        /// reported as the previous key in KeyChanged.
        /// </summary>
        private string oldKeyChar = string.Empty;
        private Key oldKey;
        private Storyboard MessageStoryboard;

        public Shortcuts()
        {
            InitializeComponent();
            ShortcutsDic = Properties.Settings.Default.Shortcuts.Shortcuts;
            foreach (ShortcutEntityModel shortcut in ShortcutsDic)
            {
                // Entries with no TextBox of the matching lowercased name stay in the list but get
                // no box or handlers.
                if (this.FindName(shortcut.Name.ToLower()) is TextBox textBox)
                {
                    textBox.Text = shortcut.KeyChar;
                    textBox.KeyUp += tb_KeyUp;
                    textBox.GotFocus += tb_GotFocus;
                    textBox.PreviewMouseLeftButtonUp += tb_PreviewMouseLeftButtonUp;
                }
            }

            // Fades minimessage in over one second and, with AutoReverse, back out over another,
            // so each message is visible for about two seconds in total.
            var animationMessage = new DoubleAnimation()
            {
                From = 0,
                To = 1,
                Duration = new Duration(TimeSpan.FromSeconds(1)),
                AutoReverse = true
            };
            // The animation targets the element by name, so the storyboard has to be started with
            // this control as the name scope, as Begin(this) does.
            Storyboard.SetTargetName(animationMessage, "minimessage");
            Storyboard.SetTargetProperty(animationMessage, new PropertyPath(MiniMessageBox.OpacityProperty));
            MessageStoryboard = new Storyboard();
            MessageStoryboard.Children.Add(animationMessage);
        }

        private void cbxPersona_Click(object sender, RoutedEventArgs e)
        {
            // A checked box collapses its list; an unchecked or null state shows it.
            if (cbxPersona.IsChecked.HasValue && cbxPersona.IsChecked.Value)
                personaList.Visibility = Visibility.Collapsed;
            else
                personaList.Visibility = Visibility.Visible;
        }

        private void cbxAnnotate_Click(object sender, RoutedEventArgs e)
        {
            if (cbxAnnotate.IsChecked.HasValue && cbxAnnotate.IsChecked.Value)
                annotateList.Visibility = Visibility.Collapsed;
            else
                annotateList.Visibility = Visibility.Visible;
        }

        private void cbxPresets_Click(object sender, RoutedEventArgs e)
        {
            if (cbxPresets.IsChecked.HasValue && cbxPresets.IsChecked.Value)
                presetsList.Visibility = Visibility.Collapsed;
            else
                presetsList.Visibility = Visibility.Visible;
        }

        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the event handled stops the window from being nudged when a touch scroll
            // reaches the end of the ScrollViewer.
            e.Handled = true;
        }

        /// <summary>
        /// Selecting all text on click means the next key typed replaces the whole binding instead
        /// of being added to it.
        /// </summary>
        private void tb_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }

        private void tb_GotFocus(object sender, RoutedEventArgs e)
        {
            string textName = (sender as TextBox).Name;
            oldKeyChar = (sender as TextBox).Text;
            // Looks for another entry with the same text and takes its key as oldKey; when none is
            // found, oldKey keeps whatever value it held from an earlier box.
            var isExsits = ShortcutsDic.Where(x => x.KeyChar == oldKeyChar && x.Name != textName).FirstOrDefault();
            if (isExsits != null)
            {
                oldKey = isExsits.KeyCode;
            }
        }

        private void tb_KeyDown(object sender, KeyEventArgs e)
        {
            // Numeric keypad presses are marked handled here; KeyUp separately rejects them with a
            // message.
            if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                e.Handled = true;
            }
        }

        private void tb_KeyUp(object sender, KeyEventArgs e)
        {
            // Modifier keys on their own (Shift, Alt, Ctrl, System, LWin) and Enter are ignored,
            // so pressing one of them does not replace the binding.
            if (e.Key == Key.LeftShift || e.Key == Key.LeftAlt || e.Key == Key.LeftCtrl ||
                e.Key == Key.RightShift || e.Key == Key.RightAlt || e.Key == Key.RightCtrl ||
                e.Key == Key.System || e.Key == Key.LWin) return;
            if (e.Key == Key.Return) return;
            string textName = (sender as TextBox).Name;
            // By KeyUp the TextBox already holds the typed character, so its text serves as the
            // display string; arrow keys type nothing and get an arrow glyph instead.
            string keychar = (sender as TextBox).Text;
            Key key = e.Key;
            if (e.Key == Key.Left)
                (sender as TextBox).Text = keychar = "←";
            else if (e.Key == Key.Right)
                (sender as TextBox).Text = keychar = "→";
            else if (e.Key == Key.Down)
                (sender as TextBox).Text = keychar = "↓";
            else if (e.Key == Key.Up)
                (sender as TextBox).Text = keychar = "↑";

            if (keychar != string.Empty)
            {
                // textName is already lowercase because boxes were found by lowercased name.
                // isExistKeyChanged can match this same entry, while isExistKeyChar only looks at
                // other entries with the same key or text.
                var isExists = ShortcutsDic.Where(x => x.Name.ToLower() == textName).FirstOrDefault();
                var isExistKeyChanged = ShortcutsDic.Where(x => x.KeyCode == key).FirstOrDefault();
                var isExistKeyChar = ShortcutsDic.Where(x => (x.KeyCode == key || x.KeyChar == keychar) && x.Name.ToLower() != textName.ToLower()).FirstOrDefault();
                // A clash with another entry, or any keypad key, restores the previous text and
                // returns before anything is saved or KeyChanged is raised.
                if (isExistKeyChar != null || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
                {
                    Window window = Global.GetWindow("Milerel Presenter Settings");

                    PresenterMessageBoxResult result;
                    if (isExistKeyChar != null)
                    {
                        result = PresenterMessageBox.Show(window, LocalText.Lang.duplicate_keycode_Title, LocalText.Lang.duplicate_keycode, LocalText.Lang.OkayText, PresenterMessageBoxButton.OK);
                    }
                    else
                    {
                        result = PresenterMessageBox.Show(window, LocalText.Lang.numpad_keycode_Title, LocalText.Lang.numpad_keycode, LocalText.Lang.OkayText, PresenterMessageBoxButton.OK);
                    }
                    (sender as TextBox).Text = oldKeyChar;
                    return;
                }
                if (isExists == null)
                {
                    ShortcutsDic.Add(new ShortcutEntityModel() { Name = textName, KeyChar = keychar, KeyCode = key });
                }
                else
                {
                    // An existing entry is updated only when no entry at all uses this key. For
                    // example, pressing the key it already has finds the entry itself, so nothing
                    // changes, and since the text then equals oldKeyChar nothing is saved either.
                    if (isExistKeyChanged == null)
                    {
                        isExists.KeyCode = key;
                        isExists.KeyChar = keychar;
                    }
                }
            }
            else
            {
                // An emptied box clears the entry's text and sets its key to Key.None.
                var isExists = ShortcutsDic.Where(x => x.Name.ToLower() == textName).FirstOrDefault();
                isExists.KeyChar = string.Empty;
                isExists.KeyCode = Key.None;
            }

            // Only a real change is announced and saved; oldKeyChar moves on afterwards, so
            // further keys in the same box are compared against the new value.
            if (keychar != oldKeyChar)
            {
                // An empty box is reported as Key.None; otherwise the raw key is sent, not the
                // arrow glyph.
                var newKey = keychar == string.Empty ? Key.None : e.Key;
                KeyCodeChangedEvent.KeyChanged(oldKey, newKey, textName);
                if (keychar == string.Empty)
                    minimessage.MessageText = string.Format(LocalText.Lang.ShortcutHasBeenRemoved, GetTextControl(textName));
                else
                    minimessage.MessageText = string.Format(LocalText.Lang.ShortcutHasBeenModified, GetTextControl(textName));
                MessageStoryboard.Begin(this);

                // The whole list is written back and saved on every accepted change.
                Properties.Settings.Default.Shortcuts.Shortcuts = ShortcutsDic;
                Properties.Settings.Default.Save();
                oldKeyChar = keychar;
            }
        }

        /// <summary>
        /// Maps a lowercased TextBox name to its localized label for the change message; an
        /// unlisted name gives an empty label.
        /// </summary>
        private string GetTextControl(string name)
        {
            switch (name)
            {
                case "personatransparencylower":
                    return LocalText.Lang.TransparencyLower;
                case "personatransparencyhigher":
                    return LocalText.Lang.TransparencyHigher;
                case "minipersonatoolbar":
                    return LocalText.Lang.Settings_Mini_Persona_Toolbar;
                case "mirrorpersona":
                    return LocalText.Lang.Effects_Mirror_Persona;
                case "video":
                    return LocalText.Lang.Mp_Video;
                case "showbackground":
                    return LocalText.Lang.Effects_ShowBackground;
                case "multiplepersona":
                    return LocalText.Lang.Effects_Multiple_Persona;
                case "personasizesmaller":
                    return LocalText.Lang.ShortcutsGuide_PersonaSize_Smaller;
                case "personasizebigger":
                    return LocalText.Lang.ShortcutsGuide_PersonaSize_Bigger;
                case "autocameragain":
                    return LocalText.Lang.ShortcutsGuide_Auto_Camera_Gain;
                case "grayscale":
                    return LocalText.Lang.GrayScale;
                case "backlightcorrection":
                    return LocalText.Lang.BacklightCorrection;
                case "disablechair":
                    return LocalText.Lang.DisableChair;
                case "positionbottomright":
                    return LocalText.Lang.PositionBottomRight;
                case "positionbottomleft":
                    return LocalText.Lang.PositionBottomLeft;
                case "positiontopleft":
                    return LocalText.Lang.PositionTopLeft;
                case "positiontopright":
                    return LocalText.Lang.PositionTopRight;
                case "positionleft":
                    return LocalText.Lang.ShortcutsGuide_Position_Left;
                case "positionright":
                    return LocalText.Lang.ShortcutsGuide_Position_Right;
                case "positioncenter":
                    return LocalText.Lang.PositionCenter;
                case "positionbottom":
                    return LocalText.Lang.PositionBottom;
                case "preset1":
                    return LocalText.Lang.Preset1;
                case "preset2":
                    return LocalText.Lang.Preset2;
                case "preset3":
                    return LocalText.Lang.Preset3;
                case "preset4":
                    return LocalText.Lang.Preset4;
                case "undo":
                    return LocalText.Lang.UndoText;
                case "redo":
                    return LocalText.Lang.RedoText;
                default:
                    return string.Empty;
            }
        }
    }
}
