// Stand-in for the Belveza DMS object library (Belveza.DMS.ObjectLibrary): the base of the objects that a
// repository stores; Update hands the object to its repository.
namespace Belveza.DMS.ObjectLibrary
{
	public class DmsBaseObject : IDmsBaseObject
	{
		private IDmsRepository m_repository = null;

		public DmsBaseObject()
		{
		}

		public IDmsRepository Repository
		{
			get { return m_repository; }
			set { m_repository = value; }
		}

		public void Update()
		{
			if (m_repository != null)
				m_repository.Update(this);
		}
	}
}
