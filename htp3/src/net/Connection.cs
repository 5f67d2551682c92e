using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace htp3.net
{
	//! Connection reads one HTTP/1.x request from a socket and writes its response
	public class Connection
	{
		private readonly Server server;
		private readonly Socket socket;
		private readonly IRequestHandler requestHandler;

		public Connection(Server server, Socket socket, IRequestHandler requestHandler)
		{
			this.server = server;
			this.socket = socket;
			this.requestHandler = requestHandler;
		}

		//! the address of the peer at the other end, or "" once the peer has reset the connection
		public string RemoteIP
		{
			get
			{
				// Mono asks the socket each time, and after a reset it throws or gives null.
				try
				{
					IPEndPoint remote = (IPEndPoint)socket.RemoteEndPoint;
					return remote == null ? "" : remote.Address.ToString();
				}
				catch (SocketException)
				{
					return "";
				}
			}
		}

		//! reads the request line, the headers and a Content-Length body, and answers them
		public void ProcessOneRequest()
		{
			using (NetworkStream network = new NetworkStream(socket, false))
			using (BufferedStream stream = new BufferedStream(network))
			{
				string[] requestLine = ReadLine(stream).Split(' ');
				if (requestLine.Length != 3 || !requestLine[2].StartsWith("HTTP/1."))
				{
					WriteResponse(stream, 400, new byte[0]);
					return;
				}
				int contentLength = 0;
				string header;
				while ((header = ReadLine(stream)).Length > 0)
				{
					int colon = header.IndexOf(':');
					if (colon > 0 && string.Compare(header.Substring(0, colon).Trim(), "Content-Length", true) == 0)
						contentLength = int.Parse(header.Substring(colon + 1).Trim());
				}
				byte[] body = new byte[contentLength];
				for (int read = 0; read < contentLength; )
				{
					int count = stream.Read(body, read, contentLength - read);
					if (count == 0) throw new IOException("Connection closed before the end of the body");
					read += count;
				}
				byte[] responseBody = new byte[0];
				int status = 404;
				if (server.IsVirtualPathInApp(requestLine[1]))
					status = requestHandler.ProcessRequest(this, requestLine[0], requestLine[1], body, out responseBody);
				WriteResponse(stream, status, responseBody ?? new byte[0]);
			}
		}

		private static string ReadLine(Stream stream)
		{
			StringBuilder line = new StringBuilder();
			int c;
			while ((c = stream.ReadByte()) != -1 && c != '\n')
				if (c != '\r')
					line.Append((char)c);
			return line.ToString();
		}

		private static void WriteResponse(Stream stream, int status, byte[] body)
		{
			string head = string.Format("HTTP/1.1 {0} {1}\r\nContent-Type: application/octet-stream\r\nContent-Length: {2}\r\nConnection: close\r\n\r\n",
				status, ((HttpStatusCode)status).ToString(), body.Length);
			byte[] headBytes = Encoding.ASCII.GetBytes(head);
			stream.Write(headBytes, 0, headBytes.Length);
			stream.Write(body, 0, body.Length);
			stream.Flush();
		}
	}
}
