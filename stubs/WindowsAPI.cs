// Stand-in for the maker's TalriTro.WindowsAPI: an in-memory device table in place of the
// system's devices. PlugDevice, UnplugDevice, RaiseDeviceEvent and RaisePowerEvent drive what
// HardwareWatcher.RegisterDeviceInterface registered and HardwareWatcher.OnPowerEvent.
using System;
using System.Collections.Generic;

namespace TalriTro.WindowsAPI
{
	public enum HardwarePresent
	{
		NotPresent,
		Present,
		PresentOnly
	}

	public enum HardwareEnabled
	{
		Disabled,
		Enabled
	}

	public enum SystemDeviceType
	{
		Unknown,
		PCI,
		USB,
		CompactFlash
	}

	public enum NotifyHandleType
	{
		Window,
		Service
	}

	public enum NotifyDeviceEvent
	{
		DeviceArrival,
		DeviceQueryRemove,
		DeviceQueryRemoveFailed,
		DeviceRemovePending,
		DeviceRemoveComplete
	}

	public enum PowerEvents
	{
		PBT_APMSUSPEND,
		PBT_APMSTANDBY,
		PBT_APMRESUMESUSPEND,
		PBT_APMRESUMESTANDBY,
		PBT_APMRESUMEAUTOMATIC
	}

	/// <summary>One device of the table.</summary>
	public class SystemDevice
	{
		public Guid DeviceInterfaceGuid { get; set; }
		public string DevicePath { get; set; }
		public uint DeviceInstance { get; set; }
		public string DeviceInstanceId { get; set; }
		public string DeviceDescription { get; set; }
		public string Manufacturer { get; set; }
		public SystemDeviceType DeviceType { get; set; }
		public HardwarePresent DeviceAvailibility { get; set; }
		public HardwareEnabled DeviceEnabled { get; set; }
	}

	public class HardwareWatcherEventArgs : EventArgs
	{
		public NotifyDeviceEvent DeviceEvent { get; internal set; }
		public Guid DeviceInterface { get; internal set; }
		public string DevicePath { get; internal set; }
		public IntPtr RegistrationHandle { get; internal set; }
	}

	public class PowerEventArgs : EventArgs
	{
		public PowerEvents PowerEvent { get; internal set; }
	}

	public delegate void HardwareWatcherEventDelegate(HardwareWatcherEventArgs args);

	/// <summary>The device table.</summary>
	public static class SetupApi
	{
		private static readonly List<SystemDevice> Devices = new List<SystemDevice>();

		public static List<SystemDevice> GetSystemDevices(Guid deviceInterface, HardwarePresent present)
		{
			lock (Devices)
			{
				return Devices.FindAll(device => device.DeviceInterfaceGuid == deviceInterface
					&& (present != HardwarePresent.PresentOnly || device.DeviceAvailibility == HardwarePresent.Present));
			}
		}

		public static SystemDevice GetSystemDevice(Guid deviceInterface, string devicePath, HardwarePresent present)
		{
			return GetSystemDevices(deviceInterface, present).Find(device => SamePath(device.DevicePath, devicePath));
		}

		/// <summary>Sets the enabled state of a device; false for a device not in the table.</summary>
		public static bool EnableHardware(bool enable, Guid deviceInterface, string devicePath)
		{
			SystemDevice device = GetSystemDevice(deviceInterface, devicePath, HardwarePresent.NotPresent);
			if (device == null)
				return false;

			device.DeviceEnabled = enable ? HardwareEnabled.Enabled : HardwareEnabled.Disabled;
			return true;
		}

		/// <summary>Puts a present device in the table and reports its arrival.</summary>
		public static void PlugDevice(SystemDevice device)
		{
			lock (Devices)
			{
				Devices.RemoveAll(known => SamePath(known.DevicePath, device.DevicePath));
				device.DeviceAvailibility = HardwarePresent.Present;
				Devices.Add(device);
			}
			HardwareWatcher.RaiseDeviceEvent(device.DeviceInterfaceGuid, device.DevicePath, NotifyDeviceEvent.DeviceArrival);
		}

		/// <summary>Marks a device of the table not present and reports its removal; false when unknown.</summary>
		public static bool UnplugDevice(string devicePath)
		{
			SystemDevice device;
			lock (Devices)
			{
				device = Devices.Find(known => SamePath(known.DevicePath, devicePath));
			}
			if (device == null)
				return false;

			device.DeviceAvailibility = HardwarePresent.NotPresent;
			HardwareWatcher.RaiseDeviceEvent(device.DeviceInterfaceGuid, device.DevicePath, NotifyDeviceEvent.DeviceRemoveComplete);
			return true;
		}

		internal static bool SamePath(string first, string second)
		{
			return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
		}
	}

	/// <summary>Hardware and power notifications.</summary>
	public static class HardwareWatcher
	{
		private static readonly Dictionary<IntPtr, KeyValuePair<Guid, HardwareWatcherEventDelegate>> Registrations = new Dictionary<IntPtr, KeyValuePair<Guid, HardwareWatcherEventDelegate>>();
		private static int _lastHandle;
		private static bool _started;

		public static event EventHandler<PowerEventArgs> OnPowerEvent;

		public static bool StartHardwareWatcher(NotifyHandleType handleType, IntPtr handle, string name)
		{
			_started = true;
			return true;
		}

		public static void StopHardwareWatcher()
		{
			_started = false;
		}

		/// <summary>Registers a callback for the devices of an interface; returns its handle.</summary>
		public static IntPtr RegisterDeviceInterface(Guid deviceInterface, HardwareWatcherEventDelegate callback)
		{
			if (!_started)
				return IntPtr.Zero;

			lock (Registrations)
			{
				IntPtr handle = new IntPtr(++_lastHandle);
				Registrations.Add(handle, new KeyValuePair<Guid, HardwareWatcherEventDelegate>(deviceInterface, callback));
				return handle;
			}
		}

		public static void UnregisterDeviceInterface(IntPtr handle)
		{
			lock (Registrations)
			{
				Registrations.Remove(handle);
			}
		}

		/// <summary>Calls every callback registered for the interface with the event.</summary>
		public static void RaiseDeviceEvent(Guid deviceInterface, string devicePath, NotifyDeviceEvent deviceEvent)
		{
			List<KeyValuePair<IntPtr, KeyValuePair<Guid, HardwareWatcherEventDelegate>>> targets;
			lock (Registrations)
			{
				targets = new List<KeyValuePair<IntPtr, KeyValuePair<Guid, HardwareWatcherEventDelegate>>>(Registrations);
			}

			foreach (KeyValuePair<IntPtr, KeyValuePair<Guid, HardwareWatcherEventDelegate>> registration in targets)
			{
				if (registration.Value.Key == deviceInterface)
				{
					HardwareWatcherEventArgs args = new HardwareWatcherEventArgs();
					args.DeviceEvent = deviceEvent;
					args.DeviceInterface = deviceInterface;
					args.DevicePath = devicePath;
					args.RegistrationHandle = registration.Key;
					registration.Value.Value(args);
				}
			}
		}

		public static void RaisePowerEvent(PowerEvents powerEvent)
		{
			EventHandler<PowerEventArgs> handler = OnPowerEvent;
			if (handler != null)
			{
				PowerEventArgs args = new PowerEventArgs();
				args.PowerEvent = powerEvent;
				handler(null, args);
			}
		}
	}
}
