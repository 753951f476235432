/*
 * Handles the start/stop button and paints the status lights. StartOrStopServers starts everything
 * only when the Apache service check, the web server check and the MySQL service check all report
 * inactive. If any one of them is active, it instead passes the current MySQL port and data
 * folder, the web server, the rights callback and the stored settings to TerminateActiveServers.
 * SwitchStatusLights and TextSetter set WPF control properties directly, so they must be called on
 * the window's thread.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.ServiceProcess;

using MAMPPRO.Model;

using MAMPCore;
using MAMPCore.Utility;
using MAMPCore.Model;

namespace MAMPPRO
{
    public partial class ControlPanel : WindowBase
    {
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            //Needed for Start/Stop Button Click
            StartOrStopServers();
        }

        #region Start/Stop Servers Switch - Right Bottom Button
        /// <summary>
        /// Starts all servers when none is running, otherwise terminates the active ones.
        /// </summary>
        private void StartOrStopServers()
        {
            // All three checks must be false to start. A running MySQL service alone is enough to
            // take the terminate branch.
            if
                (
                (!ServiceHelper.IsServiceActive(Constants.apacheservicename))
                && (!IsRunningWebserver())
                && (!ServiceHelper.IsServiceActive(Constants.mysqlservicename))
                )
            {
                //all are stopped
                StartApps();
            }
            else
            {
                // A null webserver is only recorded. TerminateActiveServers is still called and
                // receives the null value.
                if (webserver == null)
                {
                    ct.Add2Log("E", "Error - Web Server is null in ControlPanel.");
                }

                //any is active - ask to kill
                //MAMPMySQLDataDir can be on non-standard location
                TerminateActiveServers(null, MAMPMySQLPort, MAMPMySQLDataDir, webserver, ChangeAccessRightsForFilesAndFoldersForServiceUser, false,
                    Conversions.basicconverttodec(data.mysqlpassword), data.mysqlport, data.IsSMTPEnabled);
            }
        }
        #endregion

        #region Status Lights

        /// <summary>
        /// Each service has two lights. When activity is true, the first image turns gray and the
        /// second green; when it is false, the first turns red and the second gray. An app value
        /// that matches none of the constants changes nothing. The images load from relative pack
        /// URIs in the MAMPPRO assembly's Media folder.
        /// </summary>
        private void SwitchStatusLights(string app, bool activity)
        {
            if (activity)
            {
                if (app == Constants.PROC_APACHE)
                {
                    BitmapImage light = new BitmapImage(new Uri("/MAMPPRO;component/Media/light_gray.png", UriKind.Relative));
                    img1Apache.Source = light;

                    BitmapImage light2 = new BitmapImage(new Uri("/MAMPPRO;component/Media/light_green.png", UriKind.Relative));
                    img2Apache.Source = light2;
                }
                else if (app == Constants.PROC_MYSQL)
                {
                    BitmapImage light = new BitmapImage(new Uri("/MAMPPRO;component/Media/light_gray.png", UriKind.Relative));
                    img1MySQL.Source = light;

                    BitmapImage light2 = new BitmapImage(new Uri("/MAMPPRO;component/Media/light_green.png", UriKind.Relative));
                    img2MySQL.Source = light2;
                }
                else if (app == Constants.PROC_MAMPPROService)
                {
                    // The PROC_MAMPPROService constant drives the DynDNS pair of lights.
                    BitmapImage light = new BitmapImage(new Uri("/MAMPPRO;component/Media/light_gray.png", UriKind.Relative));
                    img1DynDNS.Source = light;

                    BitmapImage light2 = new BitmapImage(new Uri("/MAMPPRO;component/Media/light_green.png", UriKind.Relative));
                    img2DynDNS.Source = light2;
                }
                else if (app == Constants.PROC_emailrelay)
                {
                    BitmapImage light = new BitmapImage(new Uri("/MAMPPRO;component/Media/light_gray.png", UriKind.Relative));

                    BitmapImage light2 = new BitmapImage(new Uri("/MAMPPRO;component/Media/light_green.png", UriKind.Relative));
                }
            }
            else
            {
                if (app == Constants.PROC_APACHE)
                {
                    BitmapImage light = new BitmapImage(new Uri("/MAMPPRO;component/Media/light_red.png", UriKind.Relative));
                    img1Apache.Source = light;

                    BitmapImage light2 = new BitmapImage(new Uri("/MAMPPRO;component/Media/light_gray.png", UriKind.Relative));
                    img2Apache.Source = light2;
                }
                else if (app == Constants.PROC_MYSQL)
                {
                    BitmapImage light = new BitmapImage(new Uri("/MAMPPRO;component/Media/light_red.png", UriKind.Relative));
                    img1MySQL.Source = light;

                    BitmapImage light2 = new BitmapImage(new Uri("/MAMPPRO;component/Media/light_gray.png", UriKind.Relative));
                    img2MySQL.Source = light2;
                }
                else if (app == Constants.PROC_MAMPPROService)
                {
                    BitmapImage light = new BitmapImage(new Uri("/MAMPPRO;component/Media/light_red.png", UriKind.Relative));
                    img1DynDNS.Source = light;

                    BitmapImage light2 = new BitmapImage(new Uri("/MAMPPRO;component/Media/light_gray.png", UriKind.Relative));
                    img2DynDNS.Source = light2;
                }
                else if (app == Constants.PROC_emailrelay)
                {
                    BitmapImage light = new BitmapImage(new Uri("/MAMPPRO;component/Media/light_red.png", UriKind.Relative));

                    BitmapImage light2 = new BitmapImage(new Uri("/MAMPPRO;component/Media/light_gray.png", UriKind.Relative));
                }
            }
        }

        #endregion

        /// <summary>
        /// Sets the text of any TextBlock passed in; tb must not be null.
        /// </summary>
        protected void TextSetter(TextBlock tb, string text)
        {
            tb.Text = text;
        }
    }
}
