/*
 * Folder entry that adds nothing to the file-system object it extends.
 */
namespace Belveza.DMS.EloNativeClient
{
    public class FolderObject : FileSystemObject
    {
		public FolderObject()
		{
		}
	}
}
