using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using htp3.model;
using htp3.util;

namespace htp3.scheduler.model
{
	//! SchedulerCollection is a collection the scheduler shares, with its files under a root path
	public class SchedulerCollection
	{
		private readonly Scheduler scheduler;
		private readonly Collection collection;
		private readonly bool isReadOnly;
		private readonly SchedulerFile[] files;
		private readonly SchedulerBlock[] leafBlocks;
		private readonly long size;
		private long bytesSent;
		private volatile bool isStopped;

		public SchedulerCollection(Scheduler scheduler, Collection collection, string rootPath, bool isReadOnly)
		{
			this.scheduler = scheduler;
			this.collection = collection;
			this.isReadOnly = isReadOnly;
			List<SchedulerBlock> leaves = new List<SchedulerBlock>();
			files = new SchedulerFile[collection.Files.Length];
			for (int i = 0; i < files.Length; i++)
			{
				files[i] = new SchedulerFile(collection.Files[i], Path.Combine(rootPath, collection.Files[i].Path));
				leaves.AddRange(files[i].Leaves);
				size += collection.Files[i].Block.Length;
			}
			leafBlocks = leaves.ToArray();
		}

		public byte[] Id
		{
			get { return collection.Id; }
		}

		public Collection Collection
		{
			get { return collection; }
		}

		public SchedulerFile[] Files
		{
			get { return files; }
		}

		//! the blocks that carry data: a file's sub-blocks, or the file's block when it has none
		public ISchedulerBlock[] LeafBlocks
		{
			get { return leafBlocks; }
		}

		//! a read-only collection is only hosted, never written to
		public bool IsReadOnly
		{
			get { return isReadOnly; }
		}

		public bool IsStopped
		{
			get { return isStopped; }
		}

		public bool IsComplete
		{
			get { return Array.TrueForAll(leafBlocks, b => b.Have); }
		}

		public long BytesSent
		{
			get { return Interlocked.Read(ref bytesSent); }
		}

		//! true once this peer has sent the share ratio times the collection's size
		public bool SendLimitReached
		{
			get { return BytesSent >= scheduler.ShareRatio * size; }
		}

		public ISchedulerBlock[] FindBlocksById(byte[] blockId)
		{
			return Array.FindAll(leafBlocks, b => ArrayUtility.Compare(b.Id, blockId));
		}

		//! stores a received block in every place the collection holds it; a hash mismatch throws
		public void Write(byte[] blockId, byte[] data)
		{
			foreach (SchedulerBlock block in FindBlocksById(blockId))
				if (!block.Have)
					block.Write(data);
		}

		//! checks which blocks are present in the files under the root path
		public void Scan()
		{
			foreach (SchedulerBlock block in leafBlocks)
				block.Scan();
		}

		public void Stop()
		{
			isStopped = true;
		}

		internal void Restart()
		{
			isStopped = false;
		}

		internal void AddBytesSent(long count)
		{
			Interlocked.Add(ref bytesSent, count);
		}

		public override bool Equals(object obj)
		{
			SchedulerCollection other = obj as SchedulerCollection;
			return other != null && ArrayUtility.Compare(Id, other.Id);
		}

		public override int GetHashCode()
		{
			return Id == null || Id.Length == 0 ? 0 : BitConverter.ToString(Id).GetHashCode();
		}
	}
}
