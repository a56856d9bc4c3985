/*
 * A modal message dialog that shows a message and the buttons selected by an options flag set,
 * binding to itself as its data context. Each button's Tag holds one option, and a click maps it
 * to DialogResult (true for Yes or OK, false for No, null plus Canceled for Cancel) before closing
 * the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace Installer
{
    public partial class MessagesBoxEx : Window
    {
        public MessagesBoxEx()
        {
            InitializeComponent();
            try
            {
                // Owner is taken from the main window only on the UI thread and is never set to
                // the dialog itself; failures are ignored so construction still succeeds.
                if (this.Dispatcher.CheckAccess())
                {
                    Window owner = Application.Current?.MainWindow;
                    if (owner != null && owner != this)
                    {
                        Owner = owner;
                    }
                }
            }
            catch { }
        }

        public MessagesBoxEx(EMessagesBoxExOptions options, string message, string title) : this()
        {
            if (!string.IsNullOrWhiteSpace(title))
            {
                Title = title;
            }
            Message = message;
            Options = options;

            // Set last so that bindings read Message and Options after they have been assigned.
            DataContext = this;
        }


        public string Message { get; }
        public EMessagesBoxExOptions Options { get; }
        public bool Canceled { get; set; }
        public EMessagesBoxExOptions SelectedOptions { get; private set; }

        private void ButtonClick(object sender, RoutedEventArgs e)
        {
            switch ((EMessagesBoxExOptions)(sender as FrameworkElement)?.Tag)
            {
                case EMessagesBoxExOptions.Yes:
                case EMessagesBoxExOptions.OK:
                    DialogResult = true;
                    break;
                case EMessagesBoxExOptions.No:
                    DialogResult = false;
                    break;
                case EMessagesBoxExOptions.Cancel:
                    DialogResult = null;
                    Canceled = true;
                    break;
                default: break;
            }
            Close();
        }

        
    }
}
