/*
 * Shared interfaces that declare no members, INamedObject with a name and CaseIgnore, and the
 * archive object kinds.
 */
namespace Belveza.DMS.EloNativeClient
{
	public interface IArchiveStorage
	{
	}

	public interface IArchiveObject
	{
	}

	public interface IFileSystemObject
	{
	}

	public interface INamedObject
	{
		bool CaseIgnore { get; }

		string Name { get; }
	}

	public enum ArchiveObjectTypes
	{
		Folder,
		Document,
		Note
	}
}
