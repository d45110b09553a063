// Stands in for RFS, the platform storage layer: each storage keeps its folders and files under
// Application.persistentDataPath/Storage/<app|user-N>/, and every request completes on the next frame through the callback.
// Its API is written in the game's own types (PlayerProfile, AsyncResult), so this file is compiled into the Game assembly
// (src/Game.csproj links stubs/RFS/*.cs); Stubs.csproj leaves it out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;

namespace RFS
{
    public class DataInfo
    {
        public string name;
        public long size;
        public DateTime modified;
    }

    public class DataStorage : IDisposable
    {
        readonly string root;
        bool disposed;
        public PlayerProfile profile { get; private set; }

        DataStorage(PlayerProfile profile)
        {
            this.profile = profile;
            string owner = profile == null || profile.userId < 0 ? "app" : "user-" + profile.userId;
            root = Path.Combine(Application.persistentDataPath, "Storage", owner);
        }

        public static void CreateStorage(PlayerProfile profile, Action<DataStorage, AsyncResult> callback)
        {
            var ds = new DataStorage(profile);
            Runtime.RunLater(() =>
            {
                try { Directory.CreateDirectory(ds.root); callback?.Invoke(ds, AsyncResult.Success()); }
                catch (Exception e) { callback?.Invoke(null, AsyncResult.Error(e.Message)); }
            });
        }

        string FilePath(string folder, string file) => Path.Combine(root, folder ?? "", file ?? "");

        void Later(Action work, Action<AsyncResult> fail)
        {
            if (disposed) { Runtime.RunLater(() => fail(AsyncResult.Error("storage disposed"))); return; }
            Runtime.RunLater(() =>
            {
                try { work(); }
                catch (Exception e) { fail(AsyncResult.Error(e.Message)); }
            });
        }

        public void GetData(string folder, string file, Action<KeyValuePair<string, byte[]>[], AsyncResult> callback) => GetData(folder, new[] { file }, callback);

        public void GetData(string folder, string[] files, Action<KeyValuePair<string, byte[]>[], AsyncResult> callback)
        {
            Later(() =>
            {
                var result = new List<KeyValuePair<string, byte[]>>();
                foreach (var f in files)
                {
                    var p = FilePath(folder, f);
                    if (!File.Exists(p)) { callback?.Invoke(new KeyValuePair<string, byte[]>[0], AsyncResult.Error("file not found: " + folder + "/" + f, 2)); return; }
                    result.Add(new KeyValuePair<string, byte[]>(f, File.ReadAllBytes(p)));
                }
                callback?.Invoke(result.ToArray(), AsyncResult.Success());
            }, op => callback?.Invoke(new KeyValuePair<string, byte[]>[0], op));
        }

        public void SubmitData(string folder, string file, byte[] data, Action<AsyncResult> callback)
        {
            var copy = data == null ? new byte[0] : (byte[])data.Clone();
            Later(() =>
            {
                var p = FilePath(folder, file);
                Directory.CreateDirectory(Path.GetDirectoryName(p));
                File.WriteAllBytes(p, copy);
                callback?.Invoke(AsyncResult.Success());
            }, op => callback?.Invoke(op));
        }

        public void DeleteData(string folder, string file, Action<AsyncResult> callback)
        {
            Later(() =>
            {
                var p = FilePath(folder, file);
                if (!File.Exists(p)) { callback?.Invoke(AsyncResult.Error("file not found: " + folder + "/" + file, 2)); return; }
                File.Delete(p);
                callback?.Invoke(AsyncResult.Success());
            }, op => callback?.Invoke(op));
        }

        /// <summary>Lists the files in a folder; filter is a file pattern (null = all).</summary>
        public void QueryDataInfo(string folder, string filter, Action<DataInfo[], AsyncResult> callback)
        {
            Later(() =>
            {
                var dir = Path.Combine(root, folder ?? "");
                var infos = !Directory.Exists(dir) ? new DataInfo[0] :
                    Directory.GetFiles(dir, string.IsNullOrEmpty(filter) ? "*" : filter).OrderBy(f => f, StringComparer.Ordinal)
                        .Select(f => new DataInfo { name = Path.GetFileName(f), size = new FileInfo(f).Length, modified = File.GetLastWriteTimeUtc(f) }).ToArray();
                callback?.Invoke(infos, AsyncResult.Success());
            }, op => callback?.Invoke(new DataInfo[0], op));
        }

        public void Dispose() { disposed = true; }
    }
}
