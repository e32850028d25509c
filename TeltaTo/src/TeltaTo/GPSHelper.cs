using Microsoft.WindowsMobile.Samples.Location;

namespace TeltaTo
{
    /// <summary>
    /// A single shared instance is created on the first GetInstance call and opens the GPS device.
    /// </summary>
    public class GPSHelper
	{
        private Gps gps = new Gps();

		private static GPSHelper instance;
		private GpsDeviceState device;
		private GpsPosition position;

		public static GPSHelper GetInstance()
		{
			if(instance==null)
			{
				instance = new GPSHelper();
			}
			return instance;
		}

		/// <summary>
		/// This only forces creation, so the device opens early.
		/// </summary>
		public static void Init()
		{
			GetInstance();
		}

		/// <summary>
		/// After this, the next GetInstance opens a new device and starts with no position.
		/// </summary>
		public static void Dispose()
		{
			if(instance!=null)
			{								
				instance.gps.Close();
				instance.position = null;				
				instance = null;
			}			
		}

		/// <summary>
		/// Opens the GPS device and subscribes to its state and location changes.
		/// </summary>

		public GPSHelper()
		{
			gps.Open();
			gps.DeviceStateChanged += new DeviceStateChangedEventHandler(gps_DeviceStateChanged);
			gps.LocationChanged += new LocationChangedEventHandler(gps_LocationChanged);
		}
		/// <summary>
		/// This is needed to be able to track location changes
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		protected void gps_LocationChanged(object sender, LocationChangedEventArgs args)
		{
			// Position stays null until the first location event and after Dispose, so callers
			// must check for null.
			position =args.Position;
		}

		/// <summary>
		/// Here you will track the device state of the GPS object
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void gps_DeviceStateChanged(object sender, DeviceStateChangedEventArgs args)
		{
			// Device stays null until the first state event arrives.
			device = args.DeviceState;
		}


		

		/// <summary>
		/// Use this and define a gps field in your main application as a GpsDeviceState.  
		/// Then set your gps variable equeal to DeviceState.
		/// </summary>
		public GpsDeviceState Device
		{
			get { return device; }
		}
		/// <summary>
		/// Use this and define a global GpsPosition variable in your main application.  
		/// Then set the variable to Position in order to get a valid position object that can be used to read data
		/// </summary>
		public GpsPosition Position
		{
			get { return position; }
		}
	}
}
