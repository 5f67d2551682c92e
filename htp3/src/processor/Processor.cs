using System.Threading;

namespace htp3.processor
{
	//! Processor hosts a process: OnStart, then Process on its own thread, and OnStop when stopped
	public abstract class Processor
	{
		private volatile bool isStarted;
		private Thread thread;

		//! resets the processor to its stopped state
		protected void Initialize()
		{
			isStarted = false;
			thread = null;
		}

		//! true from Start until Stop; Process runs while it is true
		public bool IsStarted
		{
			get { return isStarted; }
		}

		public abstract void OnStart();
		public abstract void Process();
		public abstract void OnStop();

		public void Start()
		{
			if (isStarted) return;
			OnStart();
			isStarted = true;
			thread = new Thread(Process);
			thread.IsBackground = true;
			thread.Start();
		}

		public void Stop()
		{
			if (!isStarted) return;
			isStarted = false;
			OnStop();
			thread.Join();
		}
	}
}
