using System;
using System.Configuration;
using FilePrintApp;

namespace FilePrintApp.Tests
{
    public class ProbeTests
    {
        [Fact]
        public void Probe()
        {
            Console.WriteLine("cfg=" + AppContext.GetData("APP_CONFIG_FILE"));
            Console.WriteLine("exe=" + ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath);
            Console.WriteLine("val=[" + ConfigHelper.GetAppConfig("MqttPort") + "]");
            ConfigHelper.UpdateAppConfig("MqttPort", "1883");
            Console.WriteLine("val=[" + ConfigHelper.GetAppConfig("MqttPort") + "]");
            Console.WriteLine("exe=" + ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath);
        }
    }
}
