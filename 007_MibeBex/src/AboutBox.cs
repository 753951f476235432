/*
 * A small fixed-size About dialog showing the application name, a "powered by" line, a clickable
 * web link and an OK button. The designer code lays out four rows in the middle column of a table.
 * The constructor then replaces the designer placeholder texts with localized resource strings.
 * Clicking the link starts the shell on a URL, and any failure there is logged and reported in a
 * message box rather than thrown.
 */
using MAMPCore.Utility;
using MibeBex.Properties;

using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace MibeBex
{
    public class AboutBox : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private Button btnOk;
        private Label lblAppName;
        private Label lblPoweredby;
        private LinkLabel linkLabel1;

        public AboutBox()
        {
            // This must run first: it creates the controls that the following lines write to, and
            // it sets placeholder texts that they overwrite.
            InitializeComponent();
            this.Text = Resources.About_Title;
            lblAppName.Text = Resources.SysTray_MAMPPROsystray;
            lblPoweredby.Text = Resources.About_poweredby+" BRIDATIA GmbH";
            btnOk.Text = Resources.MAMP_OK;
            linkLabel1.Text = "www.vendor.example";            
            // Wired to Click rather than LinkClicked, so a click anywhere on the label opens the
            // page, not just on the link text.
            linkLabel1.Click += new System.EventHandler(this.linkLabel1_Click);
        }
        /// <summary>
        /// The page string is passed as the file name to start, so a URL goes to the system's
        /// handler for it. Any exception from starting is logged with its inner messages and shown
        /// to the user, and the dialog stays open.
        /// </summary>
        protected void OpenDocumentOnSystem(string page, string param)
        {
            try
            {
                string filename = page;
                string arguments = param;
                var p = new ProcessStartInfo(filename, arguments);
                Process.Start(p);
            }
            catch (Exception ex)
            {
                SimpleLogger.Add2LogDirectly("Error could not open page.");
                SimpleLogger.Add2LogDirectly("Error:" + FileManager.GetAllMessagesFromExceptionAndInnerException(ex));
                MessageBox.Show(Resources.WindowBase_Couldnotopen + page, Resources.WindowBase_CouldnotopenTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }
        
        private void linkLabel1_Click(object sender, EventArgs e)
        {
            OpenDocumentOnSystem("http://www.vendor.example", null);
        }

        /// <summary>
        /// With ControlBox set to false the dialog has no title-bar close button, so this OK
        /// handler is the visible way to close it.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void label2_Click(object sender, EventArgs e)
        {

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.lblAppName = new System.Windows.Forms.Label();
            this.lblPoweredby = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.lblPoweredby, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.btnOk, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.linkLabel1, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.lblAppName, 1, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(12, 12);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 59.21053F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 40.78947F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 34F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(285, 123);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // lblAppName
            // 
            this.lblAppName.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblAppName.AutoSize = true;
            this.lblAppName.Location = new System.Drawing.Point(105, 10);
            this.lblAppName.Name = "lblAppName";
            this.lblAppName.Size = new System.Drawing.Size(63, 13);
            this.lblAppName.TabIndex = 2;
            this.lblAppName.Text = "BRIDATIA Tray";
            this.lblAppName.Click += new System.EventHandler(this.label2_Click);
            // 
            // lblPoweredby
            // 
            this.lblPoweredby.AutoSize = true;
            this.lblPoweredby.Location = new System.Drawing.Point(105, 33);
            this.lblPoweredby.Name = "lblPoweredby";
            this.lblPoweredby.Size = new System.Drawing.Size(35, 13);
            this.lblPoweredby.TabIndex = 3;
            this.lblPoweredby.Text = "label1";
            // 
            // btnOk
            // 
            this.btnOk.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnOk.Location = new System.Drawing.Point(105, 95);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 0;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.button1_Click);
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new System.Drawing.Point(105, 56);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(55, 13);
            this.linkLabel1.TabIndex = 4;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "linkLabel1";
            // 
            // AboutBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(314, 150);
            this.ControlBox = false;
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.Name = "AboutBox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "About";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
