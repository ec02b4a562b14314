/*
 * Converts objects to and from JSON text with DataContractJsonSerializer through an in-memory
 * stream.
 */
using System.IO;
using System.Runtime.Serialization.Json;

namespace NativeDsqSignatureApp
{
    public static class JSON
	{
		public static string Serialize<T>(T obj)
		{
			string json = string.Empty;

			using (MemoryStream ms = new MemoryStream ())
			{
				DataContractJsonSerializer serializer = new DataContractJsonSerializer (typeof(T));
				serializer.WriteObject (ms, obj);
				// Rewinds so the reader starts at the beginning of what was just written.
				ms.Position = 0;
				var sr = new StreamReader (ms);
				json = sr.ReadToEnd ();
			}

			return json;
		}

		public static T Deserialize<T>(string json)
		{
		    var obj = default(T);

			using (MemoryStream ms = new MemoryStream ())
			{
				DataContractJsonSerializer serializer = new DataContractJsonSerializer (typeof(T));
				var sw = new StreamWriter (ms);
				sw.Write (json);
				// Flush pushes the buffered text into the stream before rewinding; without it
				// ReadObject would see an empty or partial stream.
				sw.Flush ();
				ms.Position = 0;
				obj = (T)serializer.ReadObject (ms);
			}

			return obj;
		}
	}
}
