/*
 * Exposes a revision string and a source location as static fields.
 */
namespace WiCenterShared
{
   public sealed class RevisionInfo_WiCenter
   {
      /// <summary>
      /// The private constructor keeps other classes from creating instances.
      /// </summary>
      private RevisionInfo_WiCenter() { }

      public static string Revision = "22391";
      public static string URL = "http://build-server.example/svn/trunk/applications/WiCenterGate/RevisionInfo";
   }
}
