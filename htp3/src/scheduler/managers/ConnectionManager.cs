/*
 * ConnectionManager keeps one list of (collection, endpoint) pairs behind a lock, and both the
 * download path and the request-answering path add to it. Collections are matched by Equals, which
 * compares their ids.
 */
using System.Collections.Generic;
using htp3.scheduler.model;

namespace htp3.scheduler.managers
{
	//! ConnectionManager keeps the peers each collection is shared with
	public class ConnectionManager
	{
		private readonly List<EndpointConnection> connections = new List<EndpointConnection>();

		public EndpointConnection[] FindEndpointConnectionsByCollection(SchedulerCollection collection)
		{
			lock (connections)
				return connections.FindAll(c => c.Collection.Equals(collection)).ToArray();
		}

		//! records a peer of the collection, once
		public void AddEndpointConnection(SchedulerCollection collection, string endpoint)
		{
			// The check and the add are made under one lock, so a pair is never stored twice.
			lock (connections)
				if (!connections.Exists(c => c.Collection.Equals(collection) && c.Endpoint == endpoint))
					connections.Add(new EndpointConnection(collection, endpoint));
		}

		public void RemoveEndpointConnections(SchedulerCollection collection)
		{
			lock (connections)
				connections.RemoveAll(c => c.Collection.Equals(collection));
		}
	}
}
