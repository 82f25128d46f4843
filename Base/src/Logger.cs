using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Base
{
	/// <summary>
	/// The one logger the whole program writes to.
	/// </summary>
	public static class Logger
	{
		private static readonly FileLogger s_logger = new FileLogger();

		public static ILogger GetLogger()
		{
			return s_logger;
		}

		public static void SetLogDir(string logDir)
		{
			s_logger.SetLogDir(logDir);
		}

		public static void DLog(string format, params object[] args)
		{
			s_logger.DLog(format, args);
		}

		public static void Log(LogSeverity severity, LogCategory category, string format, params object[] args)
		{
			s_logger.Log(severity, category, format, args);
		}

		public static void Log(string text, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
		{
			s_logger.Log(text, file, member, line);
		}

		public static void e(LogCategory cat, Exception ex)
		{
			s_logger.e(cat, ex);
		}
	}

	/// <summary>
	/// Appends lines to one file per day in the log directory (named by the name format, given
	/// the date as {0}); before a directory is set, lines go to the debug output.
	/// </summary>
	public class FileLogger : ILogger
	{
		private readonly object m_lock = new object();
		private string m_logDir;
		private string m_nameFormat = "MiroBex_{0:yyyyMMdd}.log";
		private string m_fileName;
		private StreamWriter m_writer;

		public bool VerboseMode { get; set; }

		public void Log(LogSeverity severity, LogCategory category, string format, params object[] args)
		{
			if (severity != LogSeverity.VERBOSE || VerboseMode)
			{
				Write(severity + " " + category + " " + Format(format, args));
			}
		}

		public void DLog(string format, params object[] args)
		{
			Write("DEBUG " + Format(format, args));
		}

		public void Log(string text, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
		{
			Write(Path.GetFileName(file) + ":" + line + " " + member + " " + text);
		}

		public void e(LogCategory cat, Exception ex)
		{
			Log(LogSeverity.ERROR, cat, "{0}", ex);
		}

		public void SetLogNameFormat(string logNameFormat)
		{
			lock (m_lock)
			{
				closeLog();
				m_nameFormat = logNameFormat;
			}
		}

		public void SetLogDir(string logdir)
		{
			lock (m_lock)
			{
				closeLog();
				Directory.CreateDirectory(logdir);
				m_logDir = logdir;
			}
		}

		public string getLogFileDir()
		{
			return m_logDir;
		}

		public void closeLog()
		{
			lock (m_lock)
			{
				if (m_writer != null)
				{
					m_writer.Dispose();
					m_writer = null;
				}
			}
		}

		public string createCaseInfoFile(string name, string email, string phone, string caseId, string comments)
		{
			string path = Path.Combine(m_logDir ?? Path.GetTempPath(), "CaseInfo.txt");
			File.WriteAllLines(path, new string[] { "Name: " + name, "Email: " + email, "Phone: " + phone, "Case: " + caseId,
				"Comments: " + comments, "Version: " + Util.MyRoomVersion, "Date: " + DateTime.Now.ToString("u") });
			return path;
		}

		/// <summary>
		/// A zip archive of the case info file and every log file, for the log upload.
		/// </summary>
		public byte[] zipLogFiles(string name, string email, string phone, string caseId, string comments, out List<string> fileNames)
		{
			fileNames = new List<string>();
			lock (m_lock)
			{
				List<string> files = new List<string>();
				files.Add(createCaseInfoFile(name, email, phone, caseId, comments));
				if (m_logDir != null)
				{
					files.AddRange(Directory.GetFiles(m_logDir, "*.log"));
				}
				using (MemoryStream mem = new MemoryStream())
				{
					using (ZipArchive zip = new ZipArchive(mem, ZipArchiveMode.Create, true))
					{
						foreach (string file in files)
						{
							using (FileStream src = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
							using (System.IO.Stream dst = zip.CreateEntry(Path.GetFileName(file)).Open())
							{
								src.CopyTo(dst);
							}
							fileNames.Add(Path.GetFileName(file));
						}
					}
					return mem.ToArray();
				}
			}
		}

		private static string Format(string format, object[] args)
		{
			return (args == null || args.Length == 0) ? format : string.Format(format, args);
		}

		private void Write(string text)
		{
			string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + Thread.CurrentThread.ManagedThreadId + "] " + text;
			lock (m_lock)
			{
				if (m_logDir == null)
				{
					Debug.WriteLine(line);
					return;
				}
				string fileName = Path.Combine(m_logDir, string.Format(m_nameFormat, DateTime.Now));
				if (m_writer == null || fileName != m_fileName)
				{
					closeLog();
					m_writer = new StreamWriter(new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
					m_writer.AutoFlush = true;
					m_fileName = fileName;
				}
				m_writer.WriteLine(line);
			}
		}
	}
}
