using System;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using htp3.processor;

namespace htp3.net
{
	//! Server is an HTTP process host
	public class Server : Processor
	{
		//! the port the server will bind to
		private int port;
		
		//! the object that handles the requests that ASP.NET receives
		private IRequestHandler requestHandler;
		
		//! the non-normalized path of the application
		private string virtualPath;

		//! the lower-cased normalized path of the applcation
		private string lowerCasedVirtualPath;

		//! the lower-cased normalized path of the applcation, with a trailing slash
		private string lowerCasedVirtualPathWithTrailingSlash;

		//! the listening socket
		private Socket listeningSocket;

		//! the callback handler for when we accept a socket
		private WaitCallback onSocketAccept;

		//! configures the server object
		/*!
			\param port the port the server will listen on
			\param virtualPath the virtual path associated with the server,
				gets passed to the appropriate request handlers when we get
				requests
			\param requestHandler the request handler object responsible for
				fielding requests that end up here
		*/
		public void Configure(int port, string virtualPath, IRequestHandler requestHandler)
		{
			this.port = port;
			this.virtualPath = virtualPath;
			this.requestHandler = requestHandler;
			this.lowerCasedVirtualPath = CultureInfo.InvariantCulture.TextInfo.ToLower(virtualPath);
			// The slash is added before lower-casing, so "/App" gives "/app" and "/app/". A
			// virtual path of "/" gives "/" for both.
			this.lowerCasedVirtualPathWithTrailingSlash = virtualPath.EndsWith("/") ? virtualPath : virtualPath + "/";
			this.lowerCasedVirtualPathWithTrailingSlash = CultureInfo.InvariantCulture.TextInfo.ToLower(this.lowerCasedVirtualPathWithTrailingSlash);
			// One delegate is created here and reused for every accepted socket.
			this.onSocketAccept = new WaitCallback(OnSocketAccept);
			// Called last so the path fields are already set when the base class starts.
			base.Initialize();
		}

		//! the normalized virtual path (lower case with trailing slash) for this application
		public string NormalizedVirtualPath
		{
			get { return lowerCasedVirtualPathWithTrailingSlash; }
		}


		//! the port the server will bind to
		public int Port
		{
			get { return port; }
		}

		//! the non-normalized path of the application
		public string VirtualPath
		{
			get { return virtualPath; }
		}
		
		//! returns true if the given path refers to a file under this virtual path
		public bool IsVirtualPathInApp(string path)
		{
			if (path == null) return false;
			
			// this is kind of a crappy hack, but mono behaves nice
			// and windows doesn't
			if (this.virtualPath == "/" && path.StartsWith("/")) return true;

			path = CultureInfo.InvariantCulture.TextInfo.ToLower(path);

			// "/app/x" and "/app" match, but "/apple" does not, because of the trailing slash.
			if (path.StartsWith(this.lowerCasedVirtualPathWithTrailingSlash))
				return true;
			else if (path == this.lowerCasedVirtualPath)
				return true;
			else
				return false;
		}

		//! returns true if the given path refers to the root path of the application
		public bool IsVirtualPathAppPath(string path)
		{
			if (path == null) return false;

			path = CultureInfo.InvariantCulture.TextInfo.ToLower(path);
			return path == this.lowerCasedVirtualPath || path == this.lowerCasedVirtualPathWithTrailingSlash;
		}

		//! used as a thread delegate for sockets that get accepted
		private void OnSocketAccept(object acceptedSocket)
		{
			// Each accepted socket serves exactly one request. The finally block shuts it down and
			// closes it even when processing throws; a socket the client has already reset cannot
			// be shut down, and is closed all the same.
			Socket socket = (Socket)acceptedSocket;
			Connection connection = new Connection(this, socket, this.requestHandler);
			Debug.WriteLine(String.Format("Server: OnSocketAccept() from {0}", connection.RemoteIP));
			try
			{
				connection.ProcessOneRequest();
			}
			catch (Exception e)
			{
				Debug.WriteLine(String.Format("Server: OnSocketAccept(): {0}: Exception: {1}", connection.RemoteIP, e.Message));
			}
			finally
			{
				try
				{
					socket.Shutdown(SocketShutdown.Both);
				}
				catch
				{
				}
				socket.Close();
			}
		}

		//! Called when the process host starts
		public override void OnStart()
		{
			// IPv4 only, bound on all interfaces.
			this.listeningSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			this.listeningSocket.Bind(new IPEndPoint(IPAddress.Any, this.port));
			// Asks for the largest backlog; the operating system caps it to its own limit.
			this.listeningSocket.Listen(int.MaxValue);
			
			Debug.WriteLine("Server: started");
		}



		//! Called when the process is actually started and is ready to process
		public override void Process()
		{
			Debug.WriteLine("Server: Process() started");
			while (IsStarted)
			{
				try
				{
					// Accept blocks. Handing the socket to the thread pool lets this loop return
					// to accepting at once.
					Socket s = this.listeningSocket.Accept();
					ThreadPool.QueueUserWorkItem(this.onSocketAccept, s);
				}
				catch
				{
					// Any accept failure, including the socket being closed by OnStop, waits 100
					// ms and then rechecks IsStarted.
					Thread.Sleep(100);
				}
			}
			Debug.WriteLine("Server: Process() stopped");
		}

		//! Called when the process host stops
		public override void OnStop()
		{
			try
			{
				// Closing the socket makes a blocked Accept in Process throw, so that loop can see
				// IsStarted and exit.
				this.listeningSocket.Close();
			}
			catch
			{
			}
			finally
			{
				this.listeningSocket = null;
			}

			Debug.WriteLine("Server: stopped");
		}
	}
}
