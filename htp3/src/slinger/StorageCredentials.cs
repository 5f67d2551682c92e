/*
 * StorageCredentials is the XML answer to GetStorageCredentials: how many bytes storage holds
 * already, and one StorageCredential for each block still to upload. Each credential carries the
 * block id and the form values for its upload.
 */
using System.Xml.Serialization;

namespace htp3.slinger
{
	//! what block storage already holds of a registration, and the credentials to upload the rest
	[XmlRoot(ElementName="storageCredentials")]
	public class StorageCredentials
	{
		/// <summary>
		/// This counts bytes already in storage; the blocks it covers get no credential.
		/// </summary>
		private long bytesUploaded;
		private StorageCredential[] credentials;

		[XmlElement(ElementName="bytesUploaded")]
		public long BytesUploaded
		{
			get{ return bytesUploaded; }
			set{ bytesUploaded = value; }
		}

		[XmlArray(ElementName="credentials")]
		[XmlArrayItem(ElementName="credential")]
		public StorageCredential[] Credentials
		{
			get{ return credentials; }
			set{ credentials = value; }
		}
	}

	//! the form values of one block's upload to storage
	public class StorageCredential
	{
		private byte[] blockId;
		private string awsPostUrl;
		private string awsUploadKey;
		private string awsAccessKeyId;
		private string awsPolicy;
		private string awsSignature;

		/// <summary>
		/// The XML element names drop the Aws prefix of the property names, so a rename must keep
		/// the ElementName values.
		/// </summary>
		[XmlElement(ElementName="blockId")]
		public byte[] BlockId
		{
			get{ return blockId; }
			set{ blockId = value; }
		}

		[XmlElement(ElementName="postUrl")]
		public string AwsPostUrl
		{
			get{ return awsPostUrl; }
			set{ awsPostUrl = value; }
		}

		[XmlElement(ElementName="uploadKey")]
		public string AwsUploadKey
		{
			get{ return awsUploadKey; }
			set{ awsUploadKey = value; }
		}

		[XmlElement(ElementName="accessKeyId")]
		public string AwsAccessKeyId
		{
			get{ return awsAccessKeyId; }
			set{ awsAccessKeyId = value; }
		}

		[XmlElement(ElementName="policy")]
		public string AwsPolicy
		{
			get{ return awsPolicy; }
			set{ awsPolicy = value; }
		}

		[XmlElement(ElementName="signature")]
		public string AwsSignature
		{
			get{ return awsSignature; }
			set{ awsSignature = value; }
		}
	}
}
