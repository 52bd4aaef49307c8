/*
 * Lets the user pick a lower-third layout and, for layouts that show a logo, an image file. The
 * window reads the public fields ltType and logoStr64 when it loads. It uses them to restore the
 * logo and check the matching radio button. LTRadioButton_Checked maps each button's Tag to a
 * layout. It shows or hides the preview parts, sets their margins, records ltType, and enables the
 * add button only when the chosen layout can be completed. The logo picker and delete button keep
 * LogoImage, logoStr64 and the add button in step. After the window closes, isAddNew, ltType and
 * logoStr64 hold the result.
 */
using Launcher.LocalText;
using Launcher.Properties;
using Launcher.Studio.Common;
using Launcher.Studio.Models.Project;
using StudioResources.UserControls;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;

namespace Launcher.Studio.Views.HomePage
{
	public partial class LowerThirdStyleSelection : Window, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises PropertyChanged only when something has subscribed, such as the bindings attached
		/// through DataContext.
		/// </summary>
		public void OnProertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Plain storage; unlike LogoImage, its setter raises no change notification.
		/// </summary>
		public BitmapSource ThumbImageSource
		{
			get
			{
				return this._ThumbImageSource;
			}
			set
			{
				this._ThumbImageSource = value;
			}
		}

		public BitmapSource LogoImage
		{
			get
			{
				return this._LogoImage;
			}
			set
			{
				this._LogoImage = value;
				// The delete button's visibility follows whether an image is set, so assigning
				// null here also hides it.
				if (this._LogoImage != null)
				{
					this.btnDeletLogo.Visibility = Visibility.Visible;
				}
				else
				{
					this.btnDeletLogo.Visibility = Visibility.Hidden;
				}
				this.OnProertyChanged("LogoImage");
			}
		}

		public LowerThirdStyleSelection()
		{
			this.InitializeComponent();
			// Pointing DataContext at the window itself lets XAML bindings read properties such as
			// LogoImage.
			base.DataContext = this;
			// Restoring state waits for Loaded, so fields assigned after construction but before
			// showing still take effect.
			base.Loaded += this.LowerThirdStyleSelection_Loaded;
		}

		private void LowerThirdStyleSelection_Loaded(object sender, RoutedEventArgs e)
		{
			// Null or empty means no logo, so a new window with the default empty string starts
			// without one.
			if (!string.IsNullOrEmpty(this.logoStr64))
			{
				this.LogoImage = Global.Base64StringToBitmap(this.logoStr64);
			}
			if (this.ltType != LowerThirdType.None)
			{
				// Maps the stored type to its radio button; for an unlisted value, no button is
				// checked here.
				switch (this.ltType)
				{
				case LowerThirdType.LogoHeaderText:
					this.txtLHT.IsChecked = new bool?(true);
					return;
				case LowerThirdType.LogoHeader:
					this.txtLH.IsChecked = new bool?(true);
					return;
				case LowerThirdType.LogoText:
					this.txtLT.IsChecked = new bool?(true);
					return;
				case LowerThirdType.HeaderText:
					this.txtHT1.IsChecked = new bool?(true);
					return;
				case LowerThirdType.Header:
					this.txtH1.IsChecked = new bool?(true);
					return;
				case LowerThirdType.Text:
					this.txtT1.IsChecked = new bool?(true);
					return;
				default:
					return;
				}
			}
		}

		private void BtnClose_Click(object sender, RoutedEventArgs e)
		{
			// Closing this way marks the choice as not confirmed.
			this.isAddNew = false;
			base.Close();
		}

		private void btnLogo_Click(object sender, RoutedEventArgs e)
		{
			string logourl = string.Empty;
			string format2 = "(*.jpg,*.png,*.jpeg,*.bmp)|*.jpg;*.png;*.jpeg;*.bmp";
			string fileName = string.Empty;
			try
			{
				using (System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog())
				{
                    // False keeps the older WinForms dialog style instead of the Vista-style one.
                    dialog.AutoUpgradeEnabled = false;

                    dialog.Filter = format2;
					// Starts browsing in the current user's folder under the configured projects
					// location.
					dialog.InitialDirectory = Path.Combine(Settings.Default.ProjectsLocation, "Milerel Presenter", Global.UserFolderName);
					System.Windows.Forms.DialogResult result = dialog.ShowDialog();
					if (result == System.Windows.Forms.DialogResult.OK)
					{
						logourl = dialog.FileName;
					}
					// A cancelled dialog leaves logourl empty, so nothing changes.
					if (!string.IsNullOrEmpty(logourl) && File.Exists(logourl))
					{
						BitmapImage bitmap = new BitmapImage();
						bitmap.BeginInit();
						bitmap.UriSource = new Uri(logourl);
						// OnLoad reads the whole image into memory at EndInit instead of reading
						// the file later.
						bitmap.CacheOption = BitmapCacheOption.OnLoad;
						bitmap.EndInit();
						this.LogoImage = bitmap;
						// logoStr64 is what the Checked handler tests to decide whether a logo
						// exists, so it must be set alongside LogoImage.
						this.logoStr64 = Global.BitmapToBase64String(bitmap);
						this.btnLogo.Visibility = Visibility.Hidden;
						// A logo now exists, which is the only thing a logo layout needs before it
						// can be added.
						this.addLT.IsEnabled = true;
					}
				}
			}
			catch (Exception ex1)
			{
				Window owner2 = CenterPanelWindow.Instance.IsVisible ? CenterPanelWindow.Instance : Global.GetWindow("Milerel Presenter Studio");
				PresenterMessageBox.Show(owner2, Lang.Change_icon_fail, ex1.Message, Lang.OkayText, PresenterMessageBoxType.OK);
			}
		}

		private void BtnDeletLogo_Click(object sender, RoutedEventArgs e)
		{
			// The LogoImage setter hides the delete button. Clearing logoStr64 makes later checks
			// treat the logo as absent.
			this.LogoImage = null;
			this.logoStr64 = null;
			this.btnLogo.Visibility = Visibility.Visible;
			// The delete button is only reachable in logo layouts, and those need a logo, so
			// adding is blocked again.
			this.addLT.IsEnabled = false;
		}

		private void LTRadioButton_Checked(object sender, RoutedEventArgs e)
		{
			RadioButton currentButton;
			// Senders that are not RadioButtons, or that have no Tag, are ignored entirely.
			if (sender != null && (currentButton = (sender as RadioButton)) != null && currentButton.Tag != null)
			{
				string text = currentButton.Tag.ToString();
				if (text != null)
				{
					// Each tag selects one layout. For example, "logo-text" with an empty
					// logoStr64 shows the logo and text parts, hides the header, and disables
					// addLT. It also shows btnLogo so a logo can be picked.
					if (!(text == "logo-header-text"))
					{
						if (!(text == "logo-header"))
						{
							if (!(text == "logo-text"))
							{
								if (!(text == "header-text"))
								{
									if (!(text == "header"))
									{
										// An unrecognised tag changes no layout but still reaches
										// the ltGrid update below.
										if (!(text == "text"))
										{
										}
										else
										{
											this.imgLogo.Visibility = Visibility.Hidden;
											this.txtHeader.Visibility = Visibility.Hidden;
											this.txtText.Visibility = Visibility.Visible;
											// Text-only layouts have no logo, so txtHT takes the
											// 9.15 left margin. The top offset is 9.7 for text
											// alone, 12.7 for header alone and 7.5 for header plus
											// text.
											this.txtHT.Margin = new Thickness(9.15, 9.7, 11.0, 0.0);
											this.ltType = LowerThirdType.Text;
											this.btnLogo.Visibility = Visibility.Hidden;
											this.btnDeletLogo.Visibility = Visibility.Hidden;
											// Layouts without a logo can always be added, whatever
											// logoStr64 holds.
											this.addLT.IsEnabled = true;
										}
									}
									else
									{
										this.imgLogo.Visibility = Visibility.Hidden;
										this.txtHeader.Visibility = Visibility.Visible;
										this.txtText.Visibility = Visibility.Hidden;
										this.txtHT.Margin = new Thickness(9.15, 12.7, 11.0, 0.0);
										this.ltType = LowerThirdType.Header;
										this.btnLogo.Visibility = Visibility.Hidden;
										this.btnDeletLogo.Visibility = Visibility.Hidden;
										this.addLT.IsEnabled = true;
									}
								}
								else
								{
									this.imgLogo.Visibility = Visibility.Hidden;
									this.txtHeader.Visibility = Visibility.Visible;
									this.txtText.Visibility = Visibility.Visible;
									this.txtHT.Margin = new Thickness(9.15, 7.5, 11.0, 0.0);
									this.ltType = LowerThirdType.HeaderText;
									this.btnLogo.Visibility = Visibility.Hidden;
									this.btnDeletLogo.Visibility = Visibility.Hidden;
									this.addLT.IsEnabled = true;
								}
							}
							else
							{
								this.imgLogo.Visibility = Visibility.Visible;
								this.txtHeader.Visibility = Visibility.Hidden;
								this.txtText.Visibility = Visibility.Visible;
								// In logo layouts the logo takes the 9.15 left margin and txtHT's
								// left margin drops to 0, so the text sits beside the image.
								this.imgLogo.Margin = new Thickness(9.15, 10.2, 4.75, 0.0);
								this.txtHT.Margin = new Thickness(0.0, 9.7, 11.0, 0.0);
								this.ltType = LowerThirdType.LogoText;
								// A logo layout is only addable once a logo exists; otherwise the
								// pick button is offered instead.
								if (string.IsNullOrEmpty(this.logoStr64))
								{
									this.addLT.IsEnabled = false;
									this.btnLogo.Visibility = Visibility.Visible;
									this.btnDeletLogo.Visibility = Visibility.Hidden;
								}
								else
								{
									this.btnLogo.Visibility = Visibility.Hidden;
									this.addLT.IsEnabled = true;
									this.btnDeletLogo.Visibility = Visibility.Visible;
								}
							}
						}
						else
						{
							this.imgLogo.Visibility = Visibility.Visible;
							this.txtHeader.Visibility = Visibility.Visible;
							this.txtText.Visibility = Visibility.Hidden;
							this.imgLogo.Margin = new Thickness(9.15, 10.2, 4.75, 0.0);
							this.txtHT.Margin = new Thickness(0.0, 12.7, 11.0, 0.0);
							this.ltType = LowerThirdType.LogoHeader;
							if (string.IsNullOrEmpty(this.logoStr64))
							{
								this.addLT.IsEnabled = false;
								this.btnLogo.Visibility = Visibility.Visible;
								this.btnDeletLogo.Visibility = Visibility.Hidden;
							}
							else
							{
								this.btnLogo.Visibility = Visibility.Hidden;
								this.addLT.IsEnabled = true;
								this.btnDeletLogo.Visibility = Visibility.Visible;
							}
						}
					}
					else
					{
						this.imgLogo.Visibility = Visibility.Visible;
						this.txtHeader.Visibility = Visibility.Visible;
						this.txtText.Visibility = Visibility.Visible;
						// With all three parts shown, the logo's top margin is 8.27 rather than
						// the 10.2 used by the two-part logo layouts.
						this.imgLogo.Margin = new Thickness(9.15, 8.27, 4.75, 0.0);
						this.txtHT.Margin = new Thickness(0.0, 7.5, 11.0, 0.0);
						this.ltType = LowerThirdType.LogoHeaderText;
						if (string.IsNullOrEmpty(this.logoStr64))
						{
							this.addLT.IsEnabled = false;
							this.btnLogo.Visibility = Visibility.Visible;
							this.btnDeletLogo.Visibility = Visibility.Hidden;
						}
						else
						{
							this.btnLogo.Visibility = Visibility.Hidden;
							this.addLT.IsEnabled = true;
							this.btnDeletLogo.Visibility = Visibility.Visible;
						}
					}
				}
				// ltGrid takes the window's current Visibility after any tagged button, including
				// an unrecognised one.
				this.ltGrid.Visibility = this.Visibility;
			}
		}

		private void AddLT_Click(object sender, RoutedEventArgs e)
		{
			// Marks the current ltType and logoStr64 as the confirmed choice before closing.
			this.isAddNew = true;
			base.Close();
		}

		private void BtnDeletLogo_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// Hovering shows btnDeleteLogo, an element separate from btnDeletLogo; leaving
			// collapses it.
			this.btnDeleteLogo.Visibility = Visibility.Visible;
		}

		private void BtnDeletLogo_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			this.btnDeleteLogo.Visibility = Visibility.Collapsed;
		}

		private BitmapSource _ThumbImageSource;

		private BitmapSource _LogoImage;

		/// <summary>
		/// Both null, after a delete, and empty mean no logo, because every check uses
		/// IsNullOrEmpty.
		/// </summary>
		public string logoStr64 = string.Empty;

		/// <summary>
		/// None means no radio button is preselected when the window loads.
		/// </summary>
		public LowerThirdType ltType = LowerThirdType.None;

		/// <summary>
		/// True only when the window was closed through the add button.
		/// </summary>
		public bool isAddNew = false;
	}
}
