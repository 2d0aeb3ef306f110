/*
 * Document entry that adds nothing to the file-system object it extends.
 */
namespace Belveza.DMS.EloNativeClient
{
    public class DocumentObject : FileSystemObject
    {
		public DocumentObject()
		{

		}
	}
}
