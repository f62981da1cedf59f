/*
 * Deep-copies a value through a binary serialization round trip in memory. The type check runs
 * before the null check, so even a null of a non-serializable type throws.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace  Talderia.Dorsavan.Navigation
{
	public static class ObjectCopier
	{
		public static T Clone<T>(T source)
		{
			if(!typeof(T).IsSerializable)
				throw new ArgumentException("The type must be serializable.", "source");

			if(ReferenceEquals(source, null))
				return default(T);

			IFormatter formatter = new BinaryFormatter();
			Stream stream = new MemoryStream();
			using(stream)
			{
				formatter.Serialize(stream, source);
				// Rewind so deserialization reads from the start of what was just written.
				stream.Seek(0, SeekOrigin.Begin);
				return (T)formatter.Deserialize(stream);
			}
		}
	}
}
