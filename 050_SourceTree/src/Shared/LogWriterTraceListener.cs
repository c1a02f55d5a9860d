/*
 * A TextWriterTraceListener whose WriteLine output is prefixed with the local time; the
 * constructors only pass their arguments to the base class, so targets and names behave as in the
 * base listener.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace SourceTree.Shared
{
	[Obsolete("Former SourceTreeShared class")]
	public class LogWriterTraceListener : TextWriterTraceListener
	{
		public LogWriterTraceListener(string fileName, string name) : base(fileName, name)
		{
		}

		public LogWriterTraceListener(string fileName) : base(fileName)
		{
		}

		public LogWriterTraceListener(TextWriter writer, string name) : base(writer, name)
		{
		}

		public LogWriterTraceListener(TextWriter writer) : base(writer)
		{
		}

		public LogWriterTraceListener(Stream stream, string name) : base(stream, name)
		{
		}

		public LogWriterTraceListener(Stream stream) : base(stream)
		{
		}

		public LogWriterTraceListener()
		{
		}

		public override void WriteLine(string message)
		{
			// The "s" format gives a sortable local timestamp such as 2000-01-31T14:05:09,
			// followed by ": " and the message.
			base.WriteLine(string.Format("{0:s}: {1}", DateTime.Now, message));
		}

		public override void WriteLine(string message, string category)
		{
			base.WriteLine(string.Format("{0:s}: {1}", DateTime.Now, message), category);
		}

		/// <summary>
		/// Only these three WriteLine overloads add the prefix; Write calls reach the base listener
		/// unchanged.
		/// </summary>
		public override void WriteLine(object o, string category)
		{
			base.WriteLine(string.Format("{0:s}: {1}", DateTime.Now, o), category);
		}
	}
}
