namespace WiCenterShared
{
	public sealed class RevisionInfo_WiCenter
	{
		/// <summary>
		/// Not instantiable; only the static fields are used.
		/// </summary>
		private RevisionInfo_WiCenter()
		{}
		/// <summary>Revision for Assembly: WiCenterSDK</summary>
		public static string Revision = "22391";
		/// <summary>SVN URL for Assembly: WiCenterSDK</summary>
		public static string URL = "http://svn-server.example/svn/trunk/applications/WiCenterGate/RevisionInfo";
	}
}
