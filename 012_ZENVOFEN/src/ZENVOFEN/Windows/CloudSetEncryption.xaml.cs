/*
 * Lets the user enter a cloud encryption key twice, or load it from a text file, and stores it on
 * the model's CloudEncryptionKey after passing it through basicconverttoenc. The constructor fills
 * both password boxes from the stored key via basicconverttodec. LoadDesktop_Click overwrites both
 * boxes with the file's contents. OK_Click saves only when the two boxes match, and can also write
 * the key to a timestamped desktop text file. The passwordOk flag, set only by a successful OK, is
 * read by the Closing handler: closing without it turns IsCloudEncrypted off.
 */
using Infrastructure.Services;
using Logger;
using Microsoft.Win32;
using ZENVOFEN.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using Prism.Events;
using MAMPCore.Utility;
using System.IO;
using System.ComponentModel;

namespace ZENVOFEN.Windows
{
    /// <summary>
    /// Interaction logic for CloudSetEncryption.xaml
    /// </summary>
    public partial class CloudSetEncryption : WindowBase
    {
        private IModel data { get; set; }
        private ModelEncryptionBox datax;
        private ILogger log;
        private IEventAggregator eventAggregator;
        /// <summary>
        /// Set only when OK_Click stores a matching key; checked on closing to decide whether cloud
        /// encryption stays on.
        /// </summary>
        private bool passwordOk { get; set; }
        public CloudSetEncryption(IModel data, ILogger logIn, IEventAggregator eventAggr) : base()
        {
            InitializeComponent();
            this.data = data;
            this.datax = new ModelEncryptionBox(this.data);
            this.eventAggregator = eventAggr;
            log = logIn;
            this.datax.FirstCode = MAMPCore.Utility.Conversions.basicconverttodec(this.datax.dataMAMP.CloudEncryptionKey);
            this.datax.SecondCode = MAMPCore.Utility.Conversions.basicconverttodec(this.datax.dataMAMP.CloudEncryptionKey);
            tbFirstKey.Password = this.datax.FirstCode;
            tbSecondKey.Password = this.datax.SecondCode;
            DataContext = this.datax;
            this.Closing += new CancelEventHandler(CloudSetEncryption_Closing);
        }

        private void CloudSetEncryption_Closing(object sender, CancelEventArgs e)
        {
            // Any close other than a matching OK (Close button, window chrome, or mismatched
            // passwords) leaves passwordOk false, so encryption is switched off rather than left
            // on without a confirmed key.
            if(data.IsCloudEncrypted && !passwordOk)
            {
                data.IsCloudEncrypted = false;
            }
        }

        private void LoadDesktop_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.DefaultExt = ".txt";
            openFileDialog.Filter = "Text Files (*.txt)|*.txt|All Files (*.*)|*.*";
            if (openFileDialog.ShowDialog() == true)
            {
                string text = MAMPCore.Utility.FileManager.LoadTextFromFile(openFileDialog.FileName);
                // Length is counted in characters as read, so a 15- or 33-character file is
                // rejected and both boxes keep their current values.
                if (text.Length < 16 || text.Length > 32)
                {
                    MessageBox.Show("Text lenght must be beween 16 and 32 characters.","Load file", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                datax.FirstCode = text;
                datax.SecondCode = text;
                // OK_Click reads these password boxes, not FirstCode/SecondCode, so both boxes
                // must be set as well as the model fields.
                tbFirstKey.Password = text;
                tbSecondKey.Password = text;
            }
        }
        private string GetEncryptionFileName()
        {
            // The current date-time string is appended so each saved key file carries its save
            // time in the name.
            string filename = "MAMP Cloud Encryption Key " + MAMPCore.Utility.FileManager.GetCurrentDateTimeStringFileName();
            var desktoplaction = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), filename + ".txt");
            return desktoplaction;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (tbFirstKey.Password == tbSecondKey.Password)
            {
                // The key is kept in its converted form; the desktop copy below is converted back
                // with basicconverttodec before writing.
                datax.dataMAMP.CloudEncryptionKey = MAMPCore.Utility.Conversions.basicconverttoenc(tbFirstKey.Password);
                passwordOk = true;
                if(datax.dataMAMP.IsCloudKeyOnDesktop)
                {
                    FileManager.SaveTextToFile(GetEncryptionFileName(), MAMPCore.Utility.Conversions.basicconverttodec(datax.dataMAMP.CloudEncryptionKey), null);
                }
            }
            else
            {
                MessageBox.Show("Passwords need to match!");
            }
            // The window closes whether or not the passwords matched, so a mismatch ends the
            // dialog with passwordOk still false.
            this.Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
