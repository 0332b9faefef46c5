#region Using Directives

using System;
using System.Runtime.InteropServices;

using TalriTro.Replication;
using TalriTro.WiCenter.Core.Interfaces;

#endregion

namespace TalriTro.WiCenter.Core
{
	#region MacAddress

	/// <summary>
	/// Defines an immutable type that encapsulates a MAC address.
	/// </summary>
	/// <remarks>
	/// A MAC (media access control) address is a unique identifier that identifies a
	/// network adapter on the network. A MAC address is a 6-byte string presented in the form:
	/// xx:xx:xx:xx:xx:xx or xx-xx-xx-xx-xx-xx. For example, 00:11:43:A6:25:55 is a valid
	/// representation of a MAC address.
	/// </remarks>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct MacAddress
	{
		/// <summary>Number of bytes needed to represent a MacAddress (6).</summary>
		public const int SizeOf = 6;

		/// <summary>
		/// First byte.
		/// </summary>
		private byte byte0;

		/// <summary>
		/// Second byte.
		/// </summary>
		private byte byte1;

		/// <summary>
		/// Third byte.
		/// </summary>
		private byte byte2;

		/// <summary>
		/// Fourth byte.
		/// </summary>
		private byte byte3;

		/// <summary>
		/// Fifth byte.
		/// </summary>
		private byte byte4;

		/// <summary>
		/// Sixth byte.
		/// </summary>
		private byte byte5;

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="TalriTro.WiCenter.Core.MacAddress"/> class.
		/// </summary>
		/// <param name="bytes">Bytes to initialize this instance.</param>
		public MacAddress(byte[] bytes) : this()
		{
			// The this() call zeroes all six fields first. C# requires a struct's fields to be
			// assigned before a property setter can run on it inside a constructor. A null or
			// short array throws here through the Bytes setter.
			Bytes = bytes;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TalriTro.WiCenter.Core.MacAddress"/> class.
		/// </summary>
		/// <param name="block">64-bit number containing the 6-byte MAC address.</param>
		public MacAddress(ulong block): this()
		{
			// Byte5 is taken from the lowest eight bits and byte0 from bits 40 to 47, so the value
			// reads most significant byte first. Bits 48 to 63 are ignored. For example,
			// 0x001143A62555 becomes 00:11:43:A6:25:55.
			byte5 = ((byte)(block & 0xff));

			byte4 = ((byte)((block >> 8) & 0xff));
				
			byte3 = ((byte)((block >> 16) & 0xff));

			byte2 = ((byte)((block >> 24) & 0xff));

			byte1 = ((byte)((block >> 32) & 0xff));

			byte0 = ((byte)((block >> 40) & 0xff));
		}

		#endregion

		#region Operators

		/// <summary>
		/// Compares two MAC addresses for equality.
		/// </summary>
		/// <param name="mac1">MAC address to compare.</param>
		/// <param name="mac2">MAC address to compare.</param>
		/// <returns>
		/// true if the two MAC addresses are equal, otherwise false.
		/// </returns>
		public static bool operator == (MacAddress mac1, MacAddress mac2)
		{
			if ((mac1.byte0 == mac2.byte0) &&
				(mac1.byte1 == mac2.byte1) &&
				(mac1.byte2 == mac2.byte2) &&
				(mac1.byte3 == mac2.byte3) &&
				(mac1.byte4 == mac2.byte4) &&
				(mac1.byte5 == mac2.byte5))
					return true;
			
			return false;
		}

		/// <summary>
		/// Compares two MAC addresses for inequality.
		/// </summary>
		/// <param name="mac1">MAC address to compare.</param>
		/// <param name="mac2">MAC address to compare.</param>
		/// <returns>
		/// true if the two MAC addresses are not equal, otherwise false.
		/// </returns>
		public static bool operator != (MacAddress mac1, MacAddress mac2)
		{
			// This must stay the exact negation of the == operator; both compare all six bytes.
			if ((mac1.byte0 == mac2.byte0) &&
				(mac1.byte1 == mac2.byte1) &&
				(mac1.byte2 == mac2.byte2) &&
				(mac1.byte3 == mac2.byte3) &&
				(mac1.byte4 == mac2.byte4) &&
				(mac1.byte5 == mac2.byte5))
					return false;
			
			return true;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the bytes that make up this MAC address.
		/// </summary>
		public byte[] Bytes
		{
			get
			{
				// A new array is built on every read, so writing to the returned array does not
				// change this address.
				byte[] address = new byte[SizeOf];

				address[0] = byte0;
				address[1] = byte1;
				address[2] = byte2;
				address[3] = byte3;
				address[4] = byte4;
				address[5] = byte5;

				return address;
			}

			set
			{
				// Arrays longer than six bytes are accepted and only the first six are used. A
				// null or shorter array throws ArgumentException and leaves the fields unchanged.
				if (value == null || value.Length < SizeOf)
					throw new System.ArgumentException("value must be at least 6 bytes length");

				byte0 = value[0];
				byte1 = value[1];
				byte2 = value[2];
				byte3 = value[3];
				byte4 = value[4];
				byte5 = value[5];

				return;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is empty.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				// This is true exactly for Empty and for a default MacAddress.
				if ((byte0 == 0) &&
					(byte1 == 0) &&
					(byte2 == 0) &&
					(byte3 == 0) &&
					(byte4 == 0) &&
					(byte5 == 0))
						return true;

				return false;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is invaild (FF::FF::FF::FF::FF:FF).
		/// </summary>
		public bool IsInvalid
		{
			get
			{
				// This is only true when all six bytes are 0xFF. Any other pattern, including
				// Empty, is reported as valid here.
				if ((byte0 == 255) &&
					(byte1 == 255) &&
					(byte2 == 255) &&
					(byte3 == 255) &&
					(byte4 == 255) &&
					(byte5 == 255))
						return true;
				
				return false;
			}
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the current <see cref="TalriTro.WiCenter.Core.MacAddress"/>.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents the current <see cref="TalriTro.WiCenter.Core.MacAddress"/>.
		/// </returns>
		public override string ToString()
		{
			// The output is uppercase hex, two digits per byte, separated by colons; for example,
			// "00:11:43:A6:25:55". The dash form from the summary is never produced.
			return string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", byte0, byte1, byte2, byte3, byte4, byte5);
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="TalriTro.WiCenter.Core.MacAddress"/>.
		/// </returns>
		public override int GetHashCode()
		{
			// Equal addresses always give equal hashes, which keeps this consistent with == and
			// Equals.
			return byte0.GetHashCode() ^ byte1.GetHashCode() ^ byte2.GetHashCode() ^ byte3.GetHashCode() ^ byte4.GetHashCode() ^ byte5.GetHashCode();
		}

		/// <summary>
		/// Determines whether the specified <see cref="System.Object"/> is equal to the current <see cref="TalriTro.WiCenter.Core.MacAddress"/>.
		/// </summary>
		/// <param name="obj">
		/// The <see cref="System.Object"/> to compare with the current <see cref="TalriTro.WiCenter.Core.MacAddress"/>.
		/// </param>
		/// <returns>
		/// true if the specified <see cref="System.Object"/> is equal to the current
		/// <see cref="TalriTro.WiCenter.Core.MacAddress"/>; otherwise, false.
		/// </returns>
		public override bool Equals(object obj)
		{
			// Boxed MacAddress values are compared byte by byte through the == operator.
			if ((obj != null) && (obj is MacAddress))
			{
				MacAddress address = (MacAddress)obj;

				if (address == this)
					return true;

				return false;
			}

			// For null or any other type this falls back to ValueType.Equals, which returns false
			// for those.
			return base.Equals(obj);
		}

		#endregion

		#region Public Static Properties

		/// <summary>
		/// Returns an empty MAC address. This MAC address is guaranteed to be inquiry invalid.
		/// </summary>
		public static MacAddress Empty
		{
			// A default struct has all six bytes zero, so IsEmpty is true for this value and
			// ToUInt64 returns 0.
			get { return new MacAddress(); }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns a 64-bit number contain the 6-byte MAC address.
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough]
		public ulong ToUInt64()
		{
			// This is the inverse of the ulong constructor: byte0 goes to bits 40 to 47 and the
			// top 16 bits are always zero. 00:11:43:A6:25:55 gives 0x001143A62555, and feeding
			// that back to the constructor returns an equal address.
			return ((ulong)byte0 << 40) | ((ulong)byte1 << 32) | ((ulong)byte2 << 24) | ((ulong)byte3 << 16) | ((ulong)byte4 << 8) | (ulong)byte5;
		}

		#endregion

		#region Public Static Methods

		/// <summary>
		/// Create a MAC address. It will be compatible with Bluetooth and Wi-Fi.
		/// </summary>
		public static MacAddress Create()
		{
			MacAddress mac = new MacAddress();

			byte[] random = new byte[SizeOf];

			// The bytes come from a cryptographic generator rather than System.Random.
			using (System.Security.Cryptography.RandomNumberGenerator generator = System.Security.Cryptography.RandomNumberGenerator.Create())
				generator.GetBytes(random);

			// make sure it is compatible with Bluetooth and Wi-Fi devices
			mac.byte0 = 0;
			// random[0] is drawn but discarded, because byte0 is forced to zero. The result
			// therefore never matches IsInvalid, and its ToUInt64 value is below 2^40.
			mac.byte1 = random[1];
			mac.byte2 = random[2];
			mac.byte3 = random[3];
			mac.byte4 = random[4];
			mac.byte5 = random[5];

			return mac;
		}

		#endregion
	}

	#endregion

	#region WirelessProtocol

	/// <summary>
	/// Defines a base class that provides constant properties for wireless protocol classes.
	/// </summary>
	public abstract class WirelessProtocol : ReplicationBase, IWiCenterAgent, IDisconnectable
	{
		#region Public Constants

		/// <summary>
		/// Defines a set of constant identifiers that represent the constant properties for a WirelessProtocol object.
		/// </summary>
		[ReplicationIdentifier("4A85C17B-0E9A-4bf6-9F1B-02536B722F8C")]
		public enum Properties
		{
			/// <summary>Identifies the ParentWirelessDevice property.</summary>
			ParentWirelessDevice,

			/// <summary>Identifies the ParentAdapterProtocol property.</summary>
			ParentAdapterProtocol,

			/// <summary>Identifies the Name property.</summary>
			Name,

			/// <summary>Identifies the ConnectionState property.</summary>
			ConnectionState,

			/// <summary>Identifies the ManualConnect property.</summary>
			ManualConnect,

			/// <summary>Identifies the AuthenticatoinState property.</summary>
			AuthenticationState,
			
			/// <summary>Identifies the FamilyType property.</summary>
			FamilyType,

			/// <summary>Identifies the Rssi property.</summary>
			Rssi,

			/// <summary>Identifies the SignalStrength property.</summary>
			SignalStrength,

			/// <summary>Identifies the DeviceAddress property.</summary>
			DeviceAddress,

			/// <summary>Identifies the DeviceIdentifier property.</summary>
			DeviceIdentifier,

			/// <summary>Identifies the WiCenterAgent property.</summary>
			WiCenterAgent,

			/// <summary>Identifies the WiCenterAgentPopulated property.</summary>
			WiCenterAgentPopulated,

			/// <summary>Identifies the DeviceImage property.</summary>
			DeviceImage,

			/// <summary>Identifies the DeviceImageFound property.</summary>
			DeviceImageFound,

			/// <summary>Identifies the IsSecure property.</summary>
			IsSecure,

			/// <summary>Identifies the LastSeen property.</summary>
			LastSeen,

			/// <summary>Identifies the LastConnected property.</summary>
			LastConnected,

			/// <summary>Identifies the LastError property.</summary>
			LastError,

			/// <summary>Identifies the MarkedForDeleteion property.</summary>
			MarkedForDeleteion,

			/// <summary>Identifies the Vendor property.</summary>
			Vendor,
		}

		/// <summary>
		/// Defines a set of constant identifiers that represent the constant methods for a WirelessProtocol object.
		/// </summary>
		[ReplicationIdentifier("B65CD1C8-A615-4e7a-B92B-25CFC13C99B1")]
		public enum Methods
		{
			/// <summary>Identifies the InitializeWiCenterAgent method.</summary>
			InitializeWiCenterAgent,

			/// <summary>Identifies the UnAuthenticate method.</summary>
			UnAuthenticate,

			/// <summary>Identifies the Disconnect method.</summary>
			Disconnect,

			/// <summary>Identifies the Reject method.</summary>
			Reject,

			/// <summary>Identifies the Reauthenticate method.</summary>
			Reauthenticate,
		}

		#endregion

		/// <summary>
		/// This flag makes a second Dispose call return early, so base.Dispose runs once.
		/// </summary>
		private bool _alreadyDisposed = false;

		protected override void Dispose(bool isDisposing)
		{
			if (_alreadyDisposed)
				return;

			// The flag is set before the base call, so a re-entrant Dispose from the base class
			// also returns early.
			_alreadyDisposed = true;

			base.Dispose(isDisposing);
		}

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="TalriTro.WiCenter.Core.WirelessProtocol"/> class.
		/// </summary>
		protected WirelessProtocol()
		{
		}

		#endregion

		#region Public Replication Properties

		/// <summary>
		/// Gets or sets the wireless device that this instance belongs to.
		/// </summary>
		[ReplicationProperty(Properties.ParentWirelessDevice, IsPersistant = true)]
		public WirelessDevice ParentWirelessDevice
		{
			// This member should be the owning WirelessDevice on the server.
			// On the client, this member should contain the proxy to the owning WirelessDevice object.
			get { return GetProperty<WirelessDevice>(Properties.ParentWirelessDevice); }
			protected set { SetProperty<WirelessDevice>(Properties.ParentWirelessDevice, value); }
		}

		/// <summary>
		/// Gets or sets the adapter that this device is associated with.
		/// </summary>
		[ReplicationProperty(Properties.ParentAdapterProtocol, IsPersistant = true)]
		public AdapterProtocol ParentAdapterProtocol
		{
			get { return GetProperty<AdapterProtocol>(Properties.ParentAdapterProtocol); }
			protected internal set { SetProperty<AdapterProtocol>(Properties.ParentAdapterProtocol, value); }
		}

		/// <summary>
		/// Gets or sets the friendly name for this wireless device.
		/// </summary>
		[ReplicationProperty(Properties.Name, IsPersistant = true)]
		public string Name
		{
			get { return GetProperty<string>(Properties.Name); }
			set { SetProperty<string>(Properties.Name, value); }
		}

		/// <summary>
		/// Gets the current connection state for this wireless protocol.
		/// </summary>
		[ReplicationProperty(Properties.ConnectionState)]
		[System.ComponentModel.DefaultValueAttribute(WirelessProtocolConnectionState.NotConnected)]
		public WirelessProtocolConnectionState ConnectionState
		{
			get { return GetProperty<WirelessProtocolConnectionState>(Properties.ConnectionState); }
			// Assigning this directly skips the timestamp, signal and error handling in
			// SetConnectionState.
			internal set { SetProperty<WirelessProtocolConnectionState>(Properties.ConnectionState, value); }
		}

		/// <summary>
		/// Gets whether or not this device is adapter will be manually connected (user or api request)
		/// </summary>
		[System.ComponentModel.DefaultValueAttribute(false)]
		[ReplicationProperty(Properties.ManualConnect, IsPersistant = true)]
		public bool ManualConnect
		{
			get { return GetProperty<bool>(Properties.ManualConnect); }
			protected internal set { SetProperty<bool>(Properties.ManualConnect, value); }
		}

		/// <summary>
		/// Gets the authentication states for this wireless protocol.
		/// </summary>
		[System.ComponentModel.DefaultValueAttribute(WirelessRadioAuthentication.Unauthenticated)]
		[ReplicationProperty(Properties.AuthenticationState, IsPersistant=true)]
		public WirelessRadioAuthentication AuthenticationState
		{
			get { return GetProperty<WirelessRadioAuthentication>(Properties.AuthenticationState); }
			protected internal set { SetProperty<WirelessRadioAuthentication>(Properties.AuthenticationState, value); }
		}

		/// <summary>
		/// Gets the device family for this wireless protocol.
		/// </summary>
		[ReplicationProperty(Properties.FamilyType, IsPersistant = true)]
		[System.ComponentModel.DefaultValueAttribute(DeviceFamily.Other)]
		public DeviceFamily FamilyType
		{
			get { return GetProperty<DeviceFamily>(Properties.FamilyType); }
			protected internal set { SetProperty<DeviceFamily>(Properties.FamilyType, value); }
		}

		/// <summary>
		/// Gets the received signal strength indicator (RSSI) of the wireless device. This value is a relative received signal strength indicator given in the range from 0 to 255.
		/// </summary>
		[ReplicationProperty(Properties.Rssi)]
		public int Rssi
		{
			// The value is stored exactly as given; the 0 to 255 range stated above is not checked
			// here.
			get { return GetProperty<int>(Properties.Rssi); }
			protected internal set { SetProperty<int>(Properties.Rssi, value); }
		}

		/// <summary>
		/// Gets the estimated signal strength indicator of the wireless device.
		/// </summary>
		[ReplicationProperty(Properties.SignalStrength)]
		[System.ComponentModel.DefaultValueAttribute(SignalStrength.Error)]
		public SignalStrength Signal
		{
			get { return GetProperty<SignalStrength>(Properties.SignalStrength); }
			protected internal set { SetProperty<SignalStrength>(Properties.SignalStrength, value); }
		}

		/// <summary>
		/// Gets the device address of the wireless adapter.
		/// </summary>
		[ReplicationProperty(Properties.DeviceAddress, IsPersistant = true)]
		public MacAddress DeviceAddress
		{
			get { return GetProperty<MacAddress>(Properties.DeviceAddress); }
			protected internal set { SetProperty<MacAddress>(Properties.DeviceAddress, value); }
		}

		/// <summary>
		/// Gets unique value that identifies the object.
		/// </summary>
		[ReplicationProperty(Properties.DeviceIdentifier)]
		public virtual ulong DeviceIdentifier
		{
			get { return GetProperty<ulong>(Properties.DeviceIdentifier); }
			protected internal set { SetProperty<ulong>(Properties.DeviceIdentifier, value); }
		}
		
		/// <summary>
		/// Gets the related WiCenter Agents type.
		/// </summary>
		[ReplicationProperty(Properties.WiCenterAgent)]
		public virtual TalriTro.WiCenter.Core.Interfaces.WiCenterAgentType WiCenterAgent
		{
			get { return GetProperty<TalriTro.WiCenter.Core.Interfaces.WiCenterAgentType>(Properties.WiCenterAgent); }
			protected internal set { SetProperty<TalriTro.WiCenter.Core.Interfaces.WiCenterAgentType>(Properties.WiCenterAgent, value); }
		}

		/// <summary>
		/// Gets whether or not the WiCenter Agent object has been populated. This means that client application is populated.
		/// </summary>
		[ReplicationProperty(Properties.WiCenterAgentPopulated)]
		public virtual bool WiCenterAgentPopulated
		{
			get { return GetProperty<bool>(Properties.WiCenterAgentPopulated); }
			protected internal set
			{
				SetProperty<bool>(Properties.WiCenterAgentPopulated, value);
			}
		}

		/// <summary>
		/// Gets the device image representing this device.
		/// </summary>
		[ReplicationProperty(Properties.DeviceImage)]
		public virtual System.Drawing.Bitmap DeviceImage
		{
			get { return GetProperty<System.Drawing.Bitmap>(Properties.DeviceImage); }
			protected internal set { SetProperty<System.Drawing.Bitmap>(Properties.DeviceImage, value); }
		}

		/// <summary>
		/// Gets whether or not a device image was found for this device.
		/// </summary>
		[ReplicationProperty(Properties.DeviceImageFound)]
		public virtual bool DeviceImageFound
		{
			get { return GetProperty<bool>(Properties.DeviceImageFound); }
			protected internal set { SetProperty<bool>(Properties.DeviceImageFound, value); }
		}

		/// <summary>
		/// Gets whether or not this device is secure
		/// </summary>
		[ReplicationProperty(Properties.IsSecure, IsPersistant = true)]
		public bool IsSecure
		{
			get { return GetProperty<bool>(Properties.IsSecure); }
			protected internal set { SetProperty<bool>(Properties.IsSecure, value); }
		}

		#region Client Friendly Properties

		/// <summary>
		/// The last time the device was seen.
		/// </summary>
		[ReplicationProperty(Properties.LastSeen, IsPersistant=true)]
		public DateTime LastSeen
		{
			get { return GetProperty<DateTime>(Properties.LastSeen); }
			protected internal set { SetProperty<DateTime>(Properties.LastSeen, value); }
		}

		/// <summary>
		/// The last time this protocol was connected (only valid when in the connected state)
		/// </summary>
		[ReplicationProperty(Properties.LastConnected, IsPersistant=true)]
		public DateTime LastConnected
		{
			get { return GetProperty<DateTime>(Properties.LastConnected); }
			protected internal set { SetProperty<DateTime>(Properties.LastConnected, value); }
		}

		/// <summary>
		/// The last error state for this protocol.
		/// </summary>
		[ReplicationProperty(Properties.LastError)]
		public WirelessRadioErrorState LastError
		{
			get { return GetProperty<WirelessRadioErrorState>(Properties.LastError);}
			protected internal set { SetProperty<WirelessRadioErrorState>(Properties.LastError, value);}
		}

		/// <summary>
		/// Is this protocol marked for deletion (cleanup)?
		/// </summary>
		[ReplicationProperty(Properties.MarkedForDeleteion, IsPersistant=true)]
		[System.ComponentModel.DefaultValueAttribute(false)]
		public bool MarkedForDeleteion
		{
			get { return GetProperty<bool>(Properties.MarkedForDeleteion);}
			protected internal set { SetProperty<bool>(Properties.MarkedForDeleteion, value);}
		}

		/// <summary>
		/// Vendor string of the manufacturer of the HCI adapter if known.
		/// </summary>
		[ReplicationProperty(Properties.Vendor, IsPersistant=true)]
		public string Vendor
		{
			get { return GetProperty<string>(Properties.Vendor); }
			protected internal set { SetProperty<string>(Properties.Vendor, value); }
		}

		#endregion

		#endregion

		#region Internal Methods

		/// <summary>
		/// Sets the current connection state for this wireless protocol.
		/// </summary>
		/// <param name="state">Sets the connection state.</param>
		internal void SetConnectionState(WirelessProtocolConnectionState state)
		{
			// Only a real change of state runs this block. Calling again with the current state
			// leaves the timestamps, Signal and LastError untouched, so repeated Connected reports
			// do not move LastConnected forward.
			if (state != ConnectionState)
			{
				// LimitedConnected counts as connected for the timestamp, so it also refreshes
				// LastConnected.
				if(state == WirelessProtocolConnectionState.Connected || state == WirelessProtocolConnectionState.LimitedConnected)
				{
					LastConnected = System.DateTime.Now;
				}
				else if(state == WirelessProtocolConnectionState.Connectable)
				{
					// this is only here for legacy purposes
					// the firmware should push out a device status with the time given if we donot have it already
					LastSeen = System.DateTime.Now;
				}
				else if(state == WirelessProtocolConnectionState.NotConnected)
				{
					// disconnecting
					Signal = WiCenter.Core.SignalStrength.NoSignal;
					// Leaving the connection also clears the last error, so a stale error does not
					// carry over to the next connection attempt.
					LastError = WiCenter.Core.WirelessRadioErrorState.None;
					
					// This still reads the old state because the assignment to ConnectionState
					// comes last. Moving that assignment above this check would stop disconnects
					// from ever stamping LastConnected. Only a drop from Connected records the
					// time; a drop from LimitedConnected keeps the earlier LastConnected.
					if(this.ConnectionState == WirelessProtocolConnectionState.Connected)
						LastConnected = System.DateTime.Now;
				}
				
				// This keeps LastSeen never earlier than LastConnected after any state change. For
				// example, LastSeen 09:55 and a Connected report at 10:00 give LastConnected =
				// LastSeen = 10:00. A later disconnect from Connected at 10:30 moves both to
				// 10:30.
				if(this.LastConnected.CompareTo(this.LastSeen) > 0)
					LastSeen = LastConnected;
				
				// The new state is stored after all timestamp work so the checks above compare
				// against the previous state.
				ConnectionState = state;
			}

			return;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Sets the authentication state for this wireless protocol.
		/// </summary>
		/// <param name="state">The authentication state.</param>
		public void SetAuthenticationState(WirelessRadioAuthentication state)
		{
			// This public method exposes the protected internal AuthenticationState setter to any
			// caller. It does no extra state or timestamp handling.
			AuthenticationState = state;
			return;
		}

		#endregion

		#region Public Replication Methods

		/// <summary>
		/// Unauthenticates the device.
		/// </summary>
		[ReplicationMethod(Methods.UnAuthenticate)]
		public virtual void UnAuthenticate()
		{
			Invoke(Methods.UnAuthenticate);

			return;
		}

		/// <summary>
		/// Reauthenticates the device.
		/// </summary>
		[ReplicationMethod(Methods.Reauthenticate)]
		public virtual void Reauthenticate(bool Manual)
		{
			// The Manual flag is passed on as the only argument of the Reauthenticate request.
			Invoke(Methods.Reauthenticate, Manual);

			return;
		}
		
		/// <summary>
		/// Reject the device pairing request.
		/// </summary>
		[ReplicationMethod(Methods.Reject)]
		public virtual void Reject()
		{
			Invoke(Methods.Reject);

			return;
		}

		/// <summary>
		/// Disconnects the device.
		/// </summary>
		[ReplicationMethod(Methods.Disconnect)]
		public virtual TalriTro.WiCenter.Core.WiCenterResultCode Disconnect()
		{
			// The result code comes straight from Invoke for the Disconnect identifier. Local
			// connection state is not changed here.
			return Invoke<TalriTro.WiCenter.Core.WiCenterResultCode>(Methods.Disconnect);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Initializes the associated WiCenter Agent object for this instance, if not populated.
		/// </summary>
		[ReplicationMethod(Methods.InitializeWiCenterAgent)]
		public virtual void InitializeWiCenterAgent()
		{
			Invoke(Methods.InitializeWiCenterAgent);

			return;
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the current <see cref="TalriTro.WiCenter.Core.WirelessProtocol"/>.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents the current <see cref="TalriTro.WiCenter.Core.WirelessProtocol"/>.
		/// </returns>
		public override string ToString()
		{
			// A null or empty Name falls back to the address text, for example
			// "00:11:43:A6:25:55".
			if (!String.IsNullOrEmpty(Name))
				return Name;

			return DeviceAddress.ToString();
		}

		#endregion
	}

	#endregion
}
