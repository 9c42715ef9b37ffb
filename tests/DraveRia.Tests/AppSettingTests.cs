using System;
using Microsoft.Win32;
using Xunit;

namespace DraveRia.Tests
{
    /// <summary>
    /// AppSetting against a registry key of its own for each test.
    /// </summary>
    public class AppSettingTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own GUID-named key
        /// under the current user and never sees another test's values.
        /// </summary>
        private readonly string m_Key = @"Software\DraveRia.Tests\" + Guid.NewGuid().ToString("N");

        public AppSettingTests()
        {
            // Created up front so that Stored can open the key before AppSetting writes anything,
            // and so that DeleteSubKeyTree in Dispose, which throws for a missing key, always
            // finds it.
            Registry.CurrentUser.CreateSubKey(m_Key).Close();
        }

        /// <summary>
        /// The key opened anew for each look: under Mono, closing one handle of a key, as
        /// AppSetting does, ends every other handle of it.
        /// </summary>
        private RegistryKey Stored
        {
            get { return Registry.CurrentUser.OpenSubKey(m_Key); }
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(m_Key);
        }

        [Fact]
        public void AutoSaveStoresTheOptionsAndOffDeletesThemButKeepsAutoSave()
        {
            AppSetting setting = new AppSetting(m_Key);
            setting.AutoSave = true;
            setting.MirrorMode = 1;
            setting.AspectRatio = 3;
            setting.m_iFPSConstraint = 20;
            setting.m_FileShareRootPath = @"C:\Share";

            Assert.True(AppSetting.SaveSetting(setting));
            // MirrorMode 1 is expected to be stored as ExtendMode "True", with no MirrorMain value
            // written at all.
            Assert.Equal("True", Stored.GetValue("ExtendMode"));
            Assert.Null(Stored.GetValue("MirrorMain"));
            Assert.Equal(3, Stored.GetValue("AspectRatio"));
            Assert.Equal(20, Stored.GetValue("FPSConstraint"));
            Assert.Equal(@"C:\Share", Stored.GetValue("FileShareRootPath"));
            Assert.Equal("True", Stored.GetValue("AutoSave"));

            // Turning AutoSave off must delete every stored option but still write AutoSave itself
            // as "False", so the off choice is kept.
            setting.AutoSave = false;
            Assert.True(AppSetting.SaveSetting(setting));
            Assert.Null(Stored.GetValue("ExtendMode"));
            Assert.Null(Stored.GetValue("AspectRatio"));
            Assert.Null(Stored.GetValue("FPSConstraint"));
            Assert.Null(Stored.GetValue("FileShareRootPath"));
            Assert.Equal("False", Stored.GetValue("AutoSave"));
        }

        [Fact]
        public void AttachedVirtualDisplayIsKeptUntilAnEmptyNameClearsIt()
        {
            // The display calls are static and use the default setting's key, so that key is
            // pointed at this test's key first.
            AppSetting.GetDefaultSetting().RegistryKey = m_Key;
            string deviceName = "";
            uint targetID = 7;
            // With nothing stored, the load returns false and leaves the ref arguments as they
            // were, so targetID is still 7.
            Assert.False(AppSetting.LoadLastAttachedDisplay(ref deviceName, ref targetID));
            Assert.Equal(7u, targetID);

            Assert.True(AppSetting.SaveAttachedDisplay(@"\\.\DISPLAY_VIRTUAL1", 1));
            Assert.True(AppSetting.LoadLastAttachedDisplay(ref deviceName, ref targetID));
            Assert.Equal(@"\\.\DISPLAY_VIRTUAL1", deviceName);
            Assert.Equal(1u, targetID);

            // An empty device name counts as a successful save and removes the stored values,
            // leaving the key with no value names.
            Assert.True(AppSetting.SaveAttachedDisplay("", 0));
            Assert.False(AppSetting.LoadLastAttachedDisplay(ref deviceName, ref targetID));
            Assert.Empty(Stored.GetValueNames());
        }
    }
}
