/*
 * Writes timestamped, level-filtered lines to a log file created at construction. The file goes in
 * a .VIFLogs subfolder of the working directory, or in the working directory itself when that
 * fails. Each write opens and closes the file, except between StartLogOpenMode and
 * StopLogOpenMode, when one writer is kept open. File work runs under a single lock. A failed
 * write turns logging off, and message boxes report failures and, on request, the logged text.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace XmlVifEditor
{
	public class Logger
	{
		public enum ShowMsgBox
		{
			Show = 0,
			NoShow = 1,
			ShowIfNoLog = 2
		}

		public LogLevel LogLevel { get; }

		private readonly object lockObject = new object();
		private const string m_LogDirName = ".VIFLogs";
		private readonly string m_FileName;

		private StreamWriter m_StreamWriter;
		private bool m_KeepLogOpen;
		private bool m_FileGood;

		public Logger(LogLevel logLevel)
		{
			var madedir = false;

			var makeLogSubdir = false;

			string fileDir = string.Empty;


			try
			{
				lock (lockObject)
				{
					LogLevel = logLevel;

					// If a file already has the folder's name, or creating the folder fails, the
					// log goes in the working directory, and a warning is shown once the file
					// exists.
					fileDir = Directory.GetCurrentDirectory() + "\\" + m_LogDirName;

					if (File.Exists(fileDir))
					{
						fileDir = Directory.GetCurrentDirectory();
					}
					else
					{
						if (!Directory.Exists(fileDir))
						{
							if (Directory.CreateDirectory(fileDir).Exists)
							{
								makeLogSubdir = true;
								madedir = true;
							}
							else
							{
								fileDir = Directory.GetCurrentDirectory();
							}
						}
						else
							madedir = true;
					}

					// The file is named after the current time to the second; an existing file
					// with that name is reused, not truncated.
					m_FileName = fileDir + "\\" + GetTimeString() + " VIF Editor.log";

					if (!File.Exists(m_FileName))
						using (var stream = File.Create(m_FileName))
						{ };

					m_FileGood = true;
				}
			}
			catch (Exception e)
			{
				// Any failure here leaves m_FileGood false, which turns later writes into no-ops.
				LogFailureMessage("create", e);
			}
			if(m_FileGood)
			{
				if (makeLogSubdir)
					Log("Created Log subdirectory: " + fileDir);
				if(!madedir)
				{
					var msg = "Couldn't create Log directory.  Generating log file in current working directory: " + fileDir;
					Log(msg);
					MessageBox.Show(msg, "VIF Editor", MessageBoxButton.OK, MessageBoxImage.Warning);
				}
			}
		}

		public void StartLogOpenMode()
		{
			if (!m_FileGood)
				return;

			lock (lockObject)
			{
				// A writer that is already open is closed before the new one replaces it, so
				// calling this twice does not leave a second handle open.
				if (m_StreamWriter != null)
					m_StreamWriter.Close();

				m_StreamWriter = new StreamWriter(new FileStream(m_FileName, FileMode.Append));
				m_KeepLogOpen = true;
			}
		}
		public void StopLogOpenMode()
		{
			// A writer left open by a write that failed is still closed.
			if (!m_FileGood && m_StreamWriter == null)
				return;

			lock (lockObject)
			{
				if (m_StreamWriter != null)
					m_StreamWriter.Close();
				m_StreamWriter = null;
				m_KeepLogOpen = false;
			}
		}

		static string GetTimeString()
		{
			return DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");
		}

		static string ExceptionString(Exception e)
		{
			return String.Format("{0}: {1}", e.GetType(), e.Message ?? "<No Exception Message>");
		}

		public static string GetFullExceptionText(Exception e)
		{
			var s = ExceptionString(e);

			while (e.InnerException != null)
			{
				e = e.InnerException;
				s += "\n" + ExceptionString(e);
			}
			return s;
		}

		public void LogException(Exception e, LogLevel logLevel = LogLevel.Normal, ShowMsgBox showMessageBox = ShowMsgBox.NoShow)
		{
			LogException(e, "Exception thrown", logLevel, showMessageBox);
		}

		public void LogException(Exception e, string caption, LogLevel logLevel = LogLevel.Normal, ShowMsgBox showMessageBox = ShowMsgBox.NoShow)
		{
			if (logLevel > LogLevel)
				return;

			// With an unusable log file, the exception text is still built when a message box was
			// requested.
			if(!m_FileGood && showMessageBox == ShowMsgBox.NoShow)
				return;

			var text = "\n" + Logger.GetFullExceptionText(e);

			Log(text, caption, logLevel, showMessageBox);
		}

		/// <summary>
		/// Update whatever the newline syntax may be to \r\n
		/// Currently, It simply does a split and rejoin, in case the string is an unterminated C# string
		/// where '\n' will be a newline in the output.
		/// </summary>
		/// <param name="msg"></param>
		/// <returns></returns>
		string UpdateNewlines(string msg)
		{
			// A string without '\n' comes back unchanged. "\r\n" already in the text is taken as
			// one newline.
			var split = msg.Replace("\r\n", "\n").Split('\n');
			var tmp = split[0];
			if (split.Count() > 1)
			{
				for (int i = 1; i < split.Count(); i++)
				{
					tmp += "\r\n" + split[i];
				}
			}
			return tmp ?? "";
		}

		void DoWriteLine(StreamWriter stream, LogLevel level, string text)
		{
			// Each line holds the timestamp, the level name and the text, with inner newlines
			// converted to CRLF.
			stream.WriteLine(string.Format("{0} - Level {1}: {2}", GetTimeString(), level.ToString(), UpdateNewlines(text)));
		}

		public void Log(string text, LogLevel logLevel = LogLevel.Normal, ShowMsgBox showMessageBox = ShowMsgBox.NoShow)
		{
			Log(text, null, logLevel, showMessageBox);
		}

		public void Log(string text, string caption, LogLevel logLevel = LogLevel.Normal, ShowMsgBox showMessageBox = ShowMsgBox.NoShow)
		{
			// Messages whose level is greater than the logger's own level are dropped.
			if (logLevel > LogLevel)
				return;

			// An unusable log file still lets a requested message box be shown.
			if (!m_FileGood && showMessageBox == ShowMsgBox.NoShow)
				return;

			if (string.IsNullOrEmpty(text))
				text = "<Empty log message>";

			try
			{
				lock (lockObject)
				{
					if(m_FileGood)
					{
						// In open mode the shared writer is used, and lines may stay buffered
						// until StopLogOpenMode closes it.
						if (m_KeepLogOpen)
						{
							DoWriteLine(m_StreamWriter, logLevel, text);
						}
						else
						{
							using (var stream = new StreamWriter(new FileStream(m_FileName, FileMode.Append)))
							{
								DoWriteLine(stream, logLevel, text);
								stream.Close();
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				// After one failed write logging stays off for good, and ShowIfNoLog then shows
				// the text below.
				m_FileGood = false;

				LogFailureMessage("update", e);
			}
			// Show always displays the text; ShowIfNoLog displays it only when the file is
			// unusable, including a failure that just happened.
			if (showMessageBox == ShowMsgBox.Show || (!m_FileGood && showMessageBox == ShowMsgBox.ShowIfNoLog))
				MessageBox.Show(text, string.IsNullOrEmpty(caption) ? "Log Message" : caption);
		}

		private void LogFailureMessage(string action, Exception e)
		{
			var msg = "Cannot " + action + " log file '" + m_FileName + "'. Logging will be turned off.";

			// Adds each message down the inner-exception chain.
			while(e != null)
			{
				msg += "\n  ERROR: " + e.Message;
				e = e.InnerException;
			}
			MessageBox.Show(msg, "Log " + action + " failure");
		}
	}
}
