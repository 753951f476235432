namespace MAMPPRO.Windows
{
    using System.Windows;
    using MAMPPRO.Model;

    /// <summary>
    /// Interaction logic for Preferences.xaml
    /// </summary>
    public partial class Preferences : WindowBase
    {
        /// <summary>
        /// Gets or sets dataContext.
        /// </summary>
        private MAMPPRO.Model.Model data
        {
            get; set;
        }

        /// <summary>
        /// Initializes a new instance of the Preferences class.
        /// </summary>
        /// <param name="context">Data contex.</param>
        public Preferences(MAMPPRO.Model.Model context)
        {
            this.InitializeComponent();
            this.data = context;
            this.DataContext = this.data;
        }

        /// <summary>
        /// Handles the Click event of checkupdatebtn.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Parameters.</param>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // An argument of 1 marks this as a check started by the user from this window. The
            // worker runs it off the UI thread, and clicking again while it is still busy throws.
            var vac = new VersionArgumentComplex();
            vac.argument = 1;
            vac.dataContext = this.data;
            this.workerLatestVersion.RunWorkerAsync(vac);
        }

        /// <summary>
        /// Handles the Click event of savebtn.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Parameters.</param>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // Save only closes the window; nothing here copies values back, so any saving relies
            // on bindings to the shared model.
            this.Close();
        }

        /// <summary>
        /// Handles the Click event of cancelbtn.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Parameters.</param>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
