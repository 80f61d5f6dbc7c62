/*
 * Lets the user pick an EDI message file and, optionally, an XSL or XSLT stylesheet, then turns
 * the message into XML documents through EDIFACT.EDIMessage, either by transforming with the
 * stylesheet or by plain serialization. Each resulting document is saved under the per-user
 * application data folder, named after its message reference number, and shown in its own tab
 * inside an embedded web browser control. The browser array is the shared state: btnConvert_Click
 * rebuilds it, its index i matches the i-th tab, Save As reads it by the selected tab index, and
 * Dispose releases it and deletes the saved files.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Xml;

namespace WINEDIX
{
	public class frmMain : System.Windows.Forms.Form
    {
        /// <summary>
        /// One browser per tab page, parallel to the tabs and to the XML documents of the last
        /// conversion; it stays null until a conversion reaches the display step.
        /// </summary>
        private AxSHDocVw.AxWebBrowser[] AxWebBrowser;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem mnuFile;
		private System.Windows.Forms.MenuItem mnuFileExit;
		private System.Windows.Forms.GroupBox gbFileOptions;
		private System.Windows.Forms.TextBox txtEdiFilename;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtXslFilename;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.Button btnConvert;
		private System.Windows.Forms.Button btnOpenEdiFile;
		private System.Windows.Forms.Button btnOpenXsltFile;
		private System.Windows.Forms.MenuItem mnuFileSave;
        /// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public frmMain()
		{
			//
			// Required for Windows Form Designer support
			//
            SetStyle(ControlStyles.DoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
            InitializeComponent();

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
                if (AxWebBrowser != null)
                    foreach (AxSHDocVw.AxWebBrowser awb in AxWebBrowser) if (awb != null) awb.Dispose();

                // Removes every file in the per-user application data folder, which is where
                // btnConvert_Click writes the generated XML files.
                foreach (string s in Directory.GetFiles(Application.UserAppDataPath))
                    File.Delete(s);
                  
                if (components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmMain));
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.mnuFile = new System.Windows.Forms.MenuItem();
            this.mnuFileSave = new System.Windows.Forms.MenuItem();
            this.mnuFileExit = new System.Windows.Forms.MenuItem();
            this.gbFileOptions = new System.Windows.Forms.GroupBox();
            this.btnOpenXsltFile = new System.Windows.Forms.Button();
            this.btnOpenEdiFile = new System.Windows.Forms.Button();
            this.btnConvert = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.txtXslFilename = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtEdiFilename = new System.Windows.Forms.TextBox();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.gbFileOptions.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuFile});
            // 
            // mnuFile
            // 
            this.mnuFile.Index = 0;
            this.mnuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuFileSave,
            this.mnuFileExit});
            this.mnuFile.Text = "&File";
            // 
            // mnuFileSave
            // 
            this.mnuFileSave.Index = 0;
            this.mnuFileSave.Text = "&Save As";
            this.mnuFileSave.Click += new System.EventHandler(this.mnuFileSave_Click);
            // 
            // mnuFileExit
            // 
            this.mnuFileExit.Index = 1;
            this.mnuFileExit.Text = "E&xit";
            this.mnuFileExit.Click += new System.EventHandler(this.mnuFileExit_Click);
            // 
            // gbFileOptions
            // 
            this.gbFileOptions.Controls.Add(this.btnOpenXsltFile);
            this.gbFileOptions.Controls.Add(this.btnOpenEdiFile);
            this.gbFileOptions.Controls.Add(this.btnConvert);
            this.gbFileOptions.Controls.Add(this.label2);
            this.gbFileOptions.Controls.Add(this.txtXslFilename);
            this.gbFileOptions.Controls.Add(this.label1);
            this.gbFileOptions.Controls.Add(this.txtEdiFilename);
            this.gbFileOptions.Location = new System.Drawing.Point(8, 8);
            this.gbFileOptions.Name = "gbFileOptions";
            this.gbFileOptions.Size = new System.Drawing.Size(760, 72);
            this.gbFileOptions.TabIndex = 0;
            this.gbFileOptions.TabStop = false;
            this.gbFileOptions.Text = "Options";
            // 
            // btnOpenXsltFile
            // 
            this.btnOpenXsltFile.Location = new System.Drawing.Point(464, 40);
            this.btnOpenXsltFile.Name = "btnOpenXsltFile";
            this.btnOpenXsltFile.Size = new System.Drawing.Size(24, 23);
            this.btnOpenXsltFile.TabIndex = 6;
            this.btnOpenXsltFile.Text = "...";
            this.btnOpenXsltFile.Click += new System.EventHandler(this.btnOpenXsltFile_Click);
            // 
            // btnOpenEdiFile
            // 
            this.btnOpenEdiFile.Location = new System.Drawing.Point(216, 40);
            this.btnOpenEdiFile.Name = "btnOpenEdiFile";
            this.btnOpenEdiFile.Size = new System.Drawing.Size(24, 23);
            this.btnOpenEdiFile.TabIndex = 5;
            this.btnOpenEdiFile.Text = "...";
            this.btnOpenEdiFile.Click += new System.EventHandler(this.btnOpenEdiFile_Click);
            // 
            // btnConvert
            // 
            this.btnConvert.Location = new System.Drawing.Point(496, 40);
            this.btnConvert.Name = "btnConvert";
            this.btnConvert.TabIndex = 4;
            this.btnConvert.Text = "Convert";
            this.btnConvert.Click += new System.EventHandler(this.btnConvert_Click);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(248, 24);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(100, 16);
            this.label2.TabIndex = 3;
            this.label2.Text = "Xsl Filename";
            // 
            // txtXslFilename
            // 
            this.txtXslFilename.Location = new System.Drawing.Point(248, 40);
            this.txtXslFilename.Name = "txtXslFilename";
            this.txtXslFilename.Size = new System.Drawing.Size(216, 20);
            this.txtXslFilename.TabIndex = 2;
            this.txtXslFilename.Text = "";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 16);
            this.label1.TabIndex = 1;
            this.label1.Text = "EDI Filename";
            // 
            // txtEdiFilename
            // 
            this.txtEdiFilename.Location = new System.Drawing.Point(8, 40);
            this.txtEdiFilename.Name = "txtEdiFilename";
            this.txtEdiFilename.Size = new System.Drawing.Size(208, 20);
            this.txtEdiFilename.TabIndex = 0;
            this.txtEdiFilename.Text = "";
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right));
            this.tabControl1.Location = new System.Drawing.Point(8, 80);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(760, 352);
            this.tabControl1.TabIndex = 1;
            // 
            // frmMain
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(776, 433);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.gbFileOptions);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Menu = this.mainMenu1;
            this.Name = "frmMain";
            this.Text = "WINEDIX";
            this.gbFileOptions.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new frmMain());
		}

		private void mnuFileExit_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}

        /// <summary>
        /// The array slot must already exist, so the caller allocates AxWebBrowser with at least
        /// index+1 entries first; BeginInit and EndInit bracket the ActiveX setup, and
        /// ContainingControl ties the control to this form.
        /// </summary>
        private void CreateNewBrowser(int index)
        {
            AxWebBrowser[index] = new AxSHDocVw.AxWebBrowser();
            AxWebBrowser[index].BeginInit();
            AxWebBrowser[index].ContainingControl = this;
            AxWebBrowser[index].Enabled = true;
            AxWebBrowser[index].Location = new System.Drawing.Point(0, 0);
            AxWebBrowser[index].TabIndex = 0;
            AxWebBrowser[index].EndInit();
        }

		private void btnConvert_Click(object sender, System.EventArgs e)
		{
			if (File.Exists(txtEdiFilename.Text))
			{
				try
				{
                    Cursor.Current = Cursors.WaitCursor;
                    EDIFACT.EDIMessage objEDI = new EDIFACT.EDIMessage(txtEdiFilename.Text);
					XmlDocument[] objXML = null;
				
					// An empty stylesheet box means plain serialization, while a non-empty one
					// must name an existing file or the conversion stops.
					if (txtXslFilename.Text.Length > 0)
					{
						if (File.Exists(txtXslFilename.Text))
						{
							// Transform fills objXML through the ref argument, replacing the null
							// set above.
							objEDI.Transform(txtXslFilename.Text, ref objXML);
						}
						else
						{
							MessageBox.Show("XSL file could not be found at specified location. Please select a valid File.",
								"File Not Found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
							return;
						}
					}
					else
					{
						objXML = objEDI.SerializeToXml();
					}
                    // Old browsers and tabs are cleared only after new XML exists, so an exception
                    // while reading the message leaves the earlier results on screen.
                    if (AxWebBrowser != null)
                        foreach (AxSHDocVw.AxWebBrowser awb in AxWebBrowser) if (awb != null) awb.Dispose();

                    tabControl1.TabPages.Clear();
                    
                    string[] objFiles = new string[objXML.Length];
                    AxWebBrowser = new AxSHDocVw.AxWebBrowser[objXML.Length];

					for (int i = 0; i < objXML.Length; i++)
					{
						// File names come from msgRefNumber[i], so that list needs at least as
						// many entries as objXML; a reference such as A1 gives A1.xml in the data
						// folder.
						objFiles[i] = GetMessageFilePath(Application.UserAppDataPath, objEDI.MsgProperties.msgRefNumber[i] + ".xml");
						objXML[i].Save(objFiles[i]);

                        // Must precede CreateCodePage, which configures the browser created here.
                        CreateNewBrowser(i);
						tabControl1.TabPages.Add(CreateCodePage(Path.GetFileName(objFiles[i]), objFiles[i], ref AxWebBrowser[i]));

                        // Navigate takes its optional COM arguments by ref, so null placeholders
                        // are passed.
                        object flags = null, targetFrameName = null, postData = null, headers = null;
                        
                        AxWebBrowser[i].Navigate(objFiles[i], ref flags, ref targetFrameName, ref postData, ref headers);

                        Cursor.Current = Cursors.Default;
					}
					objEDI.Dispose();
					objXML = null;
				}
				catch (ArgumentException argEx)
				{
					MessageBox.Show(argEx.Message + "\r\n" + argEx.InnerException, "Invalid File",
						MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message + "\r\n" + ex.InnerException, "Error", 
						MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			else
			{
				MessageBox.Show("EDI Message could not be found at specified location. Please select a valid File.",
					"File Not Found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
		}

        /// <summary>
        /// Accepts fileName only when its resolved parent folder equals baseFolder, compared
        /// case-insensitively: with base C:\Data\ trimmed to C:\Data, X.xml gives C:\Data\X.xml and
        /// passes, while ..\X.xml resolves to C:\X.xml and a\b.xml to C:\Data\a\b.xml, and both
        /// throw.
        /// </summary>
        private static string GetMessageFilePath(string baseFolder, string fileName)
        {
            string basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            if (!string.Equals(Path.GetDirectoryName(fullPath), basePath, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Message reference number does not form a valid file name: " + fileName);
            return fullPath;
        }

        private TabPage CreateCodePage(string fileName, string fileToOpen, ref AxSHDocVw.AxWebBrowser browser)
		{
            TabPage codePage = new TabPage();
			codePage.Text = fileName;
                        
			browser.Size = new System.Drawing.Size(392, 296);
            browser.TabIndex = 1;
            // Fill docking stretches the browser over the whole tab page, overriding the size set
            // above.
            browser.Dock = DockStyle.Fill;
            
			codePage.Controls.Add(browser);

			return codePage;
		}

		private void btnOpenEdiFile_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog fileDialog = new OpenFileDialog();

			fileDialog.Title = "Select an EDI Message file";
			fileDialog.InitialDirectory = System.Environment.CurrentDirectory;             
			DialogResult objResult = fileDialog.ShowDialog();

			if (objResult == DialogResult.OK)
			{
				txtEdiFilename.Text = fileDialog.FileName;
			}
			fileDialog.Dispose();
		}

		private void btnOpenXsltFile_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog fileDialog = new OpenFileDialog();

			fileDialog.Title = "Select an XSL or XSLT file";
			fileDialog.Filter = "XSLT files (*.xslt)|*.xslt|XSL File (*.xsl)|*.xsl";    
			// FilterIndex is 1-based, so 1 preselects the .xslt filter.
			fileDialog.FilterIndex = 1;         
			fileDialog.InitialDirectory = System.Environment.CurrentDirectory;             
			DialogResult objResult = fileDialog.ShowDialog();

			if (objResult == DialogResult.OK)
			{
				txtXslFilename.Text = fileDialog.FileName;
			}
			fileDialog.Dispose();
		}

		private void mnuFileSave_Click(object sender, System.EventArgs e)
		{
            SaveDocument(tabControl1.SelectedIndex);
		}

		/// <summary>
		/// i is the selected tab index, which also indexes AxWebBrowser; ExecWB with SAVEAS brings
		/// up the browser's own Save As handling for the displayed XML, and any exception from the
		/// call is discarded.
		/// </summary>
		private void SaveDocument(int i)
		{
            // Nothing has been converted yet, so there is no browser to save from.
            if (AxWebBrowser == null) return;
            try
            {
                object obj = null;
                AxWebBrowser[i].ExecWB(SHDocVw.OLECMDID.OLECMDID_SAVEAS, SHDocVw.OLECMDEXECOPT.OLECMDEXECOPT_DODEFAULT, ref obj, ref obj);
            }
            catch (Exception)
            {
            }
		}

        private void menuItem2_Click(object sender, EventArgs e)
        {

        }
    }
}
