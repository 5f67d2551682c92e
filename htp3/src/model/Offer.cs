using System;
using System.Xml.Serialization;
using htp3.util;

namespace htp3.model
{
	//! Offer is an agreement on what would be transfered
	/*!
		When Alice wants to transfer a large set of files to Bob, there will be
		more than one transfer involved. The goal of the offer is to provide
		a mechanism for Alice to communicate to Bob about what she wants to
		send. Bob will agree or disagree with the offer.
		
		There are three parts of the offer: Transfers, Expiration, and Id.
		
		The Transfers section represent the array of transfers.
		
		\m_div{link-boxes}
		\ref Transfer "[See also]"
		\m_enddiv
	*/
	public class Offer
	{
		//! the unique ID of the offer
		/*!
			When Alice sends an offer to Bob, she creates a positively unique ID
			to represent the offer. When Bob agrees to the offer, he sends Alice
			an agreements response that includes the Id.
		*/
		private byte[] id;

		//! the time after which the offer has expired
		/*!
			When Alice sends an offer to Bob, she sets the expiration time.
			This keeps Alice from having to keep a list of offers forever,
			because she can expire them after so long. Bob will also know
			not to accept an expired offer.
		*/
		private DateTime expiration;

		//! the array of transfers to be made
		/*!
			When Alice sends an offer to Bob, she includes a list of the
			the transfers she wants to make to Bob as part of the offer.
		*/
		private Transfer[] transfers;

		/// <summary>
		/// The element names below make up the XML exchanged between peers, so renaming one breaks
		/// peers still using the old name. The agreement sent back carries this Id.
		/// </summary>
		[XmlElement(ElementName="id")]
		public byte[] Id
		{
			get{ return id; }
			set{ id = value; }
		}
		
		/// <summary>
		/// XmlSerializer writes this as an xs:dateTime value. A peer compares it against its own
		/// clock to reject an expired offer.
		/// </summary>
		[XmlElement(ElementName="expiration")]
		public DateTime Expiration
		{
			get{ return expiration; }
			set{ expiration = value; }
		}
		
		/// <summary>
		/// Written as a "transfers" element holding one "transfer" element per entry.
		/// </summary>
		[XmlArrayItem(ElementName="transfer")]
		[XmlArray(ElementName="transfers")]
		public Transfer[] Transfers
		{
			get{ return transfers; }
			set{ transfers = value; }
		}
	}
}
