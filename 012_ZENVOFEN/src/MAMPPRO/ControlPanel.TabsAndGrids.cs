/*
 * Part of the control panel window: it keeps seven toggle buttons in step with a tab control, and
 * records the virtual host selected in a grid into static fields shared through WindowBase. It
 * sizes the filler grids below the hosts and aliases grids. The CheckVisuals methods zero a height
 * field, call a recursive visual-tree walk that adds every DataGridRow's ActualHeight into that
 * field, then add the column header height and set the filler panel's height. Selecting a host
 * queues the alias measurement at idle priority so it reads the grid after layout. Two buttons
 * open a bug page and a local database admin page.
 */
namespace MAMPPRO
{
    using System;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;

    using MAMPCore.Model;
    using MAMPCore.Messages;
    using MAMPCore.Settings;
    using MAMPCore.Controller;
    using MAMPPRO.Model;
    using MAMPPRO.Errors;
    using MAMPCore.Events;
    using MAMPCore.Misc;
    using MAMPCore.Interfaces;

    using System.Threading;

    /// <summary>
    /// Interaction logic for ControlPanel.xaml
    /// </summary>
    public partial class ControlPanel : WindowBase
    {
        /// <summary>
        /// Maps the clicked toggle button's name to a tab index (tab1 is index 0 through tab7 is
        /// index 6) and unchecks the other six buttons so only one looks active; the clicked button
        /// keeps whatever state its own toggle gave it. A sender that is not a ToggleButton throws
        /// on the cast, and any other name changes nothing.
        /// </summary>
        void TabControl_ControlPanel_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton b = (ToggleButton)sender;
            
            if (b.Name == "tab1")
            {
                this.tabControl.SelectedIndex = 0;                
                this.tab2.IsChecked = false;
                this.tab3.IsChecked = false;
                this.tab4.IsChecked = false;
                this.tab5.IsChecked = false;
                this.tab6.IsChecked = false;
                this.tab7.IsChecked = false;
            }

            if (b.Name == "tab2")
            {
                this.tabControl.SelectedIndex = 1;                
                this.tab1.IsChecked = false;
                this.tab3.IsChecked = false;
                this.tab4.IsChecked = false;
                this.tab5.IsChecked = false;
                this.tab6.IsChecked = false;
                this.tab7.IsChecked = false;
            }

            if (b.Name == "tab3")
            {
                this.tabControl.SelectedIndex = 2;                
                this.tab1.IsChecked = false;
                this.tab2.IsChecked = false;
                this.tab4.IsChecked = false;
                this.tab5.IsChecked = false;
                this.tab6.IsChecked = false;
                this.tab7.IsChecked = false;
            }

            if (b.Name == "tab4")
            {
                this.tabControl.SelectedIndex = 3;                
                this.tab1.IsChecked = false;
                this.tab2.IsChecked = false;
                this.tab3.IsChecked = false;
                this.tab5.IsChecked = false;
                this.tab6.IsChecked = false;
                this.tab7.IsChecked = false;
            }

            if (b.Name == "tab5")
            {
                this.tabControl.SelectedIndex = 4;                
                this.tab1.IsChecked = false;
                this.tab2.IsChecked = false;
                this.tab3.IsChecked = false;
                this.tab4.IsChecked = false;
                this.tab6.IsChecked = false;
                this.tab7.IsChecked = false;
            }

            if (b.Name == "tab6")
            {
                this.tabControl.SelectedIndex = 5;                
                this.tab1.IsChecked = false;
                this.tab2.IsChecked = false;
                this.tab3.IsChecked = false;
                this.tab4.IsChecked = false;
                this.tab5.IsChecked = false;
                this.tab7.IsChecked = false;
            }

            if (b.Name == "tab7")
            {
                this.tabControl.SelectedIndex = 6;                
                this.tab1.IsChecked = false;
                this.tab2.IsChecked = false;
                this.tab3.IsChecked = false;
                this.tab4.IsChecked = false;
                this.tab5.IsChecked = false;
                this.tab6.IsChecked = false;                
            }
        }
        
        /// <summary>
        /// With no webserver object yet this reports false instead of dereferencing null; otherwise
        /// it asks the webserver itself.
        /// </summary>
        private bool IsRunningWebserver()
        {
            if (this.webserver == null)
            {
                return false;
            }

            return this.webserver.IsRunning();
        }

        void Validation_Error(object sender, ValidationErrorEventArgs e)
        {
        }

        /// <summary>
        /// A background task yields saveddata after a short sleep, and the continuation runs on the
        /// captured synchronization context, so it must be called from the UI thread for the brush
        /// and effect assignments to be allowed. True gives the plain apply-button background with
        /// no effect; false gives the other brush plus a black drop shadow below the button
        /// (direction 270, depth 4, 30 percent opacity).
        /// </summary>
        private void CheckDataContextChangesAndUpadteSaveUI()
        {
            bool saveddata = true;

            var task = System.Threading.Tasks.Task.Factory.StartNew<bool>(() =>
            {
                // simulate slow data context changes and delay here
                System.Threading.Thread.Sleep(10);

                return saveddata;                
            });
            task.ContinueWith(t =>
            {
                if (t.Result == true)
                {
                    this.ApplyBtnBorder.Background = (System.Windows.Media.Brush)this.FindResource("ApplyBtnBorderNoDatachanged");
                    this.ApplyBtnBorder.Effect = null;
                }
                else
                {
                    this.ApplyBtnBorder.Background = (System.Windows.Media.Brush)this.FindResource("ApplyBtnBorder");
                    Effect effect = new DropShadowEffect
                    {
                        Color = new Color { A = 255, R = 0, G = 0, B = 0, ScA = 1, ScR = 0, ScG = 0, ScB = 0 },
                        Direction = 270,
                        ShadowDepth = 4,
                        Opacity = 0.30
                    };
                    this.ApplyBtnBorder.Effect = effect;
                }
            }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void hostsListDNS_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
                
        /// <summary>
        /// Stores the selected VirtualHosts row and its servername in static WindowBase fields so
        /// other windows can read the current host. A null selection, such as when the grid is
        /// cleared, leaves the previous values in place.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            DataGrid selectedGrid = (DataGrid)sender;
            VirtualHosts v;            
            try
            {
                v = (VirtualHosts)selectedGrid.SelectedItem;
                if (v != null)
                {
                    WindowBase.selectedServerName = v.servername;
                    WindowBase.selectedVirtualHostData = (VirtualHosts)v;

                    // The short task and the UI-context continuation defer the alias check until
                    // after this handler returns. The Dispatcher.Invoke at ApplicationIdle then
                    // waits until higher-priority dispatcher work, including layout, has run, so
                    // row heights are measured after the aliases grid has re-rendered.
                    System.Threading.Tasks.Task t = System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        // simulate slow data context changes and delay here
                        System.Threading.Thread.Sleep(1);
                    });
                    t.ContinueWith((continuation) =>
                        {
                            // sync ui control actions, here can this.Controlname be used!
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                CheckVisualsAliases();
                            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);                            
                    }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());                    
                }
            }
            catch(Exception ef)
            {
                // A failed cast of SelectedItem, or any other exception in this block, is caught
                // here and discarded, so a selection change never raises an error to the grid.
                ef.Message.ToString();
            }            
        }

        private void CheckVisuals_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            
            // The height field adds up across the walk, so it has to be zeroed before each
            // measurement; otherwise heights from earlier calls would stack.
            heightHostsRows = 0;
            this.CalculateVisualChild<DataGridRow>(this.dgHosts);


            System.Windows.Controls.Primitives.DataGridColumnHeadersPresenter columnHeader =
            this.FindVisualChild<System.Windows.Controls.Primitives.DataGridColumnHeadersPresenter>(this.dgHosts);
            
            // 20 is a fallback header height, but it is only used when a header presenter exists;
            // with no header found, the filler panel's height is left unchanged.
            double actHeight = 20;
            if (columnHeader != null)
            {
                actHeight = columnHeader.ActualHeight;

                // now calculate additionalheight so that rows do not exceed the DataGrid height in their stack layout
                if (heightHostsRows > 0)
                {
                    // Example: three rows of 22 each give 66, plus a 24 header, so the filler
                    // panel is set to 90. With no realized rows, the sum is 0 and the height is
                    // not touched.
                    this.stackDummyHosts.Height = heightHostsRows + actHeight;
                }
            }

            // The parity of the host grid's item count picks the filler grid's row style and
            // alternating background. For example, 4 items give r = 0, which selects
            // styleRowAlterStd0 with AliceBlue, and 5 items select styleRowAlterStd1 with White.
            Int32 r = this.dgHosts.Items.Count % 2;
            if (r == 0)
            {
                this.dgDummyHosts.RowStyle = this.Resources["styleRowAlterStd0"] as Style;
                this.dgDummyHosts.AlternatingRowBackground = Brushes.AliceBlue;
            }
            else
            {
                this.dgDummyHosts.RowStyle = this.Resources["styleRowAlterStd1"] as Style;
                this.dgDummyHosts.AlternatingRowBackground = Brushes.White;
            }
        }

        /// <summary>
        /// Depth-first walk over every visual child of parent. It descends only into children that
        /// are not T, so a DataGridRow's own subtree is never searched, and each row found adds its
        /// ActualHeight to heightHostsRows. The return value is whatever the last child at each
        /// level produced, so it may be null even when matches exist. Only rows that have visuals
        /// are counted, so this is not the full item count.
        /// </summary>
        public T CalculateVisualChild<T>(Visual parent) where T : Visual
        {
            T child = default(T);

            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                // set var inside the for loop to go one level further in Visual tree instead of just the for-loop
                child = v as T;
                if (child == null)
                {
                    // The recursive result overwrites child, so a match found deep in one branch
                    // can be replaced by a later sibling's result.
                    child = CalculateVisualChild<T>(v);
                }
                else
                {
                    // visual of a datagridrow (we found a row visual)
                    DataGridRow row = child as DataGridRow;
                    if (row != null)
                    {
                        // row found, add up for all visuals
                        this.heightHostsRows = this.heightHostsRows + row.ActualHeight;
                    }
                }
            }
            
            return child;
        }

        /// <summary>
        /// Same measurement as CheckVisuals_Click but for the aliases grid, using
        /// heightHostsRowsAliases and the alias filler panel and grid. It is zeroed first because
        /// CalculateVisualChildAliases only adds to it.
        /// </summary>
        private void CheckVisualsAliases()
        {

            heightHostsRowsAliases = 0;
            this.CalculateVisualChildAliases<DataGridRow>(this.lstAliases);


            System.Windows.Controls.Primitives.DataGridColumnHeadersPresenter columnHeader =
            this.FindVisualChild<System.Windows.Controls.Primitives.DataGridColumnHeadersPresenter>(this.lstAliases);

            double actHeight = 20;
            if (columnHeader != null)
            {
                actHeight = columnHeader.ActualHeight;

                // now calculate additionalheight so that rows do not exceed the DataGrid height in their stack layout
                if (heightHostsRowsAliases > 0)
                {
                    this.stackDummyAliases.Height = heightHostsRowsAliases + actHeight;
                }
            }

            Int32 r = this.lstAliases.Items.Count % 2;
            if (r == 0)
            {
                this.dgDummyAliases.RowStyle = this.Resources["styleRowAlterStd0"] as Style;
                this.dgDummyAliases.AlternatingRowBackground = Brushes.AliceBlue;
            }
            else
            {
                this.dgDummyAliases.RowStyle = this.Resources["styleRowAlterStd1"] as Style;
                this.dgDummyAliases.AlternatingRowBackground = Brushes.White;
            }
        }

        /// <summary>
        /// Mirror of CalculateVisualChild that adds row heights into heightHostsRowsAliases, so the
        /// two grids can be measured independently without sharing a total.
        /// </summary>
        public T CalculateVisualChildAliases<T>(Visual parent) where T : Visual
        {
            T child = default(T);

            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                // set var inside the for loop to go one level further in Visual tree instead of just the for-loop
                child = v as T;
                if (child == null)
                {
                    child = CalculateVisualChildAliases<T>(v);
                }
                else
                {
                    // visual of a datagridrow (we found a row visual)
                    DataGridRow row = child as DataGridRow;
                    if (row != null)
                    {
                        // row found, add up for all visuals
                        this.heightHostsRowsAliases = this.heightHostsRowsAliases + row.ActualHeight;
                    }
                }
            }

            return child;
        }
        
        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {            
            var element = (FrameworkElement)e.NewFocus;
        }

        private void btnBugBase_Click(object sender, RoutedEventArgs e)
        {
            this.OpenDocumentOnSystem("https://www.product.example/bugbase/windows");
        }

        private void dgHosts_LayoutUpdated(object sender, EventArgs e)
        {
            
        }

        private void btnPMA_Click(object sender, RoutedEventArgs e)
        {
            string apacheport = ":" + this.data.apacheport.ToString();
            string phpmyadmin = "/phpMyAdmin/";
            if (!phpmyadmin.StartsWith("/")) phpmyadmin = "/" + phpmyadmin;
            string url = "http://localhost" + apacheport + phpmyadmin;
            url = Settings.StartPageUpdateUrl(url);
            ct.Add2Log("I", "Opening start page:" + url);
            this.OpenDocumentOnSystem(url);
        }

    }

}
