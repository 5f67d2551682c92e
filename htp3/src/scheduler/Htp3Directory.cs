using System;
using System.Net;
using htp3.model;
using htp3.slinger;
using htp3.util;

namespace htp3.scheduler
{
	//! Htp3Directory talks HTTP and XML to a directory at its URL prefix
	public class Htp3Directory
	{
		private readonly string urlPrefix;

		public Htp3Directory(string urlPrefix)
		{
			this.urlPrefix = urlPrefix;
		}

		//! registers a new collection; the receipt holds its Id and expiration
		public Receipt RegisterCollection(Collection collection)
		{
			return (Receipt)Serializer.DeserializeObject(Post("register", Serializer.SerializeObject(collection)), typeof(Receipt));
		}

		//! the upload credentials for the blocks of a registration that storage does not hold yet
		public StorageCredentials GetStorageCredentials(byte[] registrationId)
		{
			return (StorageCredentials)Serializer.DeserializeObject(
				Get("credentials?registration=" + ByteEncoding.BytesToHex(registrationId)), typeof(StorageCredentials));
		}

		//! tells the directory that this peer shares the collection on a port
		public void RegisterEndpoint(byte[] collectionId, int port)
		{
			Post(string.Format("endpoints?collection={0}&port={1}", ByteEncoding.BytesToHex(collectionId), port), new byte[0]);
		}

		//! the host:port endpoints of the peers that share the collection
		public string[] GetEndpoints(byte[] collectionId)
		{
			return (string[])Serializer.DeserializeObject(
				Get("endpoints?collection=" + ByteEncoding.BytesToHex(collectionId)), typeof(string[]));
		}

		private byte[] Get(string path)
		{
			using (WebClient client = new WebClient())
				return client.DownloadData(urlPrefix + path);
		}

		private byte[] Post(string path, byte[] body)
		{
			using (WebClient client = new WebClient())
				return client.UploadData(urlPrefix + path, "POST", body);
		}
	}
}
