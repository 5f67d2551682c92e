namespace htp3.scheduler.model
{
	//! one peer, at an address or host:port, that shares one collection with us
	public class EndpointConnection
	{
		private readonly SchedulerCollection collection;
		private readonly string endpoint;

		public EndpointConnection(SchedulerCollection collection, string endpoint)
		{
			this.collection = collection;
			this.endpoint = endpoint;
		}

		public SchedulerCollection Collection
		{
			get { return collection; }
		}

		public string Endpoint
		{
			get { return endpoint; }
		}
	}
}
