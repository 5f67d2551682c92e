namespace htp3.scheduler.model
{
	//! a file of a scheduled collection, at its path under the collection's root
	public class SchedulerFile
	{
		private readonly string path;
		private readonly SchedulerBlock block;

		public SchedulerFile(htp3.model.File file, string path)
		{
			this.path = path;
			this.block = new SchedulerBlock(file.Block, path, 0);
		}

		public string Path
		{
			get { return path; }
		}

		public ISchedulerBlock Block
		{
			get { return block; }
		}

		internal SchedulerBlock[] Leaves
		{
			get { return block.Leaves; }
		}

		public bool Have
		{
			get { return block.Have; }
		}
	}
}
