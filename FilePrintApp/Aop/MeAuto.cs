/*
 * Turns start-at-login on or off by writing or removing the FilePrintApp value under the current
 * user's Run key.
 */
using System;
using Microsoft.Win32;

namespace FilePrintApp.Aop
{
    /// <summary>
    /// 开机自动启动：当前用户的 Run 注册表项
    /// </summary>
    public class MeAuto
    {
        public static void SetMeAutoStart(bool bOpenRun)
        {
            // CreateSubKey opens the key for writing and creates it if it is absent.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
            {
                if (bOpenRun)
                {
                    // The quotes keep a path that contains spaces together as one command.
                    key.SetValue("FilePrintApp", "\"" + Environment.ProcessPath + "\"");
                }
                else
                {
                    // With false, removing a value that is not there is not an error.
                    key.DeleteValue("FilePrintApp", false);
                }
            }
        }
    }
}
