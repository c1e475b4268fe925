/*
 * Fills the text block with the Splat-registered logger's session log lines, one per line. If the
 * registered ILogger is not a CardEditor.Util.Logger, or none is registered, the text stays empty.
 */
using System.Windows;
using Splat;

namespace CardEditor.Dialogs
{
    /// <summary>
    /// Interaction logic for ShowLogsDialog.xaml
    /// </summary>
    public partial class ShowLogsDialog : Window
    {
        public ShowLogsDialog()
        {
            InitializeComponent();

            var builder = new System.Text.StringBuilder();
            var logger = Splat.Locator.Current.GetService<Splat.ILogger>() as CardEditor.Util.Logger;
            if (logger != null)
            {
                foreach (var log in logger.SessionLogs)
                {
                    builder.AppendLine(log);
                }
            }

            TextBlock.Text = builder.ToString();
        }
    }
}
