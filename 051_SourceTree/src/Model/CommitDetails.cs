/*
 * Field record of one commit's ids, people, dates and message; tags and parents start as empty
 * arrays.
 */
using System;

namespace SourceTree.Model
{
	public class CommitDetails
	{
		public string revision;
		public string sha;
		public string shaShort;
		public string author;
		public DateTime authorDate;
		public string committer;
		public DateTime commitDate;
		public string message;
		public string messageFirstLine;
		public string[] tags = new string[0];
		public string[] parents = new string[0];
	}
}
