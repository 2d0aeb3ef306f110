/*
 * Archive object that may point to its storage; Update passes itself to that storage's Update, and
 * does nothing while Storage is null.
 */
using System.Runtime.Serialization;

namespace Belveza.DMS.EloNativeClient
{
    public class ArchiveObject : IArchiveObject, ISerializable
    {
		public ArchiveObject()
		{
		}

		private ArchiveBase m_storage = null;

		public ArchiveBase Storage
		{
			get { return m_storage; }
			set { m_storage = value; }
		}

		public void Update()
		{
			if (m_storage != null)
				m_storage.Update(this);
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{

		}
	}
}
