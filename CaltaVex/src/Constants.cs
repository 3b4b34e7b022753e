/*
 * Holds the client's fixed identifiers and lookup tables: menu group and item ids with their
 * default names and icons, transport and priority codes, and notification type codes mapped to an
 * icon path and a set of colors. Extension methods sort a notification type code into global (20
 * and above) or always-on-top (exactly 20). Key builds a per-process identifier once, from the
 * machine name and a new GUID. GetAppDataFolder finds the per-user application data folder and
 * creates it if needed. MenuInfo and NotificationInfo are the plain records the tables hold.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;

using BrideMex.Messaging.ServiceModel.Notify;

using CaltaVex.Models.Server.Notifications;

using ServiceStack.Logging;

namespace CaltaVex
{
	/// <summary>
	/// The class is static so that the IsGlobal extension methods can be declared in it. Its tables
	/// are built once, by static field initializers, when the class is first used.
	/// </summary>
	public static class Constants
	{
		/// <summary>
		/// GetAppDataFolder uses this logger to report a failure to create the folder.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(typeof(Constants));

		public const string AppName = "BRIDEMEX";
		/// <summary>
		/// GetAppDataFolder appends this name to the user's ApplicationData path. Changing it
		/// changes which folder the app uses.
		/// </summary>
		public const string FolderNameAppData = "BrideMex";
		public const int DeviceId = 1;

		/// <summary>
		/// Keyed by the MenuGroup* constants 0 to 3. Those keys are declared further down, which
		/// works because consts are compile-time values. A static readonly key used here before its
		/// declaration would read as its default value instead. The readonly modifier only stops
		/// the field from being reassigned, so entries added or replaced at runtime are seen by
		/// every later reader.
		/// </summary>
		public static readonly IDictionary<int, IMenuInfo> DefaultMenuGroupInfos = new Dictionary<int, IMenuInfo>
			                                                                          {
				                                                                          { MenuGroupMain, new MenuInfo{ Name = "Service",         Icon = "icon-std-profile"   } },
				                                                                          { MenuGroupLearning, new MenuInfo{ Name = "Learning",        Icon = "icon-std-lightbulb" } },
				                                                                          { MenuGroupRecommendation, new MenuInfo{ Name = "Recommendations", Icon = "icon-std-map-pin"   } },
				                                                                          { MenuGroupInvoices, new MenuInfo{ Name = "Invoices",        Icon = "icon-std-money"     } }
			                                                                          };

		/// <summary>
		/// One entry per MenuItem* constant, keys 0 to 9. Item ids reuse the same numbers as group
		/// ids, but they live in a separate dictionary, so the two never collide.
		/// </summary>
		public static readonly IDictionary<int, IMenuInfo> DefaultMenuItemInfos = new Dictionary<int, IMenuInfo>
			                                                                             {
				                                                                             { MenuItemProfile, new MenuInfo{ Name = "My profile",         Icon = "icon-std-profile"     } },
				                                                                             { MenuItemRequest, new MenuInfo{ Name = "Request support",    Icon = "icon-std-ticket"      } },
				                                                                             { MenuItemTickets, new MenuInfo{ Name = "View tickets",       Icon = "icon-std-list"        } },
				                                                                             { MenuItemApproval, new MenuInfo{ Name = "Approvals",          Icon = "icon-std-approve" } },
				                                                                             { MenuItemLearningCentre, new MenuInfo{ Name = "Learning center",    Icon = "icon-std-lightbulb" } },
				                                                                             { MenuItemLearningCategory, new MenuInfo{ Name = "Category search",    Icon = "icon-std-lightbulb"     } },
				                                                                             { MenuItemRecommendations, new MenuInfo{ Name = "Recommendations",    Icon = "icon-std-map-pin"     } },
				                                                                             { MenuItemInvoices, new MenuInfo{ Name = "View invoices",      Icon = "icon-std-money"       } },
				                                                                             { MenuItemConnectBooster, new MenuInfo{ Name = "View invoices",      Icon = "icon-std-money"       } },
				                                                                             { MenuItemNotifications, new MenuInfo{ Name = "Notifications",      Icon = "icon-std-alarm-bell"  } }
			                                                                             };

		/// <summary>
		/// Keys for DefaultMenuGroupInfos.
		/// </summary>
		public const int MenuGroupMain = 0;
		public const int MenuGroupLearning = 1;
		public const int MenuGroupRecommendation = 2;
		public const int MenuGroupInvoices = 3;

		/// <summary>
		/// Contiguous item ids from 0 to 9. A new menu item needs both a constant here and an entry
		/// in DefaultMenuItemInfos.
		/// </summary>
		public const int MenuItemProfile = 0;
		public const int MenuItemRequest = 1;
		public const int MenuItemTickets = 2;
		public const int MenuItemApproval = 3;
		public const int MenuItemLearningCentre = 4;
		public const int MenuItemLearningCategory = 5;
		public const int MenuItemRecommendations = 6;
		public const int MenuItemInvoices = 7;
		public const int MenuItemConnectBooster = 8;
		public const int MenuItemNotifications = 9;

		/// <summary>
		/// Transport selection codes 0 to 2.
		/// </summary>
		public const int TransportLongPolling = 0;
		public const int TransportServerSentEvent = 1;
		public const int TransportAutoDetect = 2;

		/// <summary>
		/// Priority codes 0 to 2.
		/// </summary>
		public const int PriorityNone = 0;
		public const int PriorityDismiss = 1;
		public const int PrioritySupport = 2;

		/// <summary>
		/// The public Type* ints are the keys of NotificationTypeInfos. The private strings next to
		/// each one are read only when that table is built.
		/// </summary>
		public const int TypeDefault = 0;
		private const string TypeDefaultTooltip = "Default Notification";
		private const string TypeDefaultColor = "#5bc0de";
		private const string TypeDefaultAlertColor = "#31708f";
		private const string TypeDefaultAlertBackground = "#d9edf7";
		private const string TypeDefaultAlertBorder = "#bce8f1";
		/// <summary>
		/// Path geometry used as the Vector of the default, global warning and global info entries.
		/// </summary>
		public const string VectorBell = @"M24.264,20.958c-2.484-4.226-2.168-13.199-6.143-15.486c0.254-0.395,0.404-0.861,0.404-1.366c0-1.396-1.129-2.526-2.526-2.526c-1.396,0-2.527,1.131-2.527,2.526c0,0.505,0.151,0.973,0.406,1.367C9.905,7.76,10.221,16.732,7.736,20.958C5.585,21.523,4.25,22.311,4.25,23.18v1.125c0,1.604,3.877,2.938,9.077,3.283c-0.003,0.048-0.015,0.096-0.015,0.145c0,1.483,1.203,2.688,2.688,2.688c1.484,0,2.688-1.203,2.688-2.688c0-0.049-0.012-0.097-0.015-0.145c5.199-0.349,9.077-1.688,9.077-3.283V23.18C27.75,22.311,26.415,21.523,24.264,20.958zM14.472,4.105c0.002-0.843,0.685-1.525,1.527-1.527c0.843,0.002,1.526,0.685,1.528,1.527c-0.002,0.372-0.144,0.708-0.361,0.974c-0.359-0.096-0.745-0.15-1.166-0.15s-0.807,0.055-1.167,0.15C14.612,4.814,14.473,4.478,14.472,4.105z";

		/// <summary>
		/// The two ticket codes share a tooltip, a side color and the default alert colors. In
		/// NotificationTypeInfos they differ only in their vector.
		/// </summary>
		public const int TypeTicket = 1;
		public const int TypeTicketNote = 2;
		private const string TypeTicketToolTip = "Ticket Notification";
		private const string TypeTicketColor = "#428bca";
		public const string VectorTicket = @"M22.256,12.354C22.062,12.159,21.678,12,21.402,12h-8.898C12.229,12,12,12.225,12,12.5v8.899 c0,0.274,0.161,0.659,0.355,0.853l13.391,13.39c0.194,0.193,0.514,0.193,0.707,0l9.193-9.193c0.193-0.193,0.194-0.512,0-0.707 L22.256,12.354z M18.414,18.414c-0.781,0.781-2.047,0.781-2.828,0c-0.781-0.781-0.781-2.047,0-2.828 c0.781-0.781,2.047-0.781,2.828,0C19.195,16.367,19.195,17.633,18.414,18.414z";
		public const string VectorTicketNote = @"M27.87,7.863L23.024,4.82l-7.889,12.566l4.842,3.04L27.87,7.863zM14.395,21.25l-0.107,2.855l2.527-1.337l2.349-1.24l-4.672-2.936L14.395,21.25zM29.163,3.239l-2.532-1.591c-0.638-0.401-1.479-0.208-1.882,0.43l-0.998,1.588l4.842,3.042l0.999-1.586C29.992,4.481,29.802,3.639,29.163,3.239zM25.198,27.062c0,0.275-0.225,0.5-0.5,0.5h-19c-0.276,0-0.5-0.225-0.5-0.5v-19c0-0.276,0.224-0.5,0.5-0.5h13.244l1.884-3H5.698c-1.93,0-3.5,1.57-3.5,3.5v19c0,1.93,1.57,3.5,3.5,3.5h19c1.93,0,3.5-1.57,3.5-3.5V11.097l-3,4.776V27.062z";

		/// <summary>
		/// Global codes start at 20. IsGlobal treats every code of 20 or more as global, so a new
		/// global kind must be numbered 20 or above, and a non-global one below 20.
		/// </summary>
		public const int TypeGlobalWarning = 20;
		private const string TypeGlobalToolTip = "Broadcast";
		private const string TypeGlobalColor = "#d9534f";
		private const string TypeGlobalAlertColor = "#a94442";
		private const string TypeGlobalAlertBackground = "#f2dede";
		private const string TypeGlobalAlertBorder = "#ebccd1";
		/// <summary>
		/// Code 21 is global by IsGlobal, but IsGlobalAlwaysTop returns false for it because that
		/// method matches only 20.
		/// </summary>
		public const int TypeGlobalInfo = 21;
		private const string TypeGlobalInfoTooltip = "Information";
		private const string TypeGlobalInfoColor = "#449d44";
		private const string TypeGlobalInfoAlertColor = "#3c763d";
		private const string TypeGlobalInfoAlertBackground = "#dff0d8";
		private const string TypeGlobalInfoAlertBorder = "#d6e9c6";

		public const string VectorLink = "\r\nM32.799,21.854l-2.133,2.132c-0.277-0.961-0.798-1.885-1.559-2.683l1.57-1.571c0.562-0.56,0.299-1.519-0.266-2.084\r\nl-1.641-1.64c-0.518-0.518-1.358-0.79-1.983-0.165l-5.245,5.244c-0.597,0.598-0.379,1.443,0.146,1.978v-0.001\r\nc0.009,0.009,0.016,0.019,0.022,0.025l2.805,2.805l-2.121,2.121l-2.805-2.804L19.579,25.2c-0.003-0.004-0.005-0.006-0.008-0.01\r\nc-0.002-0.001-0.003-0.003-0.005-0.004l0,0c-1.778-1.793-1.844-4.521-0.145-6.221l5.245-5.244\r\nc1.699-1.699,4.435-1.627,6.226,0.164l1.641,1.641C34.381,17.374,34.498,20.153,32.799,21.854z M25.236,19.543\r\nc-0.004-0.005-0.01-0.009-0.014-0.013l-2.122,2.121c0.005,0.006,0.01,0.009,0.015,0.014l2.7,2.699\r\nc0.566,0.566,0.827,1.523,0.266,2.086l-5.244,5.244c-0.566,0.566-1.528,0.307-2.093-0.26l-1.641-1.639\r\nc-0.533-0.533-0.758-1.389-0.156-1.99l1.559-1.559c-0.777-0.781-1.302-1.699-1.582-2.661l-2.098,2.098\r\nc-1.704,1.704-1.635,4.442,0.156,6.233l1.64,1.64c1.818,1.817,4.661,1.935,6.336,0.259l5.245-5.244\r\nc1.699-1.699,1.582-4.479-0.267-6.328L25.236,19.543z\r\n";

		/// <summary>
		/// Holds five entries, keyed 0, 1, 2, 20 and 21. Indexing with any other code, such as 3 or
		/// 22, throws KeyNotFoundException, so an unknown type needs TryGetValue or ContainsKey.
		/// </summary>
		public static readonly Dictionary<int, NotificationInfo> NotificationTypeInfos = new Dictionary<int, NotificationInfo>
			                                       {
				                                       {
					                                       TypeDefault, new NotificationInfo
						                                                    {
							                                                    Vector          = VectorBell,
							                                                    Tooltip         = TypeDefaultTooltip,
							                                                    SideColor       = TypeDefaultColor,
							                                                    AlertColor      = TypeDefaultAlertColor,
							                                                    AlertBackground = TypeDefaultAlertBackground,
							                                                    AlertBorder     = TypeDefaultAlertBorder
						                                                    }
					                                       },
				                                       {
					                                       TypeTicket, new NotificationInfo
						                                                   {
																				   Vector          = VectorTicket,
							                                                   Tooltip         = TypeTicketToolTip,
							                                                   SideColor       = TypeTicketColor,
							                                                   AlertColor      = TypeDefaultAlertColor,
							                                                   AlertBackground = TypeDefaultAlertBackground,
							                                                   AlertBorder     = TypeDefaultAlertBorder
						                                                   }
					                                       },
				                                       {
					                                       TypeTicketNote, new NotificationInfo
						                                                       {
																				   Vector          = VectorTicketNote,
							                                                       Tooltip         = TypeTicketToolTip,
							                                                       SideColor       = TypeTicketColor,
							                                                       AlertColor      = TypeDefaultAlertColor,
							                                                       AlertBackground = TypeDefaultAlertBackground,
							                                                       AlertBorder     = TypeDefaultAlertBorder
						                                                       }
					                                       },
				                                       {
					                                       TypeGlobalWarning, new NotificationInfo
						                                                          {
																					  Vector          = VectorBell,
							                                                          Tooltip         = TypeGlobalToolTip,
							                                                          SideColor       = TypeGlobalColor,
							                                                          AlertColor      = TypeGlobalAlertColor,
							                                                          AlertBackground = TypeGlobalAlertBackground,
							                                                          AlertBorder     = TypeGlobalAlertBorder
						                                                          }
					                                       },
				                                       {
					                                       TypeGlobalInfo, new NotificationInfo
						                                                       {
																				   Vector          = VectorBell,
							                                                       Tooltip         = TypeGlobalInfoTooltip,
							                                                       SideColor       = TypeGlobalInfoColor,
							                                                       AlertColor      = TypeGlobalInfoAlertColor,
							                                                       AlertBackground = TypeGlobalInfoAlertBackground,
							                                                       AlertBorder     = TypeGlobalInfoAlertBorder
						                                                       }
					                                       }
			                                       };

		/// <summary>
		/// Built on first read as "net:" + machine name + ":" + a new GUID, for example
		/// "net:PC1:&lt;guid&gt;", then cached in _key. Later reads return the same string for the
		/// rest of the process. A new process gets a new GUID and so a new key.
		/// </summary>
		public static string Key => string.IsNullOrEmpty(_key)
			                            ? _key = string.Format("{0}:{1}:{2}", "net", Environment.MachineName, Guid.NewGuid())
			                            : _key;

		/// <summary>
		/// Null gives false. The negated test means Type &gt;= 20, so 20 and 21 are global, while
		/// 0, 1 and 2 are not.
		/// </summary>
		public static bool IsGlobal(this Notification notification)
		{
			return notification != null && !(notification.Type < TypeGlobalWarning);
		}

		/// <summary>
		/// Same rule as the Notification overload, for anything that exposes a Type.
		/// </summary>
		public static bool IsGlobal(this INotificationType notification)
		{
			return notification != null && !(notification.Type < TypeGlobalWarning);
		}

		/// <summary>
		/// True only for exactly 20, TypeGlobalWarning. Null and 21 both give false.
		/// </summary>
		public static bool IsGlobalAlwaysTop(this Notification notification)
		{
			return notification != null && notification.Type == TypeGlobalWarning;
		}

		/// <summary>
		/// Same rule as the Notification overload, for INotificationType.
		/// </summary>
		public static bool IsGlobalAlwaysTop(this INotificationType notification)
		{
			return notification != null && notification.Type == TypeGlobalWarning;
		}

		/// <summary>
		/// Returns the full path of the app's subfolder under the per-user ApplicationData folder,
		/// creating it when it is missing. Returns an empty string if the folder still does not
		/// exist afterwards.
		/// </summary>
		[SuppressMessage("ReSharper", "EmptyGeneralCatchClause")]
		public static string GetAppDataFolder()
		{
			var appdata = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			appdata = Path.Combine(appdata, FolderNameAppData);
			// The folder already exists, so it is returned without trying to create it.
			if (Directory.Exists(appdata)) return Directory.Exists(appdata) ? appdata : string.Empty;
			// A creation failure, such as denied access or a bad path, is logged and swallowed.
			// Creating the folder therefore never throws to the caller, and the result comes from
			// the check below.
			try
			{
				Directory.CreateDirectory(appdata);
			}
			catch (Exception exception)
			{
				Log.Error("Create App Folder Fail", exception);
			}
			// An empty string means no folder is available. Path.Combine with an empty first part
			// returns only the second part, which is a path relative to the current directory.
			return Directory.Exists(appdata) ? appdata : string.Empty;
		}

		/// <summary>
		/// Null until Key is first read. Key then stores its generated value here.
		/// </summary>
		private static string _key;
	}

	/// <summary>
	/// Name and icon pair for one menu group or menu item in the default menu tables.
	/// </summary>
	public class MenuInfo : IMenuInfo
	{
		public string Name { get; set; }
		public string Icon { get; set; }
	}

	/// <summary>
	/// Display settings for one notification type, stored in NotificationTypeInfos.
	/// </summary>
	public class NotificationInfo
	{
		/// <summary>
		/// Path geometry string for the type's icon.
		/// </summary>
		public string Vector { get; set; }
		public string Tooltip { get; set; }
		/// <summary>
		/// Hex color string, as are the three Alert* properties below.
		/// </summary>
		public string SideColor { get; set; }
		public string AlertColor { get; set; }
		public string AlertBackground { get; set; }
		public string AlertBorder { get; set; }
	}

}
