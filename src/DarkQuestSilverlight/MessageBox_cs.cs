namespace DarkQuestSilverlight
{
    public partial class MessageBox
    {
        internal System.Windows.Controls.Grid LayoutRoot;
        internal System.Windows.Controls.StackPanel MenuPanel;
        internal System.Windows.Controls.TextBlock TitleText;
        internal System.Windows.Controls.TextBlock InfoText;
        internal System.Windows.Controls.StackPanel ButtonsPanel;
        internal System.Windows.Controls.TextBlock Button1;
        internal System.Windows.Controls.TextBlock Button2;

        private bool _contentLoaded;

        /// <summary>
        /// Loads the XAML layout once and binds each named element to its field, as GameControl does.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/DarkQuestSilverlight;component/MessageBox.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.MenuPanel = ((System.Windows.Controls.StackPanel)(this.FindName("MenuPanel")));
            this.TitleText = ((System.Windows.Controls.TextBlock)(this.FindName("TitleText")));
            this.InfoText = ((System.Windows.Controls.TextBlock)(this.FindName("InfoText")));
            this.ButtonsPanel = ((System.Windows.Controls.StackPanel)(this.FindName("ButtonsPanel")));
            this.Button1 = ((System.Windows.Controls.TextBlock)(this.FindName("Button1")));
            this.Button2 = ((System.Windows.Controls.TextBlock)(this.FindName("Button2")));
        }
    }
}
