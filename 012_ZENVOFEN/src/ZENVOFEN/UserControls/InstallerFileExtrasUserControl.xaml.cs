/*
 * A folder-picker control showing a description, a package description, a text box for the chosen
 * folder and a label for a selected path. The button opens a folder browser at the directory of
 * the selected path, or at the default path when none is set. It accepts only a folder that starts
 * with that starting path and writes it into the text box. The CLR properties read and write the
 * child controls directly and never call GetValue or SetValue on the registered dependency
 * properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MAMPCore.Utility;
using ZENVOFEN.Properties;

namespace ZENVOFEN.UserControls
{
    /// <summary>
    /// Interaction logic for InstallerFiledUserControl.xaml
    /// </summary>
    public partial class InstallerFiledUserControl : UserControl
    {
        public static DependencyProperty DescriptionProperty = DependencyProperty.Register("UserControllblDescription", typeof(string), typeof(InstallerFiledUserControl));
        /// <summary>
        /// Registered to bind two-way by default, with an empty string as its default value.
        /// </summary>
        public static DependencyProperty ValueProperty = DependencyProperty.Register("UserControltxtMainText", typeof(string), typeof(InstallerFiledUserControl), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static DependencyProperty DescriptionPackageProperty = DependencyProperty.Register("UserControllblDescriptionPackage", typeof(string), typeof(InstallerFiledUserControl));
        public static DependencyProperty SelectedPathProperty = DependencyProperty.Register("UserControlSelectedPath", typeof(string), typeof(InstallerFiledUserControl));
        public static DependencyProperty DefaultPathProperty = DependencyProperty.Register("UserControlDefaultPath", typeof(string), typeof(InstallerFiledUserControl));

        /// <summary>
        /// UserControlDefaultPath stores its value here, not in DefaultPathProperty.
        /// </summary>
        private string defaultPath { get; set; }

        public InstallerFiledUserControl()
        {
            InitializeComponent();
        }

        public string UserControllblDescription
        {
            get { return this.lblDescription.Text; }
            set { this.lblDescription.Text = value; }
        }

        public string UserControltxtMainText
        {
            get { return this.txtMainText.Text; }
            set { this.txtMainText.Text = value; }
        }

        public string UserControllblDescriptionPackage
        {
            get { return this.lblDescriptionPackage.Text; }
            set { this.lblDescriptionPackage.Text = value; }
        }

        public string UserControlSelectedPath
        {
            get
            {
                // Null label content gives null. Any other content is returned through ToString.
                if (this.lblselectedPath.Content != null)
                {

                return this.lblselectedPath.Content.ToString();
                }
                else
                {
                    return null;
                }
            }
            set { this.lblselectedPath.Content = value; }
        }

        public string UserControlDefaultPath
        {
            get { return defaultPath; }
            set { defaultPath = value; }
        }

        private void btnChooseFolder_Click(object sender, RoutedEventArgs e)
        {
            string basepath = string.Empty;
            // A null or empty selected path makes the dialog start at the default path. Otherwise
            // it starts at the folder FileManager.GetDirectoryPath derives from the selected path.
            if (string.IsNullOrEmpty(this.UserControlSelectedPath))
            {
                basepath = UserControlDefaultPath;
            }
            else
            {
                basepath = FileManager.GetDirectoryPath(UserControlSelectedPath, null);
            }
            OpenFileDialogAndCheckPath(basepath);
        }

        private bool OpenFileDialogAndCheckPath(string basepath)
        {
            //create the dialog instance
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();

            dialog.Description = Properties.Resources.ExtrasInstall_LocationDescription;
            dialog.SelectedPath = basepath;

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // A plain string-prefix test. For example, with a base of C:\Apps the folder
                // C:\Apps\x is accepted and D:\x is rejected.
                if (!dialog.SelectedPath.StartsWith(basepath))
                {
                    MessageBox.Show(Properties.Resources.ExtrasInstall_LocationError,Properties.Resources.ExtrasInstall_LocationErrorCaption ,MessageBoxButton.OK, MessageBoxImage.Warning);
                    // check again
                    OpenFileDialogAndCheckPath(basepath);
                    // The retry sets the text itself when its choice is accepted. This call
                    // returns false either way.
                    return false;
                }
                // An accepted folder goes into the text box, not into the selected-path label.
                this.UserControltxtMainText = dialog.SelectedPath;
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
