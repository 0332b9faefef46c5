using TalriTro.Replication;
using TalriTro.Log;
using TalriTro.WiCenter.Core;

namespace TalriTro.WiCenterAPI
{
   /// <summary>
   /// This class represents the device manager that is responsible for managing
   /// the devices that are within the TerminalPro core service.
   /// </summary>
   [ReplicationClientItem()]
   public sealed class DeviceManager : RemoteManager
   {
      #region Private_Data
      /// <summary>
      /// Set only on a disposing call. A call from the finalizer path leaves it false.
      /// </summary>
      private volatile bool _alreadyDisposed; // used to ensure we dispose the code fully only once...  
      #endregion

      #region Dispose

      protected override void Dispose(bool isDisposing)
      {
         if (!_alreadyDisposed)
         {
            if (isDisposing)
            {
               _alreadyDisposed = true;
            }
         }

         // base.Dispose runs on every call, including repeats, so the guard covers only this
         // class's own work.
         base.Dispose(isDisposing);
      }

      #endregion
   }
}
