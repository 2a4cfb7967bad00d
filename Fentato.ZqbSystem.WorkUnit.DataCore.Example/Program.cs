using System;
using System.IO;
using Fentato.ZqbSystem.WorkUnit.DataCore;
using Microsoft.Extensions.Configuration;

// Example of SoftWareVersionIssueLogic: publishes the files of a release folder to object storage and
// announces the release on NorraRio/SoftWareVersion/<AppName>.Update.
// Settings come from appsettings.json beside this file; any of them can be given on the command line,
// e.g. --ReleaseFolder /tmp/release --Zip false.
var config = new ConfigurationBuilder().SetBasePath(Directory.GetCurrentDirectory())
    .AddJsonFile("appsettings.json").AddCommandLine(args).Build();

// The logic joins the folder and its files with '\', so the folder is given with its separator at the end.
string sReleaseFolder = Path.TrimEndingDirectorySeparator(Path.GetFullPath(config["ReleaseFolder"])) + Path.DirectorySeparatorChar;
string sMessage = string.Empty;
var logic = SoftWareVersionIssueLogic.GetInstance();

logic.RegisterMessageProccessEvents((sender, e) =>
{
    switch (e.GetMsgType())
    {
        case SoftIssueMessageProccessEvents.TotalSteps:
            Console.WriteLine("TotalSteps: " + e.GetMsgObject());
            break;
        case SoftIssueMessageProccessEvents.OnGoing:
            var item = (SoftIssueMessageProccessEvents.StepItem)e.GetMsgObject();
            Console.WriteLine("OnGoing: " + item.Step + " " + item.Message);
            break;
        case SoftIssueMessageProccessEvents.Compelete:
            Console.WriteLine("Compelete: " + e.GetMsgObject());
            break;
        default:
            Console.WriteLine("Error: " + e.GetMsgObject());
            break;
    }
}, null);

if (!logic.Init(config["AppName"], config["Version"], config["Description"], int.Parse(config["UpdateType"]), sReleaseFolder,
    config["BaseApiURI"], config["Broker"], int.Parse(config["Port"]), false, 0, 1, (int)MQTTClient.MqttContract.DataType.JSONType,
    "Issue_" + Guid.NewGuid().ToString("N"), "", "", true, 60, false, ref sMessage))
{
    Console.WriteLine("Init failed: " + sMessage);
    return 1;
}

logic.Issue(bool.Parse(config["Zip"]));
return 0;
