/*
 * Receipt is the XML answer to RegisterCollection, carrying the collection's id, a registration id
 * and an expiration.
 */
using System;
using System.Xml.Serialization;

namespace htp3.slinger
{
	//! the directory's answer to a collection registration
	[XmlRoot(ElementName="receipt")]
	public class Receipt
	{
		private byte[] collectionId;
		/// <summary>
		/// GetStorageCredentials sends this id in hex to ask for upload credentials.
		/// </summary>
		private byte[] registrationId;
		private DateTime expiration;

		[XmlElement(ElementName="collectionId")]
		public byte[] CollectionId
		{
			get{ return collectionId; }
			set{ collectionId = value; }
		}

		//! the owner's key to the registration
		[XmlElement(ElementName="registrationId")]
		public byte[] RegistrationId
		{
			get{ return registrationId; }
			set{ registrationId = value; }
		}

		[XmlElement(ElementName="expiration")]
		public DateTime Expiration
		{
			get{ return expiration; }
			set{ expiration = value; }
		}
	}
}
