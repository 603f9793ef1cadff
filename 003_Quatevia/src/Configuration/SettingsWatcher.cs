/*
 * Holds handlers for settings events; the constructor only calls StartupHelper.Initialize, and
 * both handler bodies are empty, so they neither change nor cancel anything.
 */
using System.Runtime.CompilerServices;
using System.Configuration;
using System.ComponentModel;

namespace Configuration {
    internal sealed class SettingsWatcher {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SettingsWatcher() {
            Utilities.Startup.StartupHelper.Initialize();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSettingChanging(object sender, SettingChangingEventArgs e) {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSettingsSaving(object sender, CancelEventArgs e) {
        }
    }
}
