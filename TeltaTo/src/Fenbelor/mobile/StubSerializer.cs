using System.IO;
using TeltaTo.X_CAM_service;

namespace Fenbelor.Mobile
{
	/// <summary>
	/// Serializes the service's own types, which live in the assembly of WebCam.
	/// </summary>
	public class StubSerializer
	{
		public static byte[] serialize(object obj)
		{
			return Serializer.serializeStub(obj);
		}

		public static object deserialize(MemoryStream ms, BinaryReader reader)
		{
			return Serializer.deserializeStub(ms, reader, typeof(WebCam).Assembly);
		}
	}
}
