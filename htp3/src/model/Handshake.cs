using System.IO;
using System.Xml.Serialization;
using htp3.util;

namespace htp3.model
{
	//! Model for the handshake operation
	/*!
		A handshake is the negotiation that occurs between two peers; the
		author, which thought to create a separate semantic for the host
		and client in this transaction, apologizes in advance for the party
		conflict.
	*/
	[XmlRoot(ElementName="handshake")]
	public class Handshake
	{
		//! the UUIDs of the collections we're distributing
		private byte[][] haves;
		
		//! the UUIDs of the collections we want to download
		private byte[][] wants;
		
		//! the offers we want to send
		private Offer[] offers;
		
		//! the UUIDs of the offers we want to make agreements on
		private byte[][] agreements;

		/// <summary>
		/// These element names make up the handshake XML exchanged between peers, so renaming one
		/// breaks compatibility. Each byte[] entry is written as base64 text.
		/// </summary>
		[XmlArrayItem(ElementName="have")]
		[XmlArray(ElementName="haves")]
		public byte[][] Haves
		{
			get{ return haves; }
			set{ haves = value; }
		}
		
		[XmlArrayItem(ElementName="want")]
		[XmlArray(ElementName="wants")]
		public byte[][] Wants
		{
			get{ return wants; }
			set{ wants = value; }
		}
		
		[XmlArray(ElementName="offers")]
		[XmlArrayItem(ElementName="offer")]
		public Offer[] Offers
		{
			get{ return offers; }
			set{ offers = value; }
		}
		
		[XmlArray(ElementName="agreements")]
		[XmlArrayItem(ElementName="agreement")]
		public byte[][] Agreements
		{
			get{ return agreements; }
			set{ agreements = value; }
		}
	}
	
	/// <summary>
	/// This type is named File inside htp3.model. Any file that imports this namespace together
	/// with System.IO must write System.IO.File in full.
	/// </summary>
	public class File
	{
		//! path of the file
		private string path;

		private Block block;
		private Block thumbnail;

		[XmlElement(ElementName="path")]
		public string Path
		{
			get { return path; }
			set { path = value; }
		}
		
		[XmlElement(ElementName="block")]
		public Block Block
		{
			get { return block; }
			set { block = value; }
		}
		
		[XmlElement(ElementName="thumbnail")]
		public Block Thumbnail
		{
			get { return thumbnail; }
			set { thumbnail = value; }
		}


		/// <summary>
		/// XmlSerializer requires a public parameterless constructor to build instances when
		/// reading.
		/// </summary>
		public File()
		{
		}
	}
}
