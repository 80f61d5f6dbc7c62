using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EDIX.Tests
{
	/// <summary>
	/// Each test works in a folder of its own holding a copy of the samples.
	/// </summary>
	public class EDIXTests : IDisposable
	{
		private string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		private string oldFolder = Environment.CurrentDirectory;

		public EDIXTests()
		{
			Directory.CreateDirectory(folder);
			foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "samples")))
			{
				File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
			}
			// The current directory is process-wide, so tests must not run in parallel; relative
			// names in the tests resolve to this folder.
			Environment.CurrentDirectory = folder;
		}

		public void Dispose()
		{
			// Restore the old directory first, because Windows will not delete a folder that is
			// the process's current directory.
			Environment.CurrentDirectory = oldFolder;
			Directory.Delete(folder, true);
		}

		/// <summary>
		/// Runs EDIX.exe's Main as the program does and returns what it writes to the console.
		/// </summary>
		private static string Edix(params string[] args)
		{
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				Assembly.Load("EDIX").GetType("EDIX.EDIX_CONSOLE").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
			}
			finally
			{
				// Restored in finally, so a throwing Main does not leave later output captured.
				Console.SetOut(console);
			}
			return output.ToString();
		}

		private static string Text(string xmlFile, string xpath)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(xmlFile);
			return doc.SelectSingleNode(xpath).InnerText;
		}

		[Fact]
		public void UsageForNoHelpUnknownOrMissingValue()
		{
			Assert.Contains("USAGE:", Edix());
			Assert.Contains("USAGE:", Edix("-?"));
			string unknown = Edix("-x");
			Assert.Contains("Error: Unrecognized argument '-x'", unknown);
			Assert.Contains("USAGE:", unknown);
			Assert.Contains("USAGE:", Edix("-f", "orders.edi", "-o"));
			Assert.Empty(Directory.GetFiles(folder, "*.xml"));
		}

		[Fact]
		public void VerboseWritesEachMessageXml()
		{
			string output = Edix("-f", "orders.edi", "-v");
			Assert.Contains("<UNH01>ORD001</UNH01>", output);
			Assert.Contains("<UNH01>ORD002</UNH01>", output);
			// Carriage returns are dropped so that only the indentation is compared.
			Assert.Contains("<NAD02>\n      <NAD0201>5412345000013</NAD0201>\n      <NAD0203>9</NAD0203>\n    </NAD02>", output.Replace("\r", ""));
			Assert.Contains("<FTX04>Deliver to gate 3: north side</FTX04>", output);
		}

		[Fact]
		public void SaveNumbersFilesWithoutOverwriting()
		{
			Edix("-f", "orders.edi", "-s");
			// orders.edi holds two messages, so the first run writes EDI_1 and EDI_2 and the
			// second, rather than overwriting, writes EDI_3 and EDI_4.
			Edix("-f", "orders.edi", "-s");
			Assert.Equal("ORD001", Text("EDI_1.xml", "/EDIFACT/UNH/UNH01"));
			Assert.Equal("ORD002", Text("EDI_4.xml", "/EDIFACT/UNH/UNH01"));
			Assert.Equal("IC0001", Text("EDI_4.xml", "/EDIFACT/UNB/UNB05"));
			Edix("-f", "orders.edi", "-s", "-o", "out");
			Assert.True(File.Exists("out_EDI.xml"));
		}

		[Fact]
		public void TransformWritesOneFilePerMessage()
		{
			Edix("-f", "orders.edi", "-t", "order.xslt", "-o", "result%MR%.xml");
			Assert.Equal("PO-1001", Text("resultORD001.xml", "/Order/Number"));
			Assert.Equal("5412345000020", Text("resultORD002.xml", "/Order/Buyer"));
			Edix("-f", "orders.edi", "-t", "order.xslt");
			// With no -o, the name is the input name plus the message's position: orders.edi2.xml.
			Assert.Equal("PO-1002", Text("orders.edi2.xml", "/Order/Number"));
		}

		[Fact]
		public void SaveAndTransformKeepTheirOwnFiles()
		{
			Edix("-f", "orders.edi", "-s", "-t", "order.xslt", "-o", "out.xml");
			Assert.Equal("ORD002", Text("out_EDI.xml", "/EDIFACT/UNH/UNH01"));
			Assert.Equal("PO-1002", Text("out.xml", "/Order/Number"));
		}

		[Fact]
		public void UnaSetsOtherSeparatorsAndRelease()
		{
			// UNA sets ';' for components, '*' for elements and '!' as the release character. So
			// "50!*2!;3!~ off" reads as one component, "50*2;3~ off", and ";x" starts a second.
			File.WriteAllText("other.edi", "UNA;*,! ~\r\nUNB*UNOC;3*A*B~UNH*M1*INVOIC;D~FTX*AAI***50!*2!;3!~ off;x~UNT*3*M1~UNZ*1~");
			EDIFACT.EDIMessage message = new EDIFACT.EDIMessage("other.edi");
			XmlDocument doc = message.SerializeToXml()[0];
			Assert.Equal("INVOIC", message.MsgProperties.msgType[0]);
			Assert.Equal("50*2;3~ off", doc.SelectSingleNode("/EDIFACT/FTX/FTX04/FTX0401").InnerText);
			Assert.Equal("x", doc.SelectSingleNode("/EDIFACT/FTX/FTX04/FTX0402").InnerText);
			Assert.Equal(4, doc.DocumentElement.ChildNodes.Count);
		}

		[Fact]
		public void CheckExtAndCounterMacro()
		{
			string name = "orders.edi%I%";
			EDIFACT.FileUtility.CheckExt(ref name);
			Assert.Equal("orders.edi%I%.xml", name);
			name = "out.txt";
			EDIFACT.FileUtility.CheckExt(ref name);
			Assert.Equal("out.txt", name);
			// M_1.xml already exists, so the counter skips it and the two messages land in M_2 and
			// M_3.
			File.WriteAllText("M_1.xml", "");
			new EDIFACT.EDIMessage("orders.edi").SerializeToFile("M_%I%.xml");
			Assert.Equal("ORD001", Text("M_2.xml", "/EDIFACT/UNH/UNH01"));
			Assert.Equal("ORD002", Text("M_3.xml", "/EDIFACT/UNH/UNH01"));
		}

		[Fact]
		public void NoInterchangeThrowsArgumentException()
		{
			File.WriteAllText("bad.edi", "hello");
			Assert.Contains("bad.edi", Assert.Throws<ArgumentException>(() => new EDIFACT.EDIMessage("bad.edi")).Message);
		}

		[Fact]
		public void WindowConvertShowsOneTabPerMessage()
		{
			WINEDIX.frmMain form = new WINEDIX.frmMain();
			Type type = typeof(WINEDIX.frmMain);
			TextBox ediFilename = (TextBox)type.GetField("txtEdiFilename", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
			MethodInfo convert = type.GetMethod("btnConvert_Click", BindingFlags.NonPublic | BindingFlags.Instance);
			// A message box is closed as soon as it opens, and its title kept.
			string titles = "";
			// A Windows Forms timer ticks through the message loop that a modal message box runs,
			// so it can close that box.
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach (Form open in Application.OpenForms)
				{
					if (open != form)
					{
						titles += open.Text + ";";
						open.Close();
						// Only one box closes per tick.
						break;
					}
				}
			};
			timer.Start();
			// The second message's reference number is no file name, so this convert stops midway.
			File.WriteAllText("slash.edi", File.ReadAllText("orders.edi").Replace("ORD002", "ORD/2"));
			ediFilename.Text = Path.Combine(folder, "slash.edi");
			convert.Invoke(form, new object[] { null, EventArgs.Empty });
			ediFilename.Text = Path.Combine(folder, "orders.edi");
			convert.Invoke(form, new object[] { null, EventArgs.Empty });
			TabControl tabs = (TabControl)type.GetField("tabControl1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
			// The tabs left by the failed convert do not remain.
			Assert.Equal(2, tabs.TabPages.Count);
			Assert.Equal("ORD001.xml", tabs.TabPages[0].Text);
			Assert.Contains("<UNH01>ORD001</UNH01>", tabs.TabPages[0].Controls[0].Text);
			Assert.Contains("<UNH01>ORD002</UNH01>", tabs.TabPages[1].Controls[0].Text);
			ediFilename.Text = Path.Combine(folder, "slash.edi");
			convert.Invoke(form, new object[] { null, EventArgs.Empty });
			// Stop the timer before checking, so no later box is counted.
			timer.Dispose();
			// There is one title for each failed convert.
			Assert.Equal("Invalid File;Invalid File;", titles);
			form.Dispose();
		}
	}
}
