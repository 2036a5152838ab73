using System;
using System.Net;

namespace AT.Helpers
{
	/// <summary>
	/// A WebClient that allows a timeout to be set
	/// </summary>
	public class TimeoutWebClient : WebClient
	{
		private readonly int timeout;

		/// <summary>
		/// Constructs a new TimeoutWebClient
		/// </summary>
		/// <param name="timeout">The timeout in miliseconds</param>
		public TimeoutWebClient(int timeout = 10000)
		{
			this.timeout = timeout;
		}

		/// <summary>
		/// Handles when a WebRequest is retrieved so it can set the timeout
		/// </summary>
		/// <param name="address">The address of the request</param>
		protected override WebRequest GetWebRequest(Uri address)
		{
			var request = base.GetWebRequest(address);
			// Each request made through this client gets the timeout in milliseconds. The default
			// of 10000 is 10 seconds.
			request.Timeout = timeout;
			return request;
		}
	}
}
