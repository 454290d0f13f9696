using System;
using System.IO;
using Microsoft.Win32;
using NorsaVex.CMM.Common;

namespace NorsaVex.CMM.Tests
{
    /// <summary>
    /// The registry value AppData that names the CMM's config folder. Mono's file-backed registry
    /// takes its folder once per process, so all tests share one.
    /// </summary>
    internal static class CmmEnvironment
    {
        private static readonly string RegistryDir = Path.Combine(Path.GetTempPath(), "cmmtests-registry-" + Guid.NewGuid().ToString("N"));

        public static void UseAppData(string dir)
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", RegistryDir);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KApplicationHelper.REG_CMM))
                key.SetValue(KApplicationHelper.REG_APPDATA_PATH, dir);
        }
    }
}
