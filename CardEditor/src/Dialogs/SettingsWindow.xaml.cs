/*
 * Shows the application settings and writes each change into Properties.Settings.Default: the CMYK
 * profile path and snap sensitivity as they are edited, and the undo stack size when the window
 * closes. The single Save call in ClosedHandler persists everything, including the changes made
 * earlier. CmykString is the window's own bindable copy of the profile path, kept in step with the
 * stored setting by UpdateCmyk.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Core.Util;
using System.Windows.Media;

namespace CardEditor.Dialogs
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string CmykString
        {
            get
            {
                return _cmykString;
            }
            set
            {
                // Raising only on a real change means the TextChanged path, which sets CmykString
                // to the text it already holds, does not raise another notification.
                if (value != _cmykString)
                {
                    _cmykString = value;
                    OnPropertyChanged();
                }
            }
        }

        private string _cmykString;
        
        public SettingsWindow()
        {
            InitializeComponent();
            InitGeneral();
            InitLayout();
        }

        private void InitGeneral()
        {
            // DataContext is set before the value and the TextChanged handler is attached after
            // it, so showing the stored path does not go back through UpdateCmyk.
            CmykPath.DataContext = this;
            CmykString = CardEditor.Properties.Settings.Default.CmykConverter?.OriginalString;
            CmykPath.TextChanged += CmykPathTextChangedHandler;
        }

        private void InitLayout()
        {
            SnapSensitivity.Value = CardEditor.Properties.Settings.Default.SnapSensitivity;
            SnapSensitivity.ValueChanged += SnapSensitivityValueChangedHandler;
            // Undo stack size has no change handler; it is read once in ClosedHandler.
            UndoStackSize.Value = CardEditor.Properties.Settings.Default.UndoStackSize;
        }

        private void CmykPathTextChangedHandler(object sender, TextChangedEventArgs args)
        {
            UpdateCmyk(CmykPath.Text);
        }

        private void CmykPathSelectClickedHandler(object sender, RoutedEventArgs args)
        {
            var dialog = new OpenFileDialog()
            {
                CheckFileExists = true,
                Multiselect = false,
                Filter = "Color profiles (*.icm;*.icc)|*.icm;*.icc",
                RestoreDirectory = true
            };

            if (dialog.ShowDialog(App.Current.MainWindow).IsValidAndTrue())
            {
                // Only CmykString is set here; the stored setting is updated when the change
                // reaches the text box and its TextChanged handler calls UpdateCmyk.
                CmykString = dialog.FileName;
            }
        }

        private void SnapSensitivityValueChangedHandler(object sender, RoutedPropertyChangedEventArgs<double> args)
        {
            // The cast truncates, e.g. 2.7 becomes 2.
            CardEditor.Properties.Settings.Default.SnapSensitivity = (int)args.NewValue;
        }

        void ClosedHandler(object sender, EventArgs e)
        {
            // An empty box stores 100.
            CardEditor.Properties.Settings.Default.UndoStackSize = UndoStackSize.Value ?? 100;
            CardEditor.Properties.Settings.Default.Save();
        }

        private void UpdateCmyk(string uri)
        {
            CmykString = uri;
            // Empty text, and text that is not an absolute URI such as a relative
            // "profiles\x.icc", clears the setting; "C:\profiles\x.icc" is stored as a file URI.
            // The text itself stays in CmykString either way.
            if (string.IsNullOrEmpty(uri))
            {
                CardEditor.Properties.Settings.Default.CmykConverter = null;
            }
            else
            {
                Uri cmykConverter;
                if (System.Uri.TryCreate(uri, System.UriKind.Absolute, out cmykConverter))
                {
                    CardEditor.Properties.Settings.Default.CmykConverter = cmykConverter;
                }
                else
                {
                    CardEditor.Properties.Settings.Default.CmykConverter = null;
                }
            }
        }
    }
}
