// Stand-in for the backend API, which can't be had here. It serves, from its data folder (setting DataFolder):
// api/Base/GetOssStoreConfig (OssConfig.json, AES-encrypted; an empty EndPortAddress points at this server),
// the object store (HEAD/GET/PUT of /<bucket>/<key>, kept under store/), and the two
// api/T_OssStoreFilesObject calls of the download service (records.json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Elnonex.AutoPrint.Veltevik.Core.Entitys;
using Elnonex.AutoPrint.Veltevik.Core.VO;
using Elnonex.AutoPrint.Veltevik.WorkService.DataCore.Helper;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

public static class ApiServer
{
    private static readonly object _recordsLock = new object();

    public static WebApplication Create(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        string sDataFolder = Path.GetFullPath(app.Configuration["DataFolder"] ?? "data");
        string sRecordsPath = Path.Combine(sDataFolder, "records.json");

        string ObjectPath(string sBucket, string sKey) =>
            Path.Combine(sDataFolder, "store", Uri.EscapeDataString(sBucket), Uri.EscapeDataString(sKey));

        app.MapPost("/api/Base/GetOssStoreConfig", (HttpRequest request) =>
        {
            var config = File.ReadAllText(Path.Combine(sDataFolder, "OssConfig.json")).ToObject<OssConfig>();
            if (string.IsNullOrEmpty(config.EndPortAddress))
            {
                config.EndPortAddress = request.Scheme + "://" + request.Host;
            }
            return Reply(new ApiResult<string> { Code = 0, Data = AESHelper.Encrypt(config.Encode()) });
        });

        app.MapMethods("/{bucket}/{key}", new[] { "GET", "HEAD" }, (string bucket, string key) =>
        {
            string sPath = ObjectPath(bucket, key);
            return File.Exists(sPath) ? Results.File(sPath, "application/octet-stream") : Results.NotFound();
        });

        app.MapPut("/{bucket}/{key}", async (string bucket, string key, HttpRequest request) =>
        {
            string sPath = ObjectPath(bucket, key);
            Directory.CreateDirectory(Path.GetDirectoryName(sPath));
            using (var file = File.Create(sPath))
            {
                await request.Body.CopyToAsync(file);
            }
            return Results.Ok();
        });

        app.MapPost("/api/T_OssStoreFilesObject/GetNotDownOssStoreFilesObjectsByEncrypt", async (HttpRequest request) =>
        {
            string sOrgID = (await ReadBody<FindModel>(request)).Id.Decrypt();
            lock (_recordsLock)
            {
                var records = File.ReadAllText(sRecordsPath).ToObject<List<T_OssStoreFilesObject>>();
                return Reply(new ApiResult<List<T_OssStoreFilesObject>>
                {
                    Code = 0,
                    Data = records.Where(r => r.OrgInfoId == sOrgID && r.ReadTimes == 0).ToList()
                });
            }
        });

        app.MapPost("/api/T_OssStoreFilesObject/UpdateOssStoreFilesObjectReadTimes", async (HttpRequest request) =>
        {
            string sID = (await ReadBody<FindModel>(request)).Id;
            lock (_recordsLock)
            {
                var records = File.ReadAllText(sRecordsPath).ToObject<List<T_OssStoreFilesObject>>();
                var record = records.FirstOrDefault(r => r.Id == sID);
                if (record == null)
                {
                    return Reply(new ApiResult<bool> { Code = 1, Message = "记录不存在：" + sID });
                }
                record.ReadTimes++;
                File.WriteAllText(sRecordsPath, records.Encode());
                return Reply(new ApiResult<bool> { Code = 0, Data = true });
            }
        });

        return app;
    }

    private static async Task<T> ReadBody<T>(HttpRequest request)
    {
        using (var reader = new StreamReader(request.Body))
        {
            return (await reader.ReadToEndAsync()).ToObject<T>();
        }
    }

    private static IResult Reply(object result)
    {
        return Results.Content(result.Encode(), "application/json");
    }
}
