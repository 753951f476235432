/*
 * Keeps a ControlPanel window on a visible screen when displays change. InitializeSource hooks
 * WndProc into the window's message loop. On each WM_DISPLAYCHANGE, WndProc tests the window's
 * top-left corner against every screen's working area, and if it lies on none,
 * SetDefaultWindowPosition moves the window to the primary screen's origin. InitializeSource needs
 * the window to already have an HwndSource, since the cast result is used unchecked.
 */
using ZENVOFEN.Views;
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace MAMPPRO.Helper
{
    public class WndProcHelper
    {
        private ControlPanel wnd;
        public WndProcHelper(ControlPanel wnd)
        {
            this.wnd = wnd;
        }
		
		/// <summary>
		/// Only the top-left corner, truncated to int, is tested, and width and height go unused.
		/// Edges are inclusive: for a screen at X 0 with Width 1920, Left 1920 passes and 1921
		/// fails.
		/// </summary>
		public bool CheckScreenBoundries(double dblTop, double dblLeft, double dblWidth, double dblHeight) {
            Screen[] scrns = Screen.AllScreens;
            // GetUpperBound(0) is the last index, hence the <= loop bound.
            int intCount = scrns.GetUpperBound(0);

            bool IsInBoundries = false;

            for (Int32 i = 0; i <= intCount; i++)
            {
                var area = scrns[i].WorkingArea;
                if ((int)dblLeft >= area.X && (int)dblLeft <= area.X + area.Width
                    && (int)dblTop >= area.Y && (int)dblTop <= area.Y + area.Height)
                    IsInBoundries = true;
            }

            return IsInBoundries;
        }

        public void InitializeSource()
        {
            HwndSource source = PresentationSource.FromVisual(wnd) as HwndSource;
            source.AddHook(WndProc);
        }

        /// <summary>
        /// Returns zero and never sets handled, so every message still reaches normal processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            int WM_DISPLAYCHANGE = 0x007e;     // From Winuser.h

            if(msg == WM_DISPLAYCHANGE)
            {
                if (CheckScreenBoundries(wnd.Top, wnd.Left, wnd.Width, wnd.Height))
                {

                }
                else
                {
                    SetDefaultWindowPosition();
                }
            }

            return IntPtr.Zero;
        }

        private void SetDefaultWindowPosition()
        {
            Screen[] scrns = Screen.AllScreens;
            int intCount = scrns.GetUpperBound(0);

            bool IsInBoundries = false;

            for (Int32 i = 0; i <= intCount; i++)
            {
                if (scrns[i].Primary)
                {
                    IsInBoundries = true;
                    // Restores a maximized or minimized window so the new Top and Left take effect
                    // on a normal window.
                    wnd.WindowState = System.Windows.WindowState.Normal;
                    wnd.Top = scrns[i].WorkingArea.Y;
                    wnd.Left = scrns[i].WorkingArea.X;
                }
            }

            // Falls back to coordinates 0,0 when no screen reports itself as primary.
            if (!IsInBoundries)
            {
                wnd.WindowState = System.Windows.WindowState.Normal;
                wnd.Top = 0;
                wnd.Left = 0;
            }
        }
    }
}
