// Stand-in for the Windows Mobile GPS API (Microsoft.WindowsMobile.Samples.Location): replays the
// track file named by GPS_TRACK, one "latitude longitude speed" line a second, speed in knots.
using System;
using System.IO;
using System.Globalization;
using System.Threading;

namespace Microsoft.WindowsMobile.Samples.Location
{
	public enum GpsServiceState
	{
		Off,
		On
	}

	public class GpsDeviceState
	{
		public GpsServiceState DeviceState { get; internal set; }
		public string FriendlyName { get; internal set; }
	}

	/// <summary>
	/// This stub gives only latitude, longitude and speed, set once per replayed line; the Windows
	/// Mobile sample's GpsPosition also has fields such as heading, altitude and time, each with a
	/// validity flag.
	/// </summary>
	public class GpsPosition
	{
		public double Latitude { get; internal set; }
		public double Longitude { get; internal set; }
		/// <summary>
		/// Knots.
		/// </summary>
		public double Speed { get; internal set; }
	}

	public class DeviceStateChangedEventArgs : EventArgs
	{
		public GpsDeviceState DeviceState { get; internal set; }
	}

	public class LocationChangedEventArgs : EventArgs
	{
		public GpsPosition Position { get; internal set; }
	}

	public delegate void DeviceStateChangedEventHandler(object sender, DeviceStateChangedEventArgs args);
	public delegate void LocationChangedEventHandler(object sender, LocationChangedEventArgs args);

	public class Gps
	{
		public event DeviceStateChangedEventHandler DeviceStateChanged;
		public event LocationChangedEventHandler LocationChanged;
		private volatile bool open;

		/// <summary>
		/// Starts the replay; the first events come a second later.
		/// </summary>
		public void Open()
		{
			open = true;
			Thread replay = new Thread(Replay);
			replay.IsBackground = true;
			replay.Start();
		}

		public void Close()
		{
			open = false;
		}

		private void Replay()
		{
			string track = Environment.GetEnvironmentVariable("GPS_TRACK");
			string[] lines = track != null && File.Exists(track) ? File.ReadAllLines(track) : new string[0];
			Thread.Sleep(1000);
			GpsDeviceState state = new GpsDeviceState();
			state.FriendlyName = track;
			state.DeviceState = lines.Length > 0 ? GpsServiceState.On : GpsServiceState.Off;
			DeviceStateChanged?.Invoke(this, new DeviceStateChangedEventArgs { DeviceState = state });
			for (int i = 0; open && lines.Length > 0; i = (i + 1) % lines.Length)
			{
				string[] parts = lines[i].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				GpsPosition position = new GpsPosition();
				position.Latitude = double.Parse(parts[0], CultureInfo.InvariantCulture);
				position.Longitude = double.Parse(parts[1], CultureInfo.InvariantCulture);
				position.Speed = double.Parse(parts[2], CultureInfo.InvariantCulture);
				LocationChanged?.Invoke(this, new LocationChangedEventArgs { Position = position });
				Thread.Sleep(1000);
			}
		}
	}
}
