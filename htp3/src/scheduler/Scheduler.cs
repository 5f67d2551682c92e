/*
 * Scheduler is the request handler of its own Server and also a client of directories and peers.
 * Start launches a background loop that, about once a second, visits every collection that is not
 * stopped. For each one it registers this peer's port with each directory and, unless the
 * collection is read-only or complete, downloads from every other endpoint the directory lists.
 * Peers reach it through ProcessRequest: a handshake's wants create offers, its agreements mark
 * offers as agreed, and a block GET is answered only for an agreed, unexpired offer. The offers
 * dictionary and the agreements set are shared across requests and are guarded by locking offers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Threading;
using htp3.model;
using htp3.net;
using htp3.scheduler.managers;
using htp3.scheduler.model;
using htp3.util;

namespace htp3.scheduler
{
	//! Scheduler shares collections with peers
	/*!
		It serves its collections' blocks on its port, announces them to their
		directories, and fetches the blocks it lacks from the peers the
		directories name: a Handshake with its wants brings Offers, it sends its
		Agreements to the offers that have not expired, then fetches each agreed
		block.
	*/
	public class Scheduler : IRequestHandler
	{
		//! how long an offer holds
		private static readonly TimeSpan OfferLifetime = TimeSpan.FromMinutes(10);
		//! the pause between two rounds with the peers
		private const int RoundInterval = 1000;

		/// <summary>
		/// The port is served, registered with directories each round, and compared in IsSelf to
		/// recognise this peer in endpoint lists.
		/// </summary>
		private readonly int port;
		private readonly Server server = new Server();
		private readonly CollectionManager collectionManager = new CollectionManager();
		private readonly ConnectionManager connectionManager = new ConnectionManager();
		//! the offers made to peers, by hex id, and whether each is agreed
		private readonly Dictionary<string, Offer> offers = new Dictionary<string, Offer>();
		/// <summary>
		/// Hex ids of offers a peer has agreed to; only ids already in offers are added, and they
		/// are removed together with their expired offers.
		/// </summary>
		private readonly HashSet<string> agreements = new HashSet<string>();
		/// <summary>
		/// With ratio 1.5 and a collection of 1000 bytes, SendLimitReached turns true once 1500
		/// bytes have been sent.
		/// </summary>
		private float shareRatio = 1;

		public Scheduler(int port)
		{
			this.port = port;
			// The root "/" with this as handler routes every in-app request path to
			// ProcessRequest.
			server.Configure(port, "/", this);
		}

		public int Port
		{
			get { return port; }
		}

		//! how many times its size a collection is sent before its send limit is reached
		public float ShareRatio
		{
			get { return shareRatio; }
			set { shareRatio = value; }
		}

		public ConnectionManager ConnectionManager
		{
			get { return connectionManager; }
		}

		//! starts serving on the port and working with the peers
		public void Start()
		{
			server.Start();
			// Run never returns, so a background thread keeps it from holding the process open.
			Thread thread = new Thread(Run);
			thread.IsBackground = true;
			thread.Start();
		}

		public SchedulerCollection AddCollection(Collection collection, string rootPath, bool isReadOnly)
		{
			return collectionManager.AddCollection(this, collection, rootPath, isReadOnly);
		}

		public void RestartCollection(SchedulerCollection collection)
		{
			// Only the stopped flag is cleared, so the next round of Run takes the collection up
			// again.
			collection.Restart();
		}

		public void RemoveCollection(SchedulerCollection collection)
		{
			// Stopping first makes a running Download return at its next transfer and makes Answer
			// and SendBlock refuse the collection.
			collection.Stop();
			collectionManager.RemoveCollection(collection);
			connectionManager.RemoveEndpointConnections(collection);
		}

		private void Run()
		{
			while (true)
			{
				foreach (SchedulerCollection collection in collectionManager.Collections)
					if (!collection.IsStopped)
						Work(collection);
				// The pause is RoundInterval milliseconds between rounds.
				Thread.Sleep(RoundInterval);
			}
		}

		private void Work(SchedulerCollection collection)
		{
			foreach (string urlPrefix in collection.Collection.Directories ?? new string[0])
			{
				try
				{
					Htp3Directory directory = new Htp3Directory(urlPrefix);
					// The endpoint is registered every round, even for read-only or complete
					// collections, so that peers can still find their source.
					directory.RegisterEndpoint(collection.Id, port);
					if (collection.IsReadOnly || collection.IsComplete) continue;
					foreach (string endpoint in directory.GetEndpoints(collection.Id))
						if (!IsSelf(endpoint))
							Download(collection, endpoint);
				}
				catch (Exception e)
				{
					// A failing directory or peer is only logged, and the loop goes on with the
					// next directory.
					Debug.WriteLine(string.Format("Scheduler: Work(): {0}: {1}", urlPrefix, e.Message));
				}
			}
		}

		private bool IsSelf(string endpoint)
		{
			// The last colon splits "[::1]:8080" into "[::1]" and "8080"; the brackets are trimmed
			// before parsing, so a loopback address on our own port counts as self.
			int colon = endpoint.LastIndexOf(':');
			return endpoint.Substring(colon + 1) == port.ToString()
				&& IPAddress.IsLoopback(IPAddress.Parse(endpoint.Substring(0, colon).Trim('[', ']')));
		}

		//! fetches the blocks the collection lacks from one peer
		private void Download(SchedulerCollection collection, string endpoint)
		{
			string peer = "http://" + endpoint + "/";
			Handshake wants = new Handshake();
			wants.Wants = new byte[][] { collection.Id };
			Handshake answer = Exchange(peer, wants);
			// The peer is recorded only after it has answered the handshake.
			connectionManager.AddEndpointConnection(collection, endpoint);

			List<Offer> agreed = new List<Offer>();
			// Expired offers are dropped, with both sides compared in UTC.
			foreach (Offer offer in answer.Offers ?? new Offer[0])
				if (offer.Expiration.ToUniversalTime() > DateTime.UtcNow)
					agreed.Add(offer);
			if (agreed.Count == 0) return;
			Handshake agreement = new Handshake();
			agreement.Agreements = agreed.ConvertAll(o => o.Id).ToArray();
			// The answer to the agreement handshake is not used; the peer's Answer has only to
			// mark the ids as agreed.
			Exchange(peer, agreement);

			using (WebClient client = new WebClient())
				foreach (Offer offer in agreed)
					foreach (Transfer transfer in offer.Transfers ?? new Transfer[0])
					{
						if (collection.IsStopped) return;
						if (!ArrayUtility.Compare(transfer.CollectionId, collection.Id)) continue;
						// A block that the collection holds nowhere gives an empty array, for
						// which TrueForAll is true, so it is skipped as well.
						if (Array.TrueForAll(collection.FindBlocksById(transfer.BlockId), b => b.Have)) continue;
						// The "block/{offer}/{block}" form matches the four-part split in
						// ProcessRequest.
						byte[] data = client.DownloadData(peer + "block/" + ByteEncoding.BytesToHex(offer.Id)
							+ "/" + ByteEncoding.BytesToHex(transfer.BlockId));
						try
						{
							collection.Write(transfer.BlockId, data);
						}
						catch (HashCheckFailedException)
						{
							// A block that fails its hash check is logged and skipped, and the
							// remaining transfers go on.
							Debug.WriteLine(string.Format("Scheduler: Download(): {0}: a block failed its hash check", endpoint));
						}
					}
		}

		private static Handshake Exchange(string peer, Handshake handshake)
		{
			using (WebClient client = new WebClient())
				return (Handshake)Serializer.DeserializeObject(
					client.UploadData(peer + "handshake", "POST", Serializer.SerializeObject(handshake)), typeof(Handshake));
		}

		//! answers a peer: handshakes, and the blocks of agreed offers
		public int ProcessRequest(Connection connection, string method, string path, byte[] body, out byte[] responseBody)
		{
			responseBody = null;
			if (method == "POST" && path == "/handshake")
			{
				Handshake handshake = (Handshake)Serializer.DeserializeObject(body, typeof(Handshake));
				responseBody = Serializer.SerializeObject(Answer(handshake, connection.RemoteIP));
				return 200;
			}
			// "/block/ab/cd" splits into "", "block", "ab" and "cd", which makes four parts.
			string[] parts = path.Split('/');
			if (method == "GET" && parts.Length == 4 && parts[1] == "block")
			{
				responseBody = SendBlock(parts[2], ByteEncoding.HexToBytes(parts[3]));
				// A null body from SendBlock means the offer or block was refused, which is
				// answered with 403.
				return responseBody == null ? 403 : 200;
			}
			return 404;
		}

		private Handshake Answer(Handshake handshake, string remoteIP)
		{
			Handshake answer = new Handshake();
			List<Offer> made = new List<Offer>();
			lock (offers)
			{
				// The keys are copied, because entries are removed while the loop runs.
				foreach (string id in new List<string>(offers.Keys))
					if (offers[id].Expiration < DateTime.UtcNow)
					{
						offers.Remove(id);
						agreements.Remove(id);
					}
				foreach (byte[] id in handshake.Agreements ?? new byte[0][])
					if (offers.ContainsKey(ByteEncoding.BytesToHex(id)))
						agreements.Add(ByteEncoding.BytesToHex(id));
				// Each wanted collection gets one new offer listing every leaf block it holds;
				// unknown, stopped or over-limit collections get none.
				foreach (byte[] want in handshake.Wants ?? new byte[0][])
				{
					SchedulerCollection collection = collectionManager.GetCollection(want);
					if (collection == null || collection.IsStopped || collection.SendLimitReached) continue;
					connectionManager.AddEndpointConnection(collection, remoteIP);
					List<Transfer> transfers = new List<Transfer>();
					foreach (ISchedulerBlock block in collection.LeafBlocks)
						if (block.Have)
						{
							Transfer transfer = new Transfer();
							transfer.CollectionId = collection.Id;
							transfer.BlockId = block.Id;
							transfers.Add(transfer);
						}
					Offer offer = new Offer();
					// A random GUID gives the offer id, and the id is stored under its hex form.
					offer.Id = Guid.NewGuid().ToByteArray();
					offer.Expiration = DateTime.UtcNow + OfferLifetime;
					offer.Transfers = transfers.ToArray();
					offers[ByteEncoding.BytesToHex(offer.Id)] = offer;
					made.Add(offer);
				}
			}
			answer.Offers = made.ToArray();
			return answer;
		}

		//! the block's data when an agreed, unexpired offer holds it and the send limit allows
		private byte[] SendBlock(string offerId, byte[] blockId)
		{
			Offer offer;
			lock (offers)
				if (!agreements.Contains(offerId) || !offers.TryGetValue(offerId, out offer) || offer.Expiration < DateTime.UtcNow)
					return null;
			// Only a block listed in this offer's transfers can be fetched with it.
			Transfer transfer = Array.Find(offer.Transfers, t => ArrayUtility.Compare(t.BlockId, blockId));
			SchedulerCollection collection = transfer == null ? null : collectionManager.GetCollection(transfer.CollectionId);
			if (collection == null || collection.IsStopped || collection.SendLimitReached) return null;
			ISchedulerBlock block = SchedulerBlock.GetFirstHaveBlock(collection.FindBlocksById(blockId));
			if (block == null) return null;
			byte[] data = block.Read();
			// The bytes are counted toward SendLimitReached once the read has succeeded.
			collection.AddBytesSent(data.Length);
			return data;
		}
	}
}
