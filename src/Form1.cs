/*
 * Edits a webcam upload configuration in a fixed dialog of nine text boxes and stores it as an XML
 * file next to the executable. On load, Form1_Load finds the config path, reads the single
 * settings row with a DataSet and copies each attribute into its text box; fields with no matching
 * attribute keep their designer defaults. OK rejects text containing XML-special characters,
 * writes every field back as attributes of one settings element and closes, while Cancel closes
 * without writing. configfilename is set during load and used by OK, so loading must come first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Data;
using System.Runtime.InteropServices;

namespace WebcamConfig
{
    public class Form1 : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox tbCameraApp;
        private System.Windows.Forms.TextBox tbCameraWindow;
        private System.Windows.Forms.TextBox tbWatchedFolder;
        private System.Windows.Forms.TextBox tbWatchedFiles;
        private System.Windows.Forms.TextBox tbServer;
        private System.Windows.Forms.TextBox tbUser;
        private System.Windows.Forms.TextBox tbPassword;
        private System.Windows.Forms.TextBox tbDestinationPath;
        private System.Windows.Forms.TextBox tbNewRemoteFile;
        private System.Windows.Forms.Button btOK;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.MainMenu mainMenu1;

        /// <summary>
        /// Imported from coredll, the Windows CE system library, and called only on the WinCE
        /// branch of Form1_Load.
        /// </summary>
        [DllImport("coredll", EntryPoint = "GetModuleFileName")]
        static extern int GetModuleFileName(uint hModule, char[] lpFilename, uint nSize);
        private const uint MAX_PATH = 260;
        private const string APPLICATIONNAME = "WebcamConfig";
        private const string CONFIGFILENAME = "webcam.config";
        /// <summary>
        /// Full path of the config file, built in Form1_Load and written to by btOK_Click.
        /// </summary>
        private string configfilename;

        public Form1()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.tbCameraApp = new System.Windows.Forms.TextBox();
            this.tbCameraWindow = new System.Windows.Forms.TextBox();
            this.tbWatchedFolder = new System.Windows.Forms.TextBox();
            this.tbWatchedFiles = new System.Windows.Forms.TextBox();
            this.tbServer = new System.Windows.Forms.TextBox();
            this.tbUser = new System.Windows.Forms.TextBox();
            this.tbPassword = new System.Windows.Forms.TextBox();
            this.tbDestinationPath = new System.Windows.Forms.TextBox();
            this.tbNewRemoteFile = new System.Windows.Forms.TextBox();   
            this.btOK = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            //
            // label1
            //
            this.label1.Location = new System.Drawing.Point(8, 10);
            this.label1.Size = new System.Drawing.Size(112, 20);
            this.label1.Text = "Camera Application:";
            //
            // label2
            //
            this.label2.Location = new System.Drawing.Point(8, 34);
            this.label2.Size = new System.Drawing.Size(112, 20);
            this.label2.Text = "Camera Window:";
            //
            // label3
            //
            this.label3.Location = new System.Drawing.Point(8, 58);
            this.label3.Size = new System.Drawing.Size(112, 20);
            this.label3.Text = "Watched Folder:";
            //
            // label4
            //
            this.label4.Location = new System.Drawing.Point(8, 82);
            this.label4.Size = new System.Drawing.Size(112, 20);
            this.label4.Text = "Watched Files:";
            //
            // label5
            //
            this.label5.Location = new System.Drawing.Point(8, 106);
            this.label5.Size = new System.Drawing.Size(112, 20);
            this.label5.Text = "Server:";
            //
            // label6
            //
            this.label6.Location = new System.Drawing.Point(8, 130);
            this.label6.Size = new System.Drawing.Size(112, 20);
            this.label6.Text = "User:";
            //
            // label7
            //
            this.label7.Location = new System.Drawing.Point(8, 154);
            this.label7.Size = new System.Drawing.Size(112, 20);
            this.label7.Text = "Password:";
            //
            // label8
            //
            this.label8.Location = new System.Drawing.Point(8, 178);
            this.label8.Size = new System.Drawing.Size(112, 20);
            this.label8.Text = "Destination Path:";
            //
            // label9
            //
            this.label9.Location = new System.Drawing.Point(8, 202);
            this.label9.Size = new System.Drawing.Size(112, 20);
            this.label9.Text = "New Remote File:";
            //
            // tbCameraApp
            //
            this.tbCameraApp.Location = new System.Drawing.Point(120, 8);
            this.tbCameraApp.Size = new System.Drawing.Size(112, 20);
            this.tbCameraApp.Text = "Camera.exe";
            //
            // tbCameraWindow
            //
            this.tbCameraWindow.Location = new System.Drawing.Point(120, 32);
            this.tbCameraWindow.Size = new System.Drawing.Size(112, 20);
            this.tbCameraWindow.Text = "Camera";
            //
            // tbWatchedFolder
            //
            this.tbWatchedFolder.Location = new System.Drawing.Point(120, 56);
            this.tbWatchedFolder.Size = new System.Drawing.Size(112, 20);
            this.tbWatchedFolder.Text = "\\My Documents\\My Pictures";
            //
            // tbWatchedFiles
            //
            this.tbWatchedFiles.Location = new System.Drawing.Point(120, 80);
            this.tbWatchedFiles.Size = new System.Drawing.Size(112, 20);
            this.tbWatchedFiles.Text = "IMAGE_*.jpg";
            //
            // tbServer
            //
            this.tbServer.Location = new System.Drawing.Point(120, 104);
            this.tbServer.Size = new System.Drawing.Size(112, 20);
            this.tbServer.Text = "MyFtpServer";
            //
            // tbUser
            //
            this.tbUser.Location = new System.Drawing.Point(120, 128);
            this.tbUser.Size = new System.Drawing.Size(112, 20);
            this.tbUser.Text = "MyUserName";
            //
            // tbPassword
            //
            this.tbPassword.Location = new System.Drawing.Point(120, 152);
            this.tbPassword.Size = new System.Drawing.Size(112, 20);
            this.tbPassword.PasswordChar = '*';
            this.tbPassword.Text = "MyPassword";
            //
            // tbDestinationPath
            //
            this.tbDestinationPath.Location = new System.Drawing.Point(120, 176);
            this.tbDestinationPath.Size = new System.Drawing.Size(112, 20);
            this.tbDestinationPath.Text = "/webcam";
            //
            // tbNewRemoteFile
            //
            this.tbNewRemoteFile.Location = new System.Drawing.Point(120, 200);
            this.tbNewRemoteFile.Size = new System.Drawing.Size(112, 20);
            this.tbNewRemoteFile.Text = "webcamimage.jpg";
            //
            // btOK
            //
            this.btOK.Location = new System.Drawing.Point(32, 232);
            this.btOK.Text = "OK";
            this.btOK.Click += new System.EventHandler(this.btOK_Click);
            //
            // btCancel
            //
            this.btCancel.Location = new System.Drawing.Point(136, 232);
            this.btCancel.Text = "Cancel";
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            //
            // Form1
            //
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.ClientSize = new System.Drawing.Size(240, 255);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btOK);
            this.Controls.Add(this.tbNewRemoteFile);
            this.Controls.Add(this.tbDestinationPath);
            this.Controls.Add(this.tbPassword);
            this.Controls.Add(this.tbUser);
            this.Controls.Add(this.tbServer);
            this.Controls.Add(this.tbWatchedFiles);
            this.Controls.Add(this.tbWatchedFolder);
            this.Controls.Add(this.tbCameraWindow);
            this.Controls.Add(this.tbCameraApp);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.MaximizeBox = false;
            this.Menu = this.mainMenu1;

            this.Text = APPLICATIONNAME;
            this.Load += new System.EventHandler(this.Form1_Load);
        }

        static void Main()
        {
            // Blocks until Form1 closes, so closing the form ends the program.
            Application.Run(new Form1());
        }

        void Form1_Load(object sender, EventArgs e)
        {
            //Build pathname for config file
            if(Environment.OSVersion.Platform == PlatformID.WinCE)	//Built-in .NET compact framework constant
            {
                char[] path = new char[MAX_PATH];
                // Module handle 0 asks for the running executable's own path; the return value is
                // the number of characters written into the buffer.
                int length = GetModuleFileName(0, path, MAX_PATH);
                // Searches backwards from the last written character over all of them for the
                // final backslash, e.g. "\Apps\WebcamConfig.exe" gives i = 5.
                int i = Array.LastIndexOf(path, '\\', length - 1, length);
                if (i < 0)
                {
                    // With no backslash found, one is placed at index 0 so the config file lands
                    // in the root as "\webcam.config".
                    path[0] = '\\';
                    i = 0;
                }
                // Overwrites the executable name after the backslash with the 13-character config
                // name; for i = 5 it fills indexes 6 to 18.
                CONFIGFILENAME.CopyTo(0, path, i + 1, CONFIGFILENAME.Length);
                // Only the prefix plus the new name is kept, dropping leftover characters of the
                // longer executable name; for i = 5 the string has length 19.
                configfilename = new string(path, 0, i + 1 + CONFIGFILENAME.Length);
            } 
            else //Desktop version, config file in same directory as executable
                configfilename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CONFIGFILENAME);

            //Read config file
            try
            {
                DataSet dsConfig = new DataSet();
                // ReadXml turns the settings element into a "settings" table whose columns are its
                // attributes.
                dsConfig.ReadXml(configfilename);
                DataRow dr = dsConfig.Tables["settings"].Rows[0];   //Only 1 row allowed

                ReadAttr(dr, "cameraApp", tbCameraApp); 
                ReadAttr(dr, "cameraWindow", tbCameraWindow); 
                ReadAttr(dr, "watchedFolder", tbWatchedFolder); 
                ReadAttr(dr, "watchedFiles", tbWatchedFiles); 
                ReadAttr(dr, "server", tbServer);
                ReadAttr(dr, "user", tbUser); 
                ReadAttr(dr, "password", tbPassword); 
                ReadAttr(dr, "destinationPath", tbDestinationPath); 
                ReadAttr(dr, "newRemoteFile", tbNewRemoteFile); 
            }
            catch (FileNotFoundException)
            {
                //Create new config file 
                MessageBox.Show("A new webcam.config file will be created.", APPLICATIONNAME, 
                                MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
            }
            catch (Exception)
            {
                // A missing table or an empty one also ends up here; text boxes read before the
                // failure keep their loaded values and the rest keep defaults.
                MessageBox.Show("webcam.config file is faulty", APPLICATIONNAME,
                                MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
        }
        
        void ReadAttr(DataRow dr, string name, TextBox tb)
        {
            //Set textbox text, or do nothing in case attribute doesn't exist
            try
            {
                // An unknown column name makes the indexer throw and the empty catch leaves the
                // text unchanged; an empty value becomes an empty string.
                tb.Text = dr[name].ToString();
            }
            catch { }
        }

        void btOK_Click(object sender, EventArgs e)
        {
            //Check if no invalid characters (for xml configfiles) are used, 
            //otherwise cause trouble when reading datarecord back 
            foreach (Control c in this.Controls)
            {
                // Quotes, angle brackets and ampersands would break the unescaped attribute values
                // written below; apostrophes pass because values are wrapped in double quotes.
                if (c is TextBox && c.Text.IndexOfAny(new char[] {'\"', '<', '>', '&'}) >= 0)
                {
                    // Focuses the first offending box and returns before anything is written.
                    c.Focus();
                    MessageBox.Show("Wrong characters", APPLICATIONNAME, 
                                    MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                    return;
                }
            }

            //Write config file
            {
                // Creates the file if absent, which is how the new file announced on load comes to
                // exist, and otherwise replaces its contents.
                StreamWriter sw = new StreamWriter(configfilename);
                sw.WriteLine("<configuration>");
                sw.WriteLine("\t<settings");
                sw.WriteLine("\t\tcameraApp=\"{0}\"", tbCameraApp.Text);
                sw.WriteLine("\t\tcameraWindow=\"{0}\"", tbCameraWindow.Text);
                sw.WriteLine("\t\twatchedFolder=\"{0}\"", tbWatchedFolder.Text);
                sw.WriteLine("\t\twatchedFiles=\"{0}\"", tbWatchedFiles.Text);
                sw.WriteLine("\t\tserver=\"{0}\"", tbServer.Text);
                sw.WriteLine("\t\tuser=\"{0}\"", tbUser.Text);
                sw.WriteLine("\t\tpassword=\"{0}\"", tbPassword.Text);
                sw.WriteLine("\t\tdestinationPath=\"{0}\"", tbDestinationPath.Text);
                sw.WriteLine("\t\tnewRemoteFile=\"{0}\"", tbNewRemoteFile.Text);
                sw.WriteLine("\t\t/>");
                sw.WriteLine("</configuration>");
                sw.Close();
                // Closing the main form ends Application.Run and with it the program.
                this.Close();
            }
        }

        void btCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
