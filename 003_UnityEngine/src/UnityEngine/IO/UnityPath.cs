/*
 * Turns separators into forward slashes and strips Application.dataPath from paths; a path still
 * rooted afterwards is logged as an error and returned as null.
 */
using System.IO;
using allalor.common.log;
using System.Text.RegularExpressions;

namespace UnityEngine.IO
{
	public static class UnityPath
	{
		public static string GetProjectRelativePath(string path)
		{
			path = ToForwardSlashes(path);
			var relative = path.Replace(Application.dataPath, "");
			if (relative != path)
				path = relative.TrimStart("/".ToCharArray());

			// Check if the path is relative to project directory
			if (Path.IsPathRooted(path))
			{
				Log.Error(new IOException("Path is outside of the current Unity project 'Assets' folder.").ToString());
				path = null;
			}

			return path;
		}

		public static string ToForwardSlashes(string path)
		{
			// The character class matches a backslash or a '|', so a\b|c becomes a/b/c.
			var regex = new Regex(@"[\\\\|\\]");
			path = regex.Replace(path, "/");
			return path;
		}
	}
}
