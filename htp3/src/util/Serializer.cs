/*
 * Serializer turns model objects into XML bytes and back again for HTTP bodies.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace htp3.util
{
	//! Reads and writes the model objects as XML
	public static class Serializer
	{
		public static byte[] SerializeObject(object value)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				// The serializer is built from the runtime type of the value.
				new XmlSerializer(value.GetType()).Serialize(stream, value);
				return stream.ToArray();
			}
		}

		public static object DeserializeObject(byte[] data, Type type)
		{
			using (MemoryStream stream = new MemoryStream(data))
				return new XmlSerializer(type).Deserialize(stream);
		}
	}
}
