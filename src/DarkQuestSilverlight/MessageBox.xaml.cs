using System.Windows;
using System.Windows.Controls;

namespace DarkQuestSilverlight
{
    public partial class MessageBox : UserControl
    {
        private MessageBoxId Id;

        /// <summary>
        /// Every child of ButtonsPanel shares one click handler. The stored Id decides what a click
        /// means.
        /// </summary>
        public MessageBox()
        {
            InitializeComponent();

            PresentatorFunctions.RegisterForUnderlineMouse(ButtonsPanel);

            for(int i = 0; i < ButtonsPanel.Children.Count; i++)
                ButtonsPanel.Children[i].MouseLeftButtonUp += MessageBox_MouseLeftButtonUp;
        }

        void MessageBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // In ConfirmExitWindows, any button other than Button1 dismisses the box.
            switch(Id)
            {
                case MessageBoxId.ConfirmExitWindows:
                    if(sender == Button1)
                    {
                    }
                    else
                    {
                        Hide();
                    }
                    break;
            }
        }

        public void Hide()
        {
            Visibility = Visibility.Collapsed;
            // Also removes the effect on the main grid, so the page behind is shown normally
            // again.
            App.Singleton.MainPage.MasterGrid.Effect = null;
        }

        public void Show(MessageBoxId id)
        {
            // Id is stored before the box becomes visible, so the click handler sees the right
            // mode.
            Id = id;
            Visibility = Visibility.Visible;

            // Only ConfirmExitWindows sets texts. Any other id keeps whatever the labels held
            // before.
            switch(id)
            {
                case MessageBoxId.ConfirmExitWindows:
                    TitleText.Text = "Exit to Windows";
                    InfoText.Text = "Are you sure you want to exit to windows?";
                    break;
            }
        }
    }
}
