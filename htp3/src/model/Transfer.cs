using System.Xml.Serialization;

namespace htp3.model
{
	//! Transfer is one block of a collection that an offer will send
	public class Transfer
	{
		private byte[] collectionId;
		private byte[] blockId;

		[XmlElement(ElementName="collectionId")]
		public byte[] CollectionId
		{
			get{ return collectionId; }
			set{ collectionId = value; }
		}

		[XmlElement(ElementName="blockId")]
		public byte[] BlockId
		{
			get{ return blockId; }
			set{ blockId = value; }
		}
	}
}
