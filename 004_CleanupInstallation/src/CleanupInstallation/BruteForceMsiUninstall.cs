/*
 * Removes leftover Windows Installer registration for one product by editing the registry directly
 * rather than through the installer. RemoveMsiRemainsFromRegistry squishes a fixed upgrade code
 * and looks it up under the classes-root or machine-wide UpgradeCodes key. For each product code
 * listed there it calls RemoveMsiRemainsFromRegistryProductCode to delete feature, product and
 * per-user component data, then deletes the uninstall entry and finally the upgrade-code keys.
 * Other methods delete fixed key paths in the machine hive, the classes root and each loaded user
 * hive. Every helper swallows exceptions and logs to CleanupProtocol only after a deletion call
 * returns, and all hive access uses the 64-bit view.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CleanupInstallation
{
	class BruteForceMsiUninstall
	{
		/// <summary>
		/// Group lengths for the squished layout; they sum to 32, the hex digit count of a GUID,
		/// and applying the pattern twice restores the original order, so it serves both conversion
		/// directions.
		/// </summary>
		private static readonly int[] m_guidRegistryFormatPattern = { 8, 4, 4, 2, 2, 2, 2, 2, 2, 2, 2 };
		/// <summary>
		/// Parsed by new Guid in RemoveMsiRemainsFromRegistry; a malformed value would throw there,
		/// before the try block.
		/// </summary>
		private const string UpgradeCode = "F10EA5E9-3F7C-4DEE-8F3E-AD31D45CF11E";
		/// <summary>
		/// Relative to HKEY_CLASSES_ROOT; the machine-wide equivalent is written out in full below.
		/// </summary>
		private const string UpgradeCodeRegistryKey = @"Installer\UpgradeCodes";
		private const string FeaturesRegistryKey    = @"Installer\Features";
		private const string ProductsRegistryKey    = @"Installer\Products";

		/// <summary>
		/// Returns false when the upgrade code is found under neither location or an exception
		/// escapes the outer try; returns true once it was found, even if individual deletions
		/// failed.
		/// </summary>
		internal static bool RemoveMsiRemainsFromRegistry()
		{
			Guid upgradeCode = new Guid(UpgradeCode);
			// Guid.ToString gives lowercase digits, so the squished result is uppercased, e.g.
			// 76543210ba98... becomes 76543210BA98....
			string registryUpgradeCode = ConvertToRegistryFormat(upgradeCode).ToUpper();

			try
			{
				// The 64-bit view is requested explicitly so the native keys are reached even when
				// the process runs as 32-bit.
				RegistryKey HKEY_LOCAL_MACHINE = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
				RegistryKey HKEY_CLASSES_ROOT = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry64);
				// Opened writable because its child key is deleted at the end; OpenSubKey returns
				// null for an absent path, which the null-conditional calls carry through.
				RegistryKey installerUpgradeCodes = HKEY_CLASSES_ROOT.OpenSubKey(UpgradeCodeRegistryKey, true);
				RegistryKey specificUpgradeCode = installerUpgradeCodes?.OpenSubKey(registryUpgradeCode, true);
				
				// Falls back to the machine-wide installer location when the classes-root lookup
				// found nothing.
				if (specificUpgradeCode == null)
				{
					specificUpgradeCode = HKEY_LOCAL_MACHINE
						.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes", true)
						?.OpenSubKey(registryUpgradeCode, true);

					if (specificUpgradeCode == null)
					{
						// Nothing has been deleted at this point.
						CleanupProtocol.WriteProtocolEntry($"Upgrade code {upgradeCode} / {registryUpgradeCode} not found.");
						return false;
					}
				}

				// the name of the value is what we're looking for -
				// "the encoded installed product code"
				foreach (var valueName in specificUpgradeCode.GetValueNames())
				{
					// Gives the dashed lowercase GUID without braces, or an empty string if the
					// value name is not a valid 32-digit code.
					string productCodeString = ConvertFromRegistryFormat(valueName);
					CleanupProtocol.WriteProtocolEntry($"Installed product code {productCodeString} / {valueName}");
					// Its result is always true and is not checked.
					RemoveMsiRemainsFromRegistryProductCode(valueName);
					
					try
					{
						// Uninstall entries are named by the braced GUID, so braces are added;
						// DeleteSubKey throws when the entry is missing or still has subkeys, and
						// the catch then skips the log line.
						RegistryKey uninstallKey = HKEY_LOCAL_MACHINE.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", true);
						var uninstallSubkey = "{" + productCodeString + "}";
						uninstallKey?.DeleteSubKey($"{uninstallSubkey}");
						CleanupProtocol.WriteProtocolEntry($"Removed key {uninstallKey?.ToString()}\\{uninstallSubkey}");
					}
					catch (Exception) { }
				}

				// Must run after the loop, which reads the value names from this key; DeleteSubKey
				// fails on a key that has subkeys and the exception is swallowed.
				try { installerUpgradeCodes?.DeleteSubKey(registryUpgradeCode); CleanupProtocol.WriteProtocolEntry($"Removed key {installerUpgradeCodes?.ToString()}\\{registryUpgradeCode}"); } 
				catch (Exception) { }
				try
				{
					// The machine-wide copy is removed too, whichever location the lookup used.
					RegistryKey machineInstallerUpgradeCodes = HKEY_LOCAL_MACHINE.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes", true);
					machineInstallerUpgradeCodes?.DeleteSubKey(registryUpgradeCode);
					CleanupProtocol.WriteProtocolEntry($"Removed key {machineInstallerUpgradeCodes?.ToString()}\\{registryUpgradeCode}");
				}
				catch (Exception) { }

				return true;
			}
			catch (Exception) { }
			return false;
		}

		/// <summary>
		/// Deletes what is registered for one squished product code: its feature key, its product
		/// tree and, for every SID under UserData, the component keys that reference it and its
		/// product entry. Each step has its own catch so one failure does not stop the rest; the
		/// result is always true.
		/// </summary>
		private static bool RemoveMsiRemainsFromRegistryProductCode(string registryProductCode)
		{
			RegistryKey HKEY_CLASSES_ROOT = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry64);

			try
			{
				RegistryKey installerFeatures = HKEY_CLASSES_ROOT.OpenSubKey(FeaturesRegistryKey, true);
				// DeleteSubKey, not the tree variant, so a feature key with subkeys stays and the
				// exception is swallowed.
				installerFeatures?.DeleteSubKey(registryProductCode);
				CleanupProtocol.WriteProtocolEntry($"Removed key {installerFeatures?.ToString()}\\{registryProductCode}");
			}
			catch (Exception) { }

			try
			{
				RegistryKey installerProducts = HKEY_CLASSES_ROOT.OpenSubKey(ProductsRegistryKey, true);
				installerProducts?.DeleteSubKeyTree(registryProductCode);
				CleanupProtocol.WriteProtocolEntry($"Removed key {installerProducts?.ToString()}\\{registryProductCode}");
			}
			catch (Exception) { }

			try 
			{
				RegistryKey HKEY_LOCAL_MACHINE = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
				// Opened read-only; only the child keys opened below need write access.
				RegistryKey installerUserData = HKEY_LOCAL_MACHINE.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData");
				if (installerUserData != null)
				{
					// Each subkey name is treated as a user SID holding Components and Products
					// keys.
					foreach (var userSid in installerUserData.GetSubKeyNames())
					{
						var subKeyString = $@"{userSid}\Components";
						try
						{
							RegistryKey keyComponents = installerUserData.OpenSubKey(subKeyString, true);
							if (keyComponents != null)
							{
								// Matching names are collected first and deleted in a second pass,
								// so enumeration ends before the key set changes.
								List<string> componentsWithProduct = new List<string>();
								 // Get the sub keys, which contain "each feature's component group GUID"
								foreach ( string subKeyComponent in keyComponents.GetSubKeyNames())
								{
									RegistryKey keySubComponent = keyComponents.OpenSubKey(subKeyComponent);
									if ( keySubComponent != null )
									{
										//Check if it contains the product code
										if ( keySubComponent.GetValue(registryProductCode) != null )
											componentsWithProduct.Add(subKeyComponent);
									}
								}
								foreach (string componentKeyName in componentsWithProduct)
								{
									try
									{
										// Deletes the whole component key, including any values it
										// holds for other product codes.
										keyComponents.DeleteSubKeyTree(componentKeyName);
										CleanupProtocol.WriteProtocolEntry($"Removed key {keyComponents.ToString()}\\{componentKeyName}");
									}
									catch (Exception) { }
								}
							}
						}
						catch (Exception) { }

						try
						{
							string installerUserDataProductsKey = $@"{userSid}\Products";
							RegistryKey installerUserDataProducts = installerUserData.OpenSubKey(installerUserDataProductsKey, true);
							if (installerUserDataProducts != null)
							{
								try
								{
									// Removes this SID's product entry as a tree, i.e.
									// UserData\<sid>\Products\<squished code>.
									installerUserDataProducts.DeleteSubKeyTree(registryProductCode);
									CleanupProtocol.WriteProtocolEntry($"Removed key {installerUserDataProducts.ToString()}\\{registryProductCode}");
								}
								catch (Exception) { }
							}
						}
						catch (Exception) { }
					}
				}
			}
			catch (Exception) { }

			return true;
		}

		/// <summary>
		/// The Windows Installer stores the product code in a registry key, but it's
		/// stored in a "squished" format. This formats the Guid in the same way
		/// that it is stored in the registry, so that we can easily query the registry
		/// for the correct key.
		/// </summary>
		static string ConvertToRegistryFormat(Guid productCode)
		{
			// Example: 01234567-89ab-cdef-0123-456789abcdef loses its dashes, then 01234567
			// becomes 76543210, 89ab becomes ba98, cdef becomes fedc and each pair flips, giving
			// 76543210ba98fedc1032547698badcfe.
			return Reverse(productCode, m_guidRegistryFormatPattern);
		}

		/// <summary>
		/// Converts an encoded product code from the registry format back to a Guid string;
		/// returns an empty string if it is not valid.
		/// </summary>
		static string ConvertFromRegistryFormat(string registryProductCode)
		{
			// 32 is the sum of the pattern groups; any other length would make Substring throw or
			// drop characters, so it is rejected up front.
			if (registryProductCode == null || registryProductCode.Length != 32)
			{
				return string.Empty;
			}

			try
			{
				// Guid.Parse accepts the undashed 32-digit form; non-hex characters throw
				// FormatException and fall through to the empty result.
				Guid productCode = Guid.Parse(Reverse(registryProductCode, m_guidRegistryFormatPattern));
				// Gives the dashed lowercase form, e.g. 76543210ba98fedc1032547698badcfe turns
				// back into 01234567-89ab-cdef-0123-456789abcdef.
				return productCode.ToString();
			}
			catch (Exception) { }
			return string.Empty;
		}

		/// <summary>
		/// Takes in a group of integers, which specify the lengths
		/// of substrings to reverse. For example, a pattern of
		/// {1, 2, 3} will reverse the first character of the
		/// value, then the next two characters, then the next
		/// three characters.
		/// </summary>
		static string Reverse(object value, params int[] pattern)
		{
			// Convert the value to a simple string, stripping out
			// the dashes so that we can just work with 1 long string.
			string target = value.ToString().Replace("-", "");

			// Substring throws ArgumentOutOfRangeException if the pattern runs past the end, and
			// characters beyond the pattern's total are dropped.
			var builder = new StringBuilder();

			var index = 0;
			foreach (int groupLength in pattern)
			{
				// Reverse here is LINQ's, yielding the group's characters back to front, collected
				// into a char array for Append.
				builder.Append(
					target.Substring(index, groupLength).Reverse().ToArray());
				index += groupLength;
			}

			return builder.ToString();
		}

		//
		// internal methods
		//

		internal static void RemoveDiverseRegistryKeys()
		{
			RemoveKey(RegistryHive.LocalMachine,  @"SOFTWARE\Classes\CyterenUcc.UCOfficeIntegration");
			RemoveKey(RegistryHive.LocalMachine,  @"SOFTWARE\Classes\CyterenUcc.UCOfficeIntegration.1");
			RemoveKey(RegistryHive.LocalMachine,  @"SOFTWARE\Clients\Internet Call\CYTEREN UCC Client");
			RemoveKey(RegistryHive.LocalMachine,  @"SOFTWARE\IM Providers\CyterenUcClient");
			RemoveKey(RegistryHive.LocalMachine,  @"SOFTWARE\WOW6432Node\IM Providers\CyterenUcClient");
			RemoveKey(RegistryHive.LocalMachine,  @"SOFTWARE\MAYComputer\eDocPrintPro\Def\CYTEREN Fax");
			RemoveKey(RegistryHive.LocalMachine,  @"SOFTWARE\MAYComputer\eDocPrintPro\Man\CYTEREN Fax");
			RemoveKey(RegistryHive.LocalMachine,  @"SOFTWARE\MAYComputer\eDocPrintPro\CYTEREN Fax");
			RemoveKey(RegistryHive.LocalMachine,  @"SOFTWARE\Microsoft\Office\Outlook\Addins\SF.UcClient.OutlookConnector.AddinModule");
			RemoveKey(RegistryHive.LocalMachine,  @"SOFTWARE\WOW6432Node\Microsoft\Office\Outlook\Addins\SF.UcClient.OutlookConnector.AddinModule");
			RemoveKey(RegistryHive.LocalMachine,  @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Print\Printers\CYTEREN Fax");
			RemoveKey(RegistryHive.LocalMachine,  @"SOFTWARE\WOW6432Node\Microsoft\Windows NT\CurrentVersion\Print\Printers\CYTEREN Fax");
			RemoveKey(RegistryHive.LocalMachine,  @"SOFTWARE\CYTEREN\UC_CLIENT");
			RemoveKey(RegistryHive.LocalMachine,  @"SYSTEM\CurrentControlSet\Control\Print\Environments\Windows x64\Drivers\Version-3\CYTEREN Fax");
			RemoveKey(RegistryHive.LocalMachine,  @"SYSTEM\CurrentControlSet\Control\Print\Printers\CYTEREN Fax");
			RemoveKey(RegistryHive.LocalMachine,  @"SYSTEM\CurrentControlSet\Services\EventLog\Application\CYTEREN");
			RemoveKey(RegistryHive.LocalMachine,  @"SYSTEM\CurrentControlSet\Services\EventLog\Application\CyterenUccApiRegistryService");
			RemoveKey(RegistryHive.LocalMachine,  @"SYSTEM\CurrentControlSet\Services\EventLog\CYTEREN");
			RemoveKey(RegistryHive.LocalMachine,  @"SYSTEM\CurrentControlSet\Services\CyterenUccApiRegistryService");
			// The only classes-root entry; the per-user copy under Software\Classes is handled in
			// RemoveUserValues.
			RemoveKey(RegistryHive.ClassesRoot   , @"cyteren.callto");
		}

		internal static void RemoveDiverseRegistryKeysForUsers()
		{
			// HKEY_USERS lists only hives currently loaded, so users who are not logged on are not
			// reached.
			RegistryKey usersKey = RegistryKey.OpenBaseKey(RegistryHive.Users, RegistryView.Registry64);
			foreach (var name in usersKey.GetSubKeyNames())
			{
				// OpenSubKey returns null for a key it cannot find; the helpers then throw inside
				// their own try blocks and skip every entry for that name.
				RemoveUserValues(usersKey.OpenSubKey(name, true));
			}
		}

		/// <summary>
		/// Takes a user hive root; three values are removed from shared keys rather than the keys
		/// themselves, then five keys are deleted as trees.
		/// </summary>
		internal static void RemoveUserValues(RegistryKey userKey)
		{
			RemoveValue(userKey, @"Software\Microsoft\Windows\CurrentVersion\Run",  "CyterenUcClient");
			RemoveValue(userKey, @"Software\Microsoft\Windows NT\CurrentVersion\Devices", "CYTEREN Fax");
			RemoveValue(userKey, @"Software\Microsoft\Windows NT\CurrentVersion\PrinterPorts", "CYTEREN Fax");

			RemoveKey(userKey,  @"Software\Classes\cyteren.callto");
			RemoveKey(userKey,  @"Software\IM Providers\CyterenUcClient");
			RemoveKey(userKey,  @"Software\MAY Computer\eDocPrintPro\CYTEREN Fax");
			RemoveKey(userKey,  @"Software\Microsoft\Office\Outlook\Addins\SF.UcClient.OutlookConnector.AddinModule");
			RemoveKey(userKey,  @"Software\CYTEREN\UC_CLIENT");
		}

		/// <summary>
		/// Works for any hive. A missing key throws, so only actual
		/// removals are logged.
		/// </summary>
		internal static void RemoveKey(RegistryHive hive, string subkey)
		{
			// A fresh base key is opened on each call.
			RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);

			try
			{
				baseKey.DeleteSubKeyTree(subkey);
				CleanupProtocol.WriteProtocolEntry($"Removed key {baseKey?.ToString()}\\{subkey}");
			}
			catch (Exception) { }
		}

		internal static void RemoveKey(RegistryKey parentKey, string subkey)
		{
			try
			{
				// DeleteSubKeyTree throws on a missing subkey, so the log line runs only for a
				// real removal.
				parentKey.DeleteSubKeyTree(subkey);
				CleanupProtocol.WriteProtocolEntry($"Removed key {parentKey?.ToString()}\\{subkey}");
			}
			catch (Exception) { }
		}

		/// <summary>
		/// A missing subkey returns silently; a missing value makes DeleteValue throw, which skips
		/// the log line.
		/// </summary>
		internal static void RemoveValue(RegistryKey parentKey, string subkeyName, string valueName)
		{
			try
			{
				var subKey = parentKey.OpenSubKey(subkeyName, true);
				if (subKey == null)
					return;

				subKey?.DeleteValue(valueName);
				CleanupProtocol.WriteProtocolEntry($"Removed value {subKey?.ToString()}\\{valueName}");
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Same as the overload above, starting from a hive opened in the 64-bit view.
		/// </summary>
		internal static void RemoveValue(RegistryHive hive, string subkeyName, string valueName)
		{
			RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);

			try
			{
				var subKey = baseKey.OpenSubKey(subkeyName, true);
				if (subKey == null)
					return;

				subKey?.DeleteValue(valueName);
				CleanupProtocol.WriteProtocolEntry($"Removed value {subKey?.ToString()}\\{valueName}");
			}
			catch (Exception) { }
		}
	}
}
