/*
 * Console entry point that reads an EDI message from the -f path and then, depending on switches,
 * echoes it to the console, saves it as standard XML, and/or applies an XSLT transform into an
 * output file. Arguments are first collected into local flags and paths, and the message work
 * starts only after the whole list is parsed, so switch order does not matter. A help switch, an
 * unknown dash switch, or a missing value after -f, -t or -o prints usage and ends the program
 * without processing. Arguments without a leading dash are ignored.
 */
using System;
using System.Reflection;


namespace EDIX
{
	class EDIX_CONSOLE
	{
		[STAThread]
		static void Main(string[] args)
		{
			string ediFile = "";
			string xsltFile = "";
			string outputFile="";
			
			bool isDisplayOutput=false;
			bool isStdXmlFile = false;
			bool isxslt = false;

			if (args.Length == 0)
			{
				DisplayUsage();
				return;
			}
					
				for (int i = 0; i < args.Length; i++)
				{
					string s = args[i];

					if (s.Equals("-v"))
					{
						isDisplayOutput = true;
					}
					else if (s.Equals("-s"))
					{
						isStdXmlFile = true;
					}
					else if (string.Compare(s, "-f") == 0)
					{
						// Value switches consume the next argument by advancing i, e.g. "-f a.edi
						// -v" sets ediFile to "a.edi" and the loop then reads "-v".
						if (args.Length > i + 1)
						{
							i++;
							ediFile = args[i];						
						}
						else
						{
							DisplayUsage();
							return;
						}
					}
					else if (string.Compare(s, "-t") == 0)
					{
						if (args.Length > i + 1)
						{
							i++;
							xsltFile = args[i];
							isxslt = true;
						}
						else
						{
							DisplayUsage();
							return;
						}
					}
					else if (string.Compare(s, "-o") == 0)
					{
						if (args.Length > i + 1)
						{
							i++;
							outputFile = args[i];						
						}
						else
						{
							DisplayUsage();
							return;
						}
					}					
					else
					{
						// Help switches are checked before the generic dash test so they show
						// usage without an error line.
						if (s.Equals("-?") || s.Equals("/?") || s.Equals("-h") || s.Equals("-help"))
						{
							DisplayUsage();
							return;
						}
						else if (s.StartsWith("-"))
						{
							System.Console.WriteLine("Error: Unrecognized argument '{0}'", s);
							System.Console.WriteLine("");
							DisplayUsage();
							return;
						}						
					}

				}

			
			// The message is built even when -f was never given, in which case ediFile is an
			// empty string.
			EDIFACT.EDIMessage ediMessage = new EDIFACT.EDIMessage(ediFile);
			
			// Verbose is set before any serialization call below.
			if (isDisplayOutput) { ediMessage.Verbose = true;  }
			if (isDisplayOutput && !isStdXmlFile) { ediMessage.SerializeToXml(); }

			if (isStdXmlFile)
			{
				if (outputFile == "")
				{
					// Without -o, the default name keeps the %I% macro, which the usage text
					// describes as an incremental value.
					ediMessage.SerializeToFile(  "EDI_%I%.xml" );
				}
				else
				{					
					EDIFACT.FileUtility.CheckExt(ref outputFile);
					// After CheckExt, "_EDI" is inserted before the last dot, e.g. "out.xml"
					// becomes "out_EDI.xml".
					ediMessage.SerializeToFile(outputFile.Insert(outputFile.LastIndexOf("."), "_EDI"));
				}
			}

			if (isxslt)
			{
				// Serialization happens here only when the -s branch did not run.
				if (!isStdXmlFile) { ediMessage.SerializeToXml(); }
				// Without -o, the output is named after the input plus %I%, e.g. "order.edi" gives
				// "order.edi%I%" before CheckExt runs.
				if (outputFile == "") { outputFile = ediFile+"%I%"; }
				EDIFACT.FileUtility.CheckExt(ref outputFile);
				ediMessage.TransformToFile(xsltFile, outputFile);				
			} 


		}


		private static void DisplayUsage()
		{
			string exefilename = "EDIX.exe";

			// The version is read at runtime from the executing assembly's metadata.
			string versionNumber =
				Assembly.GetExecutingAssembly().GetName().Version.ToString();
			
			System.Console.WriteLine("");
			System.Console.WriteLine("{0} Version {1}\n", exefilename, versionNumber);
			System.Console.WriteLine("USAGE:\tEDIX -f ediFile -t transformFile.xslt -o saveAsFile.xml -s -v");
			System.Console.WriteLine("");
			System.Console.WriteLine("-----------------------------------------------------------------------");
			System.Console.WriteLine("\t-f the edi message to be converted into XML");
			System.Console.WriteLine("\t-t the xsl/t transformation file used to transform the edi xml.");
			System.Console.WriteLine("\t-o the output filename (see note about macros)");
			System.Console.WriteLine("\t-s saves standard edi xml message as \"name_EDI.xml\"");
			System.Console.WriteLine("\t   If no -o parameter supplied, saves with default name \"EDI_%I%.xml\"");
			System.Console.WriteLine("\t-v output is written to console");
			System.Console.WriteLine("-----------------------------------------------------------------------");
			System.Console.WriteLine("MACROS NOTE: use following macros with -o (output filename)");
			System.Console.WriteLine("\t%D%\tmacro replaced with current date");
			System.Console.WriteLine("\t%I%\tmacro replaced with incremental value");
			System.Console.WriteLine("\t%T%\tmacro replaced with current time");
			System.Console.WriteLine("\t%MR%\tmacro replaced with message reference number");
			System.Console.WriteLine("\t%MT%\tmacro replaced with message type");
			System.Console.WriteLine("\t%ID%\tmacro replaced with GUID value");
			System.Console.WriteLine(" ");
			System.Console.WriteLine("MACRO EXAMPLE:");
			System.Console.WriteLine("\tEDIX -f ediFile -t transformFile.xsl  -o Test%D%.xml -v");
			System.Console.WriteLine("\tEDIX -f ediFile -t transformFile.xslt -o Test%MR%%I%.xml -v");
			System.Console.WriteLine("");

		}



	}
}
