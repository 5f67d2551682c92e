/*
 * SchedulerBlock maps a block tree onto byte ranges of one file. The constructor gives each child
 * the offset where the one before it ends, so reads and writes go straight to that range. A leaf's
 * presence flag is set by Scan or Write after a SHA-256 check. A parent's presence is derived from
 * its children.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using htp3.model;
using htp3.util;

namespace htp3.scheduler.model
{
	//! SchedulerBlock is a block whose data lives in a file at an offset
	public class SchedulerBlock : ISchedulerBlock
	{
		private readonly Block block;
		private readonly string path;
		private readonly long offset;
		private readonly SchedulerBlock[] blocks;
		private volatile bool have;
		private bool isUploaded;

		public SchedulerBlock(Block block, string path, long offset)
		{
			this.block = block;
			this.path = path;
			this.offset = offset;
			if (block.Blocks != null)
			{
				blocks = new SchedulerBlock[block.Blocks.Length];
				for (int i = 0; i < blocks.Length; i++)
				{
					// For a parent at offset 0 with children of 100 and 50 bytes, the children
					// start at 0 and 100.
					blocks[i] = new SchedulerBlock(block.Blocks[i], path, offset);
					offset += block.Blocks[i].Length;
				}
			}
		}

		public byte[] Id
		{
			get { return block.Id; }
		}

		public long Length
		{
			get { return block.Length; }
		}

		//! a parent block is present when all its sub-blocks are
		public bool Have
		{
			get { return blocks == null ? have : Array.TrueForAll(blocks, b => b.Have); }
		}

		public bool IsUploaded
		{
			get { return isUploaded; }
			set { isUploaded = value; }
		}

		public ISchedulerBlock[] Blocks
		{
			get { return blocks; }
		}

		internal SchedulerBlock[] Leaves
		{
			// These are the direct sub-blocks, or this block itself when it has none.
			get { return blocks ?? new[] { this }; }
		}

		public byte[] Read()
		{
			using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				stream.Seek(offset, SeekOrigin.Begin);
				byte[] data = new byte[block.Length];
				int read = 0, count;
				// The loop reads until the buffer is full or the file ends, because one Read may
				// return fewer bytes.
				while (read < data.Length && (count = stream.Read(data, read, data.Length - read)) > 0)
					read += count;
				if (read < data.Length) throw new IOException("The file is shorter than its blocks");
				return data;
			}
		}

		//! stores the block's data after checking it against the block's SHA-256 id
		public void Write(byte[] data)
		{
			byte[] hash;
			using (SHA256 sha = SHA256.Create())
				hash = sha.ComputeHash(data);
			// The hash is checked before the file is touched, so bad data is never written.
			if (!ArrayUtility.Compare(hash, block.Id))
				throw new HashCheckFailedException(block.Id, hash);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			// OpenOrCreate leaves the existing bytes in place, so blocks can be written in any
			// order.
			using (FileStream stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
			{
				stream.Seek(offset, SeekOrigin.Begin);
				stream.Write(data, 0, data.Length);
			}
			// The flag is set only after the write has completed.
			have = true;
		}

		//! marks the block present when its file holds its data
		internal void Scan()
		{
			if (blocks != null)
			{
				foreach (SchedulerBlock child in blocks)
					child.Scan();
				return;
			}
			try
			{
				byte[] hash;
				using (SHA256 sha = SHA256.Create())
					hash = sha.ComputeHash(Read());
				// A short or missing file throws IOException, which marks the block absent.
				have = ArrayUtility.Compare(hash, block.Id);
			}
			catch (IOException)
			{
				have = false;
			}
		}

		public static ISchedulerBlock GetFirstHaveBlock(ISchedulerBlock[] blocks)
		{
			return Array.Find(blocks, b => b.Have);
		}

		public override string ToString()
		{
			return string.Format("SchedulerBlock({0})", ByteEncoding.BytesToBase64(block.Id));
		}
	}
}
