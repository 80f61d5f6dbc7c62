using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Xsl;

namespace EDIFACT
{
	/// <summary>
	/// The reference number (UNH element 1) and type (UNH element 2, component 1) of each
	/// message, in file order.
	/// </summary>
	public class MessageProperties
	{
		public List<string> msgRefNumber = new List<string>();
		public List<string> msgType = new List<string>();
	}

	/// <summary>
	/// An EDIFACT interchange read from a file, and the XML of each of its messages: root
	/// EDIFACT, the interchange's UNB segment, then the segments from UNH to UNT.
	/// </summary>
	public class EDIMessage : IDisposable
	{
		/// <summary>
		/// When true, every XML that SerializeToXml or TransformToFile produces is also written to
		/// the console.
		/// </summary>
		public bool Verbose = false;
		public MessageProperties MsgProperties = new MessageProperties();

		// Service characters; UNA may give others.
		private char componentSeparator = ':';
		private char elementSeparator = '+';
		private char releaseCharacter = '?';
		private char segmentTerminator = '\'';

		private string unbSegment = "";
		private List<List<string>> messageSegments = new List<List<string>>();
		private XmlDocument[] messageXml = null;

		public EDIMessage(string ediFile)
		{
			string text = File.ReadAllText(ediFile);
			if (!text.StartsWith("UNA") && !text.StartsWith("UNB"))
			{
				throw new ArgumentException("The file is no EDIFACT interchange: " + ediFile, "ediFile");
			}
			if (text.StartsWith("UNA"))
			{
				// The fifth character is reserved.
				componentSeparator = text[3];
				elementSeparator = text[4];
				releaseCharacter = text[6];
				segmentTerminator = text[8];
				text = text.Substring(9);
			}

			List<string> segments = null;
			foreach (string rawSegment in Split(text, segmentTerminator))
			{
				string segment = rawSegment.Trim('\r', '\n');
				List<string> elements = Split(segment, elementSeparator);
				if (elements[0] == "UNB")
				{
					unbSegment = segment;
				}
				else if (elements[0] == "UNH")
				{
					segments = new List<string>();
					messageSegments.Add(segments);
					MsgProperties.msgRefNumber.Add(Unescape(elements[1]));
					MsgProperties.msgType.Add(Unescape(Split(elements[2], componentSeparator)[0]));
				}
				if (segments != null)
				{
					segments.Add(segment);
				}
				if (elements[0] == "UNT")
				{
					segments = null;
				}
			}
		}

		public XmlDocument[] SerializeToXml()
		{
			messageXml = new XmlDocument[messageSegments.Count];
			for (int i = 0; i < messageXml.Length; i++)
			{
				messageXml[i] = new XmlDocument();
				XmlNode root = messageXml[i].AppendChild(messageXml[i].CreateElement("EDIFACT"));
				root.AppendChild(CreateSegment(messageXml[i], unbSegment));
				foreach (string segment in messageSegments[i])
				{
					root.AppendChild(CreateSegment(messageXml[i], segment));
				}
				if (Verbose)
				{
					messageXml[i].Save(Console.Out);
					Console.WriteLine();
				}
			}
			return messageXml;
		}

		public void SerializeToFile(string fileName)
		{
			SerializeToXml();
			for (int i = 0; i < messageXml.Length; i++)
			{
				messageXml[i].Save(ReplaceMacros(fileName, i));
			}
		}

		public void Transform(string xslFile, ref XmlDocument[] result)
		{
			XslCompiledTransform xslt = LoadTransform(xslFile);
			result = new XmlDocument[messageXml.Length];
			for (int i = 0; i < messageXml.Length; i++)
			{
				result[i] = new XmlDocument();
				using (XmlWriter writer = result[i].CreateNavigator().AppendChild())
				{
					xslt.Transform(messageXml[i], writer);
				}
			}
		}

		/// <summary>
		/// Writes each message's transform, as the stylesheet's xsl:output says, to fileName with
		/// its macros replaced for that message.
		/// </summary>
		public void TransformToFile(string xslFile, string fileName)
		{
			XslCompiledTransform xslt = LoadTransform(xslFile);
			for (int i = 0; i < messageXml.Length; i++)
			{
				using (FileStream file = File.Create(ReplaceMacros(fileName, i)))
				{
					xslt.Transform(messageXml[i], null, file);
				}
				if (Verbose)
				{
					xslt.Transform(messageXml[i], null, Console.Out);
					Console.WriteLine();
				}
			}
		}

		public void Dispose()
		{
			messageXml = null;
		}

		/// <summary>
		/// Loads the stylesheet, building the message XML first when nothing has yet.
		/// </summary>
		private XslCompiledTransform LoadTransform(string xslFile)
		{
			if (messageXml == null)
			{
				SerializeToXml();
			}
			XslCompiledTransform xslt = new XslCompiledTransform();
			xslt.Load(xslFile);
			return xslt;
		}

		/// <summary>
		/// A segment is an element named by its tag; its n-th data element is TAGnn, holding its
		/// text, or TAGnnmm for each component m. Empty ones are left out but still counted.
		/// </summary>
		private XmlNode CreateSegment(XmlDocument doc, string segment)
		{
			List<string> elements = Split(segment, elementSeparator);
			XmlNode segmentNode = doc.CreateElement(elements[0]);
			for (int n = 1; n < elements.Count; n++)
			{
				string name = elements[0] + n.ToString("00");
				List<string> components = Split(elements[n], componentSeparator);
				if (components.Count == 1)
				{
					if (elements[n].Length > 0)
					{
						segmentNode.AppendChild(doc.CreateElement(name)).InnerText = Unescape(elements[n]);
					}
					continue;
				}
				XmlNode elementNode = doc.CreateElement(name);
				for (int m = 0; m < components.Count; m++)
				{
					if (components[m].Length > 0)
					{
						elementNode.AppendChild(doc.CreateElement(name + (m + 1).ToString("00"))).InnerText = Unescape(components[m]);
					}
				}
				if (elementNode.HasChildNodes)
				{
					segmentNode.AppendChild(elementNode);
				}
			}
			return segmentNode;
		}

		/// <summary>
		/// Splits text on each separator that the release character does not precede; the
		/// release characters stay for the next split.
		/// </summary>
		private List<string> Split(string text, char separator)
		{
			List<string> parts = new List<string>();
			StringBuilder part = new StringBuilder();
			for (int i = 0; i < text.Length; i++)
			{
				if (text[i] == releaseCharacter && i + 1 < text.Length)
				{
					part.Append(text[i]).Append(text[++i]);
				}
				else if (text[i] == separator)
				{
					parts.Add(part.ToString());
					part.Length = 0;
				}
				else
				{
					part.Append(text[i]);
				}
			}
			parts.Add(part.ToString());
			return parts;
		}

		private string Unescape(string value)
		{
			StringBuilder text = new StringBuilder();
			for (int i = 0; i < value.Length; i++)
			{
				if (value[i] == releaseCharacter && i + 1 < value.Length)
				{
					i++;
				}
				text.Append(value[i]);
			}
			return text.ToString();
		}

		/// <summary>
		/// Replaces the file name macros for message index; %I% becomes the lowest number from 1
		/// upward that names no existing file.
		/// </summary>
		private string ReplaceMacros(string fileName, int index)
		{
			string name = fileName.Replace("%D%", DateTime.Now.ToString("yyyyMMdd")).Replace("%T%", DateTime.Now.ToString("HHmmss"))
				.Replace("%MR%", MsgProperties.msgRefNumber[index]).Replace("%MT%", MsgProperties.msgType[index])
				.Replace("%ID%", Guid.NewGuid().ToString());
			int i = 1;
			while (name.Contains("%I%") && File.Exists(name.Replace("%I%", i.ToString())))
			{
				i++;
			}
			return name.Replace("%I%", i.ToString());
		}
	}
}
