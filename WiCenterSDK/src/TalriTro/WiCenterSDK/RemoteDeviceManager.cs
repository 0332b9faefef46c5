using System;
using System.Collections.Generic;
using TalriTro;
using TalriTro.WiCenter;
using TalriTro.WiCenter.Core;
using TalriTro.Replication;
using TalriTro.WindowsAPI;

namespace TalriTro.WiCenterSDK
{
	/// <summary>
	/// Holds the wireless protocols reported by all adapter managers and answers device queries
	/// over them.
	/// </summary>
	[ReplicationServerItemAttribute]
	[ReplicationSingleInstanceAttribute]
	public sealed class RemoteDeviceManager : RemoteManager
	{
		internal RemoteDeviceManager()
			: base()
		{
			Log.Logging.Add("Creating Remote Device Manager.", Log.MessageLevel.Debug);
		}

		protected override void Dispose(bool isDisposing)
		{
			base.Dispose(isDisposing);
		}

		/// <summary>Adds a wireless protocol to the manager</summary>
		/// <param name="wirelessProtocol">The protocol to add</param>
		internal void AddWirelessProtocol(WirelessProtocol wirelessProtocol)
		{
			// The Contains guards keep the list without duplicates and make removing an absent
			// protocol a no-op.
			if (!WirelessProtocols.Contains(wirelessProtocol))
				WirelessProtocols.Add(wirelessProtocol);
		}

		/// <summary>Removes a wireless protocol from the manager</summary>
		/// <param name="wirelessProtocol">The protocol to remove</param>
		internal void RemoveWirelessProtocol(WirelessProtocol wirelessProtocol)
		{
			if (WirelessProtocols.Contains(wirelessProtocol))
				WirelessProtocols.Remove(wirelessProtocol);
		}

		#region WirelessDevice Handlers

		/// <summary>Gets a list of detected remote wireless devices from the current list of devices</summary>
		public List<RemoteDeviceType> GetDevices<RemoteDeviceType>() where RemoteDeviceType : WirelessDevice
		{
			List<RemoteDeviceType> deviceList;

			deviceList = new List<RemoteDeviceType>();
			try
			{
				WirelessDevices.Lock();
				foreach (WirelessDevice remoteDevice in WirelessDevices)
				{
					if (remoteDevice is RemoteDeviceType)
					{						
						deviceList.Add((RemoteDeviceType)remoteDevice);
					}
				}
			}
			finally
			{
				WirelessDevices.UnLock();
			}
			return (deviceList);
		}

		/// <summary>Gets a list of detected remote wireless devices from the current list of devices specific to the Device Name</summary>
		public List<RemoteDeviceType> GetDevices<RemoteDeviceType>(String deviceName) where RemoteDeviceType : WirelessDevice
		{
			List<RemoteDeviceType> deviceList;

			deviceList = new List<RemoteDeviceType>();
			try
			{
				WirelessDevices.Lock();
				foreach (WirelessDevice remoteDevice in WirelessDevices)
				{
					if (remoteDevice is RemoteDeviceType)
					{
						try
						{
							remoteDevice.WirelessProtocols.Lock();
							foreach (WirelessProtocol aWirelessProtocol in remoteDevice.WirelessProtocols)
							{
								if (aWirelessProtocol.Name == deviceName)
								{
									deviceList.Add((RemoteDeviceType)remoteDevice);
									break;
								}
							}
						}
						finally
						{
							remoteDevice.WirelessProtocols.UnLock();
						}
					}
				}
			}
			finally
			{
				WirelessDevices.UnLock();
			}
			return (deviceList);
		}

		/// <summary>Gets a list of detected remote wireless devices from the current list of devices where the device is currently connected</summary>
		public List<RemoteDeviceType> GetDevices<RemoteDeviceType>(WirelessProtocolConnectionState deviceConnection) where RemoteDeviceType : WirelessDevice
		{
			List<RemoteDeviceType> deviceList;

			deviceList = new List<RemoteDeviceType>();
			try
			{
				WirelessDevices.Lock();
				foreach (WirelessDevice remoteDevice in WirelessDevices)
				{
					if (remoteDevice is RemoteDeviceType)
					{
						try
						{
							remoteDevice.WirelessProtocols.Lock();
							foreach (WirelessProtocol aWirelessProtocol in remoteDevice.WirelessProtocols)
							{
								if (aWirelessProtocol.ConnectionState == deviceConnection)
								{
									deviceList.Add((RemoteDeviceType)remoteDevice);
									break;
								}
							}
						}
						finally
						{
							remoteDevice.WirelessProtocols.UnLock();
						}
					}
				}
			}
			finally
			{
				WirelessDevices.UnLock();
			}
			return (deviceList);
		}

		/// <summary>Gets a list of detected remote wireless device from the current list of devices where the device has the specified authentication status</summary>
		public List<RemoteDeviceType> GetDevices<RemoteDeviceType>(WirelessRadioAuthentication authenticationStatus) where RemoteDeviceType : WirelessDevice
		{
			List<RemoteDeviceType> deviceList;

			deviceList = new List<RemoteDeviceType>();
			try
			{
				WirelessDevices.Lock();
				foreach (WirelessDevice remoteDevice in WirelessDevices)
				{
					if (remoteDevice is RemoteDeviceType)
					{
						try
						{
							remoteDevice.WirelessProtocols.Lock();
							foreach (WirelessProtocol aWirelessProtocol in remoteDevice.WirelessProtocols)
							{
								if (aWirelessProtocol.AuthenticationState == authenticationStatus)
								{
									deviceList.Add((RemoteDeviceType)remoteDevice);
									break;
								}
							}
						}
						finally
						{
							remoteDevice.WirelessProtocols.UnLock();
						}
					}
				}
			}
			finally
			{
				WirelessDevices.UnLock();
			}
			return (deviceList);
		}

		/// <summary>Gets a list of detected remote wireless device from the current list of devices where the device has the specified family type</summary>
		public List<RemoteDeviceType> GetDevices<RemoteDeviceType>(DeviceFamily deviceFamily) where RemoteDeviceType : WirelessDevice
		{
			List<RemoteDeviceType> deviceList;

			deviceList = new List<RemoteDeviceType>();
			try
			{
				WirelessDevices.Lock();
				foreach (WirelessDevice remoteDevice in WirelessDevices)
				{
					if (remoteDevice is RemoteDeviceType)
					{
						try
						{
							remoteDevice.WirelessProtocols.Lock();
							foreach (WirelessProtocol aWirelessProtocol in remoteDevice.WirelessProtocols)
							{
								if (aWirelessProtocol.FamilyType == deviceFamily)
								{
									deviceList.Add((RemoteDeviceType)remoteDevice);
									break;
								}
							}
						}
						finally
						{
							remoteDevice.WirelessProtocols.UnLock();
						}
					}
				}
			}
			finally
			{
				WirelessDevices.UnLock();
			}
			return (deviceList);
		}

		/// <summary>Gets an array of all the current devices in the list</summary>
		public WirelessDevice[] GetAllDevices()
		{
			//return remote devices
			return (WirelessDevices.ToArray());
		}

		/// <summary>Gets an array of all the current wireless protocols in the list</summary>
		public WirelessProtocol[] GetAllWirelessProtocols()
		{
			//return wireless protocols
			return (WirelessProtocols.ToArray());
		}

		/// <summary>Creates a wireless protocol of the requested type and adds it to the manager</summary>
		public override WirelessProtocol CreateNewDevice(Type wirelessProtocolType)
		{
			Log.Logging.Add(String.Format("RemoteDeviceManager.CreateNewDevice: {0}", wirelessProtocolType), Log.MessageLevel.Debug);

			WirelessProtocol wirelessProtocol = (WirelessProtocol)Activator.CreateInstance(wirelessProtocolType, true);
			AddWirelessProtocol(wirelessProtocol);
			return (wirelessProtocol);
		}

		/// <summary>Deletes the provided device from the local cache of data</summary>
		public override void DeleteDevice(WirelessProtocol device)
		{
			// A null device throws NullReferenceException here, before any step runs.
			Log.Logging.Add(String.Format("RemoteDeviceManager.DeleteDevice: Deleting device, '{0}', starting...", device.Name), Log.MessageLevel.Debug);

			//Try to unauthenticate
			try
			{
				Log.Logging.Add("RemoteDeviceManager.DeleteDevice: Unauthenticating device...", Log.MessageLevel.Debug);
				device.UnAuthenticate();
				Log.Logging.Add("RemoteDeviceManager.DeleteDevice: Unauthenticating device completed.", Log.MessageLevel.Debug);
			}
			catch (Exception exception)
			{
				Log.Logging.Add(exception);
			}

			//Try to delete
			try
			{
				// A device already marked for deletion is skipped, so Delete is not called twice.
				if (!device.MarkedForDeleteion)
				{
					Log.Logging.Add("RemoteDeviceManager.DeleteDevice: Deleting device", Log.MessageLevel.Debug);
					device.Delete();
				}
				else
				{
					Log.Logging.Add("RemoteDeviceManager.DeleteDevice: Postponing Deleting device - it has been marked for deletition", Log.MessageLevel.Warning);
				}
			}
			catch (Exception exception)
			{
				Log.Logging.Add(exception);
			}
			Log.Logging.Add("RemoteDeviceManager.DeleteDevice: Deleting device completed.", Log.MessageLevel.Debug);
		}
		#endregion
	}
}
