namespace htp3.scheduler.model
{
	//! a block of a scheduled file, as the program sees it
	public interface ISchedulerBlock
	{
		byte[] Id { get; }
		long Length { get; }
		//! true when the block's data is present and checked
		bool Have { get; }
		bool IsUploaded { get; set; }
		//! the sub-blocks, or null for a leaf
		ISchedulerBlock[] Blocks { get; }
		byte[] Read();
	}
}
