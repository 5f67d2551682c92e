using System;
using System.Xml.Serialization;

namespace htp3.model
{
	//! Collection is a set of files registered with one or more directories
	/*!
		An .htp3 file is a Collection written as XML. Id and Expiration are
		assigned when the collection is registered.
	*/
	[XmlRoot(ElementName="collection")]
	public class Collection
	{
		private byte[] id;
		private string name;
		private DateTime expiration;
		//! the URL prefixes of the directories that know the collection
		private string[] directories;
		private File[] files;

		[XmlElement(ElementName="id")]
		public byte[] Id
		{
			get{ return id; }
			set{ id = value; }
		}

		[XmlElement(ElementName="name")]
		public string Name
		{
			get{ return name; }
			set{ name = value; }
		}

		[XmlElement(ElementName="expiration")]
		public DateTime Expiration
		{
			get{ return expiration; }
			set{ expiration = value; }
		}

		[XmlArray(ElementName="directories")]
		[XmlArrayItem(ElementName="directory")]
		public string[] Directories
		{
			get{ return directories; }
			set{ directories = value; }
		}

		[XmlArray(ElementName="files")]
		[XmlArrayItem(ElementName="file")]
		public File[] Files
		{
			get{ return files; }
			set{ files = value; }
		}
	}
}
