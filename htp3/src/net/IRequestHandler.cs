namespace htp3.net
{
	//! IRequestHandler answers the requests that a Server's connections read
	public interface IRequestHandler
	{
		//! handles one request
		/*!
			\param connection the connection the request came in on
			\param method the HTTP method
			\param path the request path, with its query
			\param body the request body, empty when there is none
			\param responseBody set to the body of the response
			\returns the HTTP status code of the response
		*/
		int ProcessRequest(Connection connection, string method, string path, byte[] body, out byte[] responseBody);
	}
}
