/*
 * Shared palette state for annotation colors: a fixed list of six colors, the current and previous
 * selection, and an open flag for the picker. Setting SelectedColor first records the old color as
 * previous and then notifies, so listeners such as the canvas can read both; the instance's own
 * handler closes the picker on every selection change.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;
using TestAnn.Common;

namespace RenlaVik.AlviLin.Conversation.ViewModels.AnotationToolsViewModels
{
    public class ColorSelectorViewModel : ObservableObject
    {
        #region Singleton method


        /// <summary>
        /// Created on first read; the canvas and toolbar both use this one instance, while the
        /// public constructor still allows separate ones.
        /// </summary>
        public static ColorSelectorViewModel Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new ColorSelectorViewModel();

                return _instance;
            }
        }
        #endregion

        #region Singleton member
        private static ColorSelectorViewModel _instance = null;
        #endregion

        private Color _selectedColor;
        private Color _previousSelectedColor;
        private bool _isOpen;
        readonly ObservableCollection<Color> _avalibleColors = new ObservableCollection<Color>();

        public ColorSelectorViewModel()
        {
            _avalibleColors.Add(Color.FromRgb(255, 255, 255));
            _avalibleColors.Add(Color.FromRgb(0, 0, 0));
            _avalibleColors.Add(Color.FromRgb(29, 167, 255));
            // The starting selection is the same value added as the fourth palette entry, so it
            // matches an item in the list.
            _selectedColor = Color.FromRgb(255, 83, 83);
            _avalibleColors.Add(_selectedColor);
            _avalibleColors.Add(Color.FromRgb(72, 217, 159));
            _avalibleColors.Add(Color.FromRgb(255, 220, 93));
            

            // Self-subscription: any SelectedColor notification closes the picker.
            PropertyChanged += ColorSelectorViewModel_PropertyChanged;

        }

        private void ColorSelectorViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(SelectedColor))
                IsOpen = false;
        }

        public ObservableCollection<Color> AvalibleColors
        {
            get
            {
                return _avalibleColors;
            }
        }

        public Color SelectedColor
        {
            get
            {
                return _selectedColor;
            }
            set
            {
                // Written to the field, so no PreviousSelectedColor notification is raised. It
                // runs even when the new value equals the current one, leaving previous equal to
                // current.
                _previousSelectedColor = _selectedColor;
                SetProperty(ref _selectedColor, value, nameof(SelectedColor));
            }
        }

        public Color PreviousSelectedColor
        {
            get
            {
                return _previousSelectedColor;
            }
            set
            {
                SetProperty(ref _previousSelectedColor, value, nameof(PreviousSelectedColor));
            }
        }

        public bool IsOpen
        {
            get
            {
                return _isOpen;
            }
            set
            {
                SetProperty(ref _isOpen, value, nameof(IsOpen));
            }
        }
        
    }
}
