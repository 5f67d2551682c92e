using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using htp3.model;

namespace htp3.util
{
	//! Class holds utility methods for dealing with files.
	public class FileUtility
	{
		// the target number of blocks to split a file into
		private const int TARGET_NUM_BLOCKS = 200;

		// the length of the buffer used to write to block cache files
		private const int WRITE_BUFFER_LENGTH = 1024 * 64;

		// private constructor so you can't create an instance of it
		private FileUtility()
		{
		}

		//! Reads a stream until it ends and writes everything read to another stream
		/*!
			\param readStream the stream to be consumed
			\param writeStream the file stream to write to
		*/
		public static void ConsumeStream(Stream readStream, Stream writeStream)
		{
			// One buffer is reused for every chunk, and only the bytes returned by each Read are
			// written. The loop ends when Read returns 0, meaning the end of the stream.
			byte[] buffer = new byte[WRITE_BUFFER_LENGTH];
			int bytesWritten;

			while ((bytesWritten = readStream.Read(buffer, 0, WRITE_BUFFER_LENGTH)) > 0)
				writeStream.Write(buffer, 0, bytesWritten);
		}


		/// <summary>
		/// Picks the largest entry in BLOCK_LENGTHS that is strictly below fileSize / 200, never
		/// less than the first entry. For a 400 MiB file, 419430400 / 200 = 2097152; that equals
		/// the 2 MiB entry rather than exceeding it, so the result is 1048576. Anything over 800
		/// MiB gets 4194304.
		/// </summary>
		public static int IdealBlockLength(long fileSize)
		{
			double roughChunkLength = fileSize / (double)TARGET_NUM_BLOCKS;

			int chunkLength = BLOCK_LENGTHS[0];

			for (int i = 1; i < BLOCK_LENGTHS.Length; ++i)
				if (roughChunkLength > BLOCK_LENGTHS[i])
					chunkLength = BLOCK_LENGTHS[i];

			return chunkLength;
		}

		//! Generates block data from the file path
		public static Block GenerateBlockData(string filename)
		{
			// The file is opened twice: first to hash it whole, then to hash each block.
			FileInfo fileInfo = new FileInfo(filename);
			long fileSize = fileInfo.Length;
			int blockLength = IdealBlockLength(fileSize);

			Block blockData = new Block();
			blockData.Length = fileSize;
			using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				blockData.Id = sha.ComputeHash(fileStream);
			}
			
			using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				List<Block> blockDatas = new List<Block>();
				// The buffer is reused for every block, so only the first bytesRead bytes are
				// hashed; stale bytes from the previous block are ignored.
				byte[] buffer = new byte[blockLength];
				while (true)
				{
					Block partBlockData = new Block();
					int bytesRead = fileStream.Read(buffer, 0, blockLength);
					if (bytesRead == 0)
					{
						break;
					}
					partBlockData.Length = bytesRead;
					partBlockData.Id = sha.ComputeHash(buffer, 0, bytesRead);
					blockDatas.Add(partBlockData);
				}
				// Blocks is only filled when there is more than one block. A file that fits in one
				// block, or an empty file, is described by the top-level Id and Length alone.
				if(blockDatas.Count > 1)
					blockData.Blocks = blockDatas.ToArray();
			}

			return blockData;
		}

		//! computes a relative path for a path in relation to a root path
		/*!
			\param root the root path to start the relative path from
			\param path the file path you want to have relative to the root
			
			\returns a relative path for the file path in relation to the root
		*/
		public static string GetRelativePath(string root, string path)
		{
			// An empty root leaves the path untouched.
			if (root == "") return path;
			
			string rootFull = Path.GetFullPath(root);
			string pathFull = Path.GetFullPath(path);

			// A path outside the root comes back as it was given, not in its full form. Both are
			// compared with a separator at the end, so root /a/abc does not hold /a/abcd/f.
			char separator = Path.DirectorySeparatorChar;
			if(!(pathFull + separator).StartsWith(rootFull.TrimEnd(separator) + separator))
				return path;

			// Strips the separators left after cutting off the root. With root C:\a and path
			// C:\a\b\c.txt, "\b\c.txt" becomes "b\c.txt"; with root /a and path /a/b/c.txt,
			// "/b/c.txt" becomes "b/c.txt".
			string relativeFile = pathFull.Substring(rootFull.Length);
			int numSlashesBeforeStart = 0;
			for (int i = 0; i < relativeFile.Length; i++)
			{
				if (relativeFile[i] == '\\' || relativeFile[i] == Path.DirectorySeparatorChar)
					numSlashesBeforeStart = i + 1;
				else
					break;
			}
			return relativeFile.Substring(numSlashesBeforeStart);
		}

		//! computes the deepest shared root path of two paths
		/*!
			\param pathA the first path to compare
			\param pathB the second path to compare

			\returns a string representing the deepest shared root path
		*/
		public static string GetSharedRootPath(string pathA, string pathB)
		{
			// Either path being empty gives an empty result.
			if (pathA == "" || pathB == "") return "";
			
			// get the full path and the full path of any containing directory
			string pathAFull = Path.GetFullPath(pathA);
			string pathBFull = Path.GetFullPath(pathB);
			// System.IO.File is written out in full because htp3.model.File is also in scope. An
			// existing file is replaced by its folder, so a file and its own folder share that
			// folder.
			string dirAFull = System.IO.File.Exists(pathAFull) ? Path.GetDirectoryName(pathAFull) : pathAFull;
			string dirBFull = System.IO.File.Exists(pathBFull) ? Path.GetDirectoryName(pathBFull) : pathBFull;

			// loop while the paths are the same, and when they differ,
			// return their shared path
			int index = 0;
			// index counts the leading characters the two paths share and stops at the first
			// difference.
			for (int i = 0; i < Math.Min(dirAFull.Length, dirBFull.Length); i++)
				if (dirAFull[i] == dirBFull[i])
					index = i + 1;
				else
					break;

			// The shared part ends at a whole folder name, without its separator: /a/abc and
			// /a/abcd share /a, not /a/abc. A root such as / or C:\ is kept whole.
			char separator = Path.DirectorySeparatorChar;
			if (index > 0 && !((index == dirAFull.Length || dirAFull[index] == separator) && (index == dirBFull.Length || dirBFull[index] == separator)))
				index = Math.Max(dirAFull.LastIndexOf(separator, index - 1), Path.GetPathRoot(dirAFull).Length);

			return dirAFull.Substring(0, index);
		}
		
		//! computes the deepest shared root path of many paths
		/*!
			\param paths the paths you want to compare

			\returns a string representing the deepest shared root path
		*/
		public static string GetSharedRootPath(string[] paths)
		{
			// An empty array gives an empty root.
			if(paths.Length == 0) return "";

			string root = paths[0];
			// Folds pairwise, so the result can only get shorter with each path.
			for(int i=1; i<paths.Length; i++)
				root = GetSharedRootPath(root, paths[i]);

			return root;
		}

		//! recursively gets all files sorted by directory then file name
		/*!
			\param path the file or directory to peruse
			
			\returns an array of paths to files
		*/
		public static string[] GetFilesRecursively(string path)
		{
			// A file given directly is returned even if it is hidden or a system file.
			if(System.IO.File.Exists(path))
				return new string[] { path };

			List<string> files = new List<string>();

			// A failure to list files is logged and skipped, so the subdirectories are still
			// searched. A directory's own files come before those of its subdirectories.
			try
			{
				string[] localFiles = Directory.GetFiles(path);
				List<string> unhiddenFiles = new List<string>();
				foreach (string localFile in localFiles)
				{
					FileInfo fileInfo = new FileInfo(localFile);
					// skip hidden files
					if ((fileInfo.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
						continue;
					// skip system files
					if ((fileInfo.Attributes & FileAttributes.System) == FileAttributes.System)
						continue;
					unhiddenFiles.Add(localFile);
				}
				files.AddRange(unhiddenFiles);
			}
			catch (Exception e)
			{
				Debug.WriteLine("FileUtility: GetFilesRecursively(): Exception: " + e.Message);
			}
			try
			{
				string[] directories = Directory.GetDirectories(path);
				files.AddRange(GetFilesRecursively(directories));
			}
			catch (Exception e)
			{
				Debug.WriteLine("FileUtility: GetFilesRecursively(): Exception: " + e.Message);
			}

			return files.ToArray();
		}

		//! recursively gets all files in path sorted by directory then file name
		/*!
			\param paths the files or directories to peruse
			
			\returns an array of paths to files
		*/
		public static string[] GetFilesRecursively(string[] paths)
		{
			List<string> files = new List<string>();

			foreach (string path in paths)
				files.AddRange(GetFilesRecursively(path));

			return files.ToArray();
		}

		/// <summary>
		/// The table must stay in ascending order. IdealBlockLength keeps overwriting with larger
		/// matches, and the first entry is the minimum.
		/// </summary>
		private static int[] BLOCK_LENGTHS = new int[]
		{
			262144,
			524288,
			1048576,
			2097152,
			4194304
		};

		private static System.Security.Cryptography.SHA256 sha = new System.Security.Cryptography.SHA256Managed();
	}
}
