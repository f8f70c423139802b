// Stand-in for the Windows registry (Microsoft.Win32.Registry.CurrentUser), which does not work off Windows.
// It holds only the members Reggy calls and keeps the values in memory for the life of the process.
// SylaTra.csproj compiles it into the app only when the app is not built on Windows.
using System;
using System.Collections.Generic;

namespace SylaTra
{
    internal static class Registry
    {
        internal static readonly RegistryKey CurrentUser = new RegistryKey();
    }

    internal class RegistryKey
    {
        Dictionary<string, RegistryKey> _subkeys = new Dictionary<string, RegistryKey>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal RegistryKey CreateSubKey(string name)
        {
            if (!_subkeys.TryGetValue(name, out RegistryKey key))
            {
                key = new RegistryKey();
                _subkeys[name] = key;
            }
            return key;
        }

        internal object GetValue(string name)
        {
            return GetValue(name, null);
        }

        internal object GetValue(string name, object defaultValue)
        {
            return _values.TryGetValue(name, out object value) ? value : defaultValue;
        }

        internal void SetValue(string name, object value)
        {
            _values[name] = value;
        }

        internal void DeleteValue(string name)
        {
            _values.Remove(name);
        }
    }
}
