/*
 * Holds static revision and URL strings; the private constructor prevents instances.
 */
namespace WiCenterShared
{
	public sealed class RevisionInfo_WiCenter
	{
		private RevisionInfo_WiCenter()
		{
		}

		public static string Revision = "22391";

		public static string URL = "http://svn.example/svn/trunk/applications/WiCenterGate/RevisionInfo";

	}
}
