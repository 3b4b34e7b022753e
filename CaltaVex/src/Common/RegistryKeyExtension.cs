/*
 * Extension methods that read and write registry values while turning failures into fallback
 * results instead of exceptions. A null key or a blank name gives null, an empty string, the
 * caller's default or Unknown, or makes a write do nothing. Exceptions are logged and swallowed.
 * Typed reads fetch a raw string or int through GetStringValue or GetIntValue and then apply a
 * caller-supplied converter. The JSON helpers plug JsonConvert into those same paths. Writes pass
 * through SetValueEx into SetStringValue, except SetIntValue, which stores a DWORD.
 */
using System;
using BrideMex.Common;
using Microsoft.Win32;
using Newtonsoft.Json;
using ServiceStack.Logging;

namespace CaltaVex.Common {
	public static class RegistryKeyExtension {
		private static readonly ILog Log = LogManager.GetLogger(typeof(RegistryKeyExtension));

		public static RegistryKey OpenSubKeyRead(this RegistryKey key, string subkeyName) {
			return OpenSubKeyGeneral(key, subkeyName, false);
		}

		public static RegistryKey OpenSubKeyWrite(this RegistryKey key, string subkeyName) {
			return OpenSubKeyGeneral(key, subkeyName, true);
		}

		/// <summary>
		/// The write path uses CreateSubKey, so asking for a writable subkey creates it when
		/// missing. The read path returns null for a missing subkey. Errors such as denied access
		/// are logged and also give null, so callers must null-check.
		/// </summary>
		public static RegistryKey OpenSubKeyGeneral(this RegistryKey key, string subkeyName, bool writeable) {
			if (key == null || string.IsNullOrWhiteSpace(subkeyName)) return null;
			subkeyName = subkeyName.Trim();

			try {
				return writeable
					? key.CreateSubKey(subkeyName, RegistryKeyPermissionCheck.ReadWriteSubTree)
					: key.OpenSubKey(subkeyName, RegistryKeyPermissionCheck.ReadSubTree);
			}
			catch (Exception e) {
				Log.Error("OpenRegistryKey Error", e);
				return null;
			}
		}

		/// <summary>
		/// A missing, blank or non-string value, or a throwing converter, all give defaultValue.
		/// For example, "abc" passed to int.Parse throws FormatException, which is logged, and the
		/// default is returned.
		/// </summary>
		public static TValue GetValueEx<TValue>(this RegistryKey key, string name, TValue defaultValue, Func<string, TValue> convert) {
			if (convert == null) return defaultValue;

			var strValue = GetStringValue(key, name);
			if (string.IsNullOrWhiteSpace(strValue)) return defaultValue;

			try {
				return convert(strValue);
			}
			catch (Exception e) {
				Log.Warn(string.Format("Key Value convert to Struct Type fail. Type: {0}, String Value: {1}", typeof(TValue), strValue), e);
				return defaultValue;
			}
		}

		public static TJson GetValueJson<TJson>(this RegistryKey key, string name, TJson defaultValue) {
			return GetValueEx<TJson>(key, name, defaultValue, JsonConvert.DeserializeObject<TJson>);
		}

		public static string GetStringValue(this RegistryKey key, string name) {
			if (key == null || string.IsNullOrWhiteSpace(name)) return string.Empty;
			name = name.Trim();

			try {
				// The "as string" cast turns DWORD, binary or multi-string values into null, which
				// is then reported as empty.
				var value = key.GetValue(name, string.Empty) as string;
				return value ?? string.Empty;
			}
			catch (Exception e) {
				Log.Warn("Get Value from RegistryKey Error", e);
				return string.Empty;
			}
		}

		/// <summary>
		/// The compiler picks this overload over the string one from the converter's parameter
		/// type. A null from GetIntValue means the value is missing or not a DWORD.
		/// </summary>
		public static TValue GetValueEx<TValue>(this RegistryKey key, string name, TValue defaultValue, Func<int, TValue> convert) {
			if (convert == null) return defaultValue;

			var intValue = GetIntValue(key, name);
			if (intValue == null) return defaultValue;

			try {
				return convert((int)intValue);
			}
			catch (Exception e) {
				Log.Warn(string.Format("Key Value convert to Struct Type fail. Type: {0}, Int Value: {1}", typeof(TValue), intValue), e);
				return defaultValue;
			}
		}

		public static int? GetIntValue(this RegistryKey key, string name) {
			if (key == null || string.IsNullOrWhiteSpace(name)) return null;
			name = name.Trim();

			try {
				// The cast only matches int data, so a string value "5" or a QWORD yields null
				// rather than a number.
				return key.GetValue(name, null) as int?;
			}
			catch (Exception e) {
				Log.Warn("Get Value from RegistryKey Error", e);
				return null;
			}
		}

		public static void SetIntValue(this RegistryKey key, string name, int value) {
			if (key == null || string.IsNullOrWhiteSpace(name)) return;
			name = name.Trim();

			try {
				key.SetValue(name, value, RegistryValueKind.DWord);
			}
			catch (Exception e) {
				Log.Warn(string.Format("Save value to registry fail. Name: {0}, Value: {1}", name, value), e);
			}
		}

		public static void SetJsonValue<TJson>(this RegistryKey key, string name, TJson value) {
			SetValueEx<TJson>(key, name, value, obj => JsonConvert.SerializeObject(obj));
		}

		public static void SetValueEx<TValue>(this RegistryKey key, string name, TValue value, Func<TValue, string> convert) {
			// A null value, or a converter that throws or returns null, writes nothing and leaves
			// any existing registry value untouched.
			if (value == null) return;

			string strValue;
			try {
				strValue = convert(value);
			}
			catch (Exception e) {
				Log.Warn(string.Format("Convertion from TValue to String fail. Type: {0}", typeof(TValue)), e);
				return;
			}
			if (strValue == null) return;

			SetStringValue(key, name, strValue);
		}

		public static void SetStringValue(this RegistryKey key, string name, string value) {
			if (key == null || string.IsNullOrWhiteSpace(name)) return;
			name = name.Trim();

			try {
				key.SetValue(name, value.OrEmpty());
			}
			catch (Exception e) {
				Log.Warn(string.Format("Save value to registry fail. Name: {0}, Value: {1}", name, value), e);
			}
		}

		public static RegistryValueKind GetValueKindEx(this RegistryKey key, string name) {
			if (key == null || string.IsNullOrWhiteSpace(name)) return RegistryValueKind.Unknown;

			try {
				return key.GetValueKind(name);
			}
			catch (System.IO.IOException) {
				return RegistryValueKind.Unknown;
			}
			catch (Exception e) {
				Log.Warn(string.Format("Fail get registry value kind. Name: {0}", name), e);
				return RegistryValueKind.Unknown;
			}
		}
	}
}
