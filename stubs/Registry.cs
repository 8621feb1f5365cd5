// Stand-in for the Basic4ppc Registry library: hands on to Microsoft.Win32.Registry
// (under Mono, its own store, which MONO_REGISTRY_PATH moves).
using Microsoft.Win32;

namespace Registry
{
	public class Registry
	{
		private RegistryKey root;

		// 0x80000002 is HKEY_LOCAL_MACHINE.
		public void RootKey(uint hive)
		{
			root = RegistryKey.OpenBaseKey((RegistryHive)hive, RegistryView.Default);
		}

		public void SetDWordValue(string subKey, string name, int value)
		{
			SetValue(subKey, name, value, RegistryValueKind.DWord);
		}

		public void SetStringValue(string subKey, string name, string value)
		{
			SetValue(subKey, name, value, RegistryValueKind.String);
		}

		// A missing sub key is created.
		private void SetValue(string subKey, string name, object value, RegistryValueKind kind)
		{
			using (RegistryKey key = root.CreateSubKey(subKey))
				key.SetValue(name, value, kind);
		}
	}
}
