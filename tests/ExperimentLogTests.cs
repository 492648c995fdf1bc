/*
 * Drives a text log and an XML log through the same session and checks what each one writes.
 * Session starts the log, logs a message and an error, pauses, logs while paused, resumes, stops
 * and closes. Every step uses one fixed time, so the timestamp text is predictable.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using DRADEREX.Model3500.UI;
using Xunit;

namespace DRADEREX.Model3500.Tests
{
	/// <summary>What a text and an XML experiment log file record.</summary>
	public class ExperimentLogTests
	{
		private static readonly DateTime ts = new DateTime(2026, 12, 18, 9, 30, 0);

		private static void Session(ExperimentLog log)
		{
			log.Start(ts);
			log.LogMessage(ts, "electrode in");
			// As the main window logs an error it shows: no exception.
			log.LogError(ts, "no device", null);
			log.Pause(ts);
			// Logged while paused, so neither log is expected to record it.
			log.LogMessage(ts, "while paused");
			log.Resume(ts);
			log.Stop(ts);
			log.Close();
		}

		[Fact]
		public void TextLogRecordsStartEntriesPauseResumeAndStop()
		{
			MemoryStream stream = new MemoryStream();
			Session(new TextExperimentLogFile(null, stream));

			string text = Encoding.UTF8.GetString(stream.ToArray());
			int at = 0;
			foreach (string msg in new string[] { "Logging started.", "electrode in", "ERROR: no device", "Logging paused.", "Logging resumed.", "Logging stopped." })
			{
				// Each search starts from the previous match, so the lines must appear in this
				// order, each with the same timestamp prefix.
				at = text.IndexOf("[2026-12-18T09:30:00] " + msg, at);
				Assert.True(at >= 0, msg);
			}
			Assert.DoesNotContain("while paused", text);
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void XmlLogRecordsTheSameWithOrWithoutRootNode(bool rootNode)
		{
			string path = Path.GetTempFileName();
			try
			{
				Session(new XmlExperimentLogFile(null, File.Create(path), rootNode));

				string xml = File.ReadAllText(path);
				XmlDocument doc = new XmlDocument();
				// Without a root node the file holds a run of entry elements, which is not a
				// single XML document, so the test wraps it before parsing.
				doc.LoadXml(rootNode ? xml : "<fragment>" + xml + "</fragment>");
				Assert.Equal(rootNode ? "ExperimentLog" : "fragment", doc.DocumentElement.Name);
				XmlNodeList messages = doc.DocumentElement.SelectNodes("entry/message");
				Assert.Equal(new string[] { "Logging started.", "electrode in", "no device", "Logging paused.", "Logging resumed.", "Logging stopped." },
					new string[] { messages[0].InnerText, messages[1].InnerText, messages[2].InnerText, messages[3].InnerText, messages[4].InnerText, messages[5].InnerText });
				// Six entries confirm the paused message is absent; the XML entry holds the error
				// text without the text log's ERROR prefix.
				Assert.Equal(6, messages.Count);
			}
			finally
			{
				File.Delete(path);
			}
		}
	}
}
