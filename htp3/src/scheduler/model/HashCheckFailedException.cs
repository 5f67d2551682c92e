/*
 * An exception that holds an expected and a received byte array, set once in the constructor and
 * exposed read-only.
 */
using System;
using htp3.model;
using htp3.util;

namespace htp3.scheduler.model
{
	public class HashCheckFailedException : Exception
	{
		private readonly byte[] expected;
		private readonly byte[] received;

		/// <summary>
		/// No message is passed to the base Exception, and both arrays are kept by reference, not
		/// copied.
		/// </summary>
		public HashCheckFailedException(byte[] expected, byte[] received)
		{
			this.expected = expected;
			this.received = received;
		}

		public byte[] Expected
		{
			get { return expected; }
		}
		
		public byte[] Received
		{
			get { return received; }
		}
	}
}
