namespace ZENVOFEN.Windows
{
    /// <summary>
    /// Interaction logic for GeneralWaitingWindow.xaml
    /// </summary>
    public partial class GeneralWaitingWindow : WindowBase
    {
        /// <summary>
        /// Carries no logic; the markup sets the layout and localized title, and the code that
        /// shows it fills the labels.
        /// </summary>
        public GeneralWaitingWindow()
        {
            InitializeComponent();
        }
    }
}
