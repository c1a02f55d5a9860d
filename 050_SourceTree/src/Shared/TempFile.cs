/*
 * Creates an empty file with a random name in a folder, the system temp folder by default, and
 * deletes it on Dispose or, failing that, in the finalizer.
 */
using System;
using System.IO;
using SourceTree.Utils;

namespace SourceTree.Shared
{
	[Obsolete("Former SourceTreeShared class")]
	public class TempFile : IDisposable
	{
		public string FilePath { get; private set; }

		public TempFile() : this(Path.GetTempPath())
		{
		}

		public TempFile(string directory)
		{
			Create(Path.Combine(directory, Path.GetRandomFileName()));
		}

		~TempFile()
		{
			Delete();
		}

		public void Dispose()
		{
			Delete();
			GC.SuppressFinalize(this);
		}

		void Create(string path)
		{
			FilePath = path;

			// File.Create returns an open stream, and disposing it at once leaves the file
			// existing, empty and unlocked.
			using (File.Create(FilePath))
			{
				// Make sure the file is created
			}
		}

		void Delete()
		{
			if (FilePath == null)
				return;

			try
			{
				FileHelper.DeleteFile(FilePath, 2);
			}
			catch (Exception)
			{
				// We've tried everything, we swallow it now
			}

			// Clearing the path makes later Delete calls, from a second Dispose or the finalizer,
			// return early.
			FilePath = null;
		}
	}
}
