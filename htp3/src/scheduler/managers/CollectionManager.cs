using System;
using System.Collections.Generic;
using htp3.scheduler.model;
using htp3.util;

namespace htp3.scheduler.managers
{
	//! CollectionManager manages Collections, which define local synced files
	public class CollectionManager
	{
		//! list of known Collections
		private List<SchedulerCollection> collections = new List<SchedulerCollection>();

		//! returns the configured Collections
		public SchedulerCollection[] Collections
		{
			// Returns a copy taken under the lock, so callers can iterate it while collections are
			// added or removed.
			get { lock(collections) return collections.ToArray(); }
		}
		
		//! adds a collection for offers to
		/*!
			\param collection the collection we just discovered
			\param rootPath the path to the root of the thing you want to offer
			\param isReadOnly whether or not the user can just download
		*/
		public SchedulerCollection AddCollection(Scheduler scheduler, htp3.model.Collection collection, string rootPath, bool isReadOnly)
		{
			// Scan runs inside the lock and before Add. A scan that throws leaves nothing added,
			// and other add or remove calls wait until the scan finishes.
			lock(collections)
			{
				SchedulerCollection sharedCollection = new SchedulerCollection(scheduler, collection, rootPath, isReadOnly);

				// A duplicate throws rather than being replaced.
				if (collections.Contains(sharedCollection))
					throw new Exception("Collection already exists");

				sharedCollection.Scan();
				collections.Add(sharedCollection);

				return sharedCollection;
			}
		}
		
		public void RemoveCollection(SchedulerCollection collection)
		{
			lock(collections)
			{
				collections.Remove(collection);
			}
		}

		/// <summary>
		/// Iterates a snapshot array and returns the first match, or null if no Id matches
		/// according to ArrayUtility.Compare.
		/// </summary>
		public SchedulerCollection GetCollection(byte[] collectionId)
		{
			foreach (SchedulerCollection collection in Collections)
				if (ArrayUtility.Compare<byte>(collection.Id, collectionId))
					return collection;
			return null;
		}

		public bool ContainsCollection(byte[] collectionId)
		{
			foreach (SchedulerCollection collection in Collections)
				if (ArrayUtility.Compare<byte>(collection.Id, collectionId))
					return true;
			return false;
		}
	}
}
