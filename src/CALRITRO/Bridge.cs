using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using BrateLin.Engine;
using Microsoft.Win32;

namespace MisaTro.AntiMalware
{
    /// <summary>
    /// The "misatro" host object that the web pages call. Messages for the page go out through
    /// the post callback as JSON.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class Bridge
    {
        private const string ProductName = "MisaTro Anti-Malware";
        private static readonly string[] UsbPolicies = { "allow", "read-only", "block" };
        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase) },
        };
        private static readonly EnumerationOptions Walk = new EnumerationOptions
        {
            RecurseSubdirectories = true,
            IgnoreInaccessible = true,
            AttributesToSkip = FileAttributes.ReparsePoint,
        };
        // Guards Runs and every change to a run, so a run is never read while it changes.
        private static readonly object Sync = new object();
        // Runs are kept for the life of the process and shared by all windows, newest first.
        private static readonly List<ScanRun> Runs = new List<ScanRun>();
        // FeatureId.ScanCache: files found Clean, with the size and last-write time they had then.
        private static readonly ConcurrentDictionary<string, (long, DateTime)> CleanCache = new ConcurrentDictionary<string, (long, DateTime)>();

        private readonly Action<string> _post;
        private volatile bool _active;
        private volatile bool _abort;

        /// <summary>post sends JSON to the page; null where the page takes no messages.</summary>
        public Bridge(Action<string> post)
        {
            _post = post;
        }

        /// <summary>Opens a scan window (mode, path, force); set by MainWindow.</summary>
        [ComVisible(false)]
        public Action<string, string, bool> OnOpenScanWindow { get; set; }

        /// <summary>Opens a read-only scan window for a run id; set by MainWindow.</summary>
        [ComVisible(false)]
        public Action<string> OnOpenScanWindowReadonly { get; set; }

        /// <summary>True from StartScan until that scan ends.</summary>
        public bool IsScanActive
        {
            get { return _active; }
        }

        /// <summary>The settings' DisplayName when set, else the product name.</summary>
        public static string ResolveDisplayName()
        {
            string name = null;
            try { name = BrateLinSettings.Load().DisplayName; } catch { }
            return string.IsNullOrWhiteSpace(name) ? ProductName : name;
        }

        /// <summary>JSON {name, version} for the pages.</summary>
        public string GetInfo()
        {
            return JsonSerializer.Serialize(new { name = ResolveDisplayName(), version = BuildInfo.Version });
        }

        /// <summary>The page asks for a scan in a window of its own.</summary>
        public void OpenScanWindow(string mode, string path, bool force)
        {
            OnOpenScanWindow?.Invoke(mode, path, force);
        }

        /// <summary>The page asks for a past run's details in a window.</summary>
        public void OpenScanDetails(string runId)
        {
            OnOpenScanWindowReadonly?.Invoke(runId);
        }

        /// <summary>
        /// Starts a scan on a background thread and returns its run id at once; "" while this
        /// bridge's scan is still running.
        /// </summary>
        public string StartScan(string mode, string path, bool force)
        {
            lock (Sync)
            {
                if (_active) return "";
                _active = true;
                _abort = false;
                ScanRun run = new ScanRun
                {
                    Id = Guid.NewGuid().ToString("N"),
                    Mode = string.IsNullOrEmpty(mode) ? "quick" : mode,
                    Path = path ?? "",
                    Force = force,
                    State = "running",
                    Started = DateTime.Now,
                };
                Runs.Insert(0, run);
                new Thread(() => Scan(run)) { IsBackground = true }.Start();
                return run.Id;
            }
        }

        /// <summary>
        /// Signals the scan to stop and returns at once: the scan thread posts through
        /// Dispatcher.Invoke, so waiting here on the UI thread would deadlock.
        /// </summary>
        public void AbortScan()
        {
            _abort = true;
        }

        /// <summary>All runs as a JSON array, newest first.</summary>
        public string GetScanRuns()
        {
            lock (Sync) return JsonSerializer.Serialize(Runs, Json);
        }

        /// <summary>One run as JSON; null for an unknown id.</summary>
        public string GetScanRun(string id)
        {
            lock (Sync)
            {
                ScanRun run = Runs.Find(r => r.Id == id);
                return run == null ? null : JsonSerializer.Serialize(run, Json);
            }
        }

        /// <summary>Writes the current settings to a file; "" or the error text.</summary>
        public string ExportProfile(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return "Enter a file path.";
            try { BrateLinSettings.Load().Write(path); return ""; }
            catch (Exception ex) { return ex.Message; }
        }

        /// <summary>Saves the settings in a file as the current settings; "" or the error text.</summary>
        public string ImportProfile(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return "Enter a file path.";
            try { BrateLinSettings.Read(path).Save(); return ""; }
            catch (Exception ex) { return ex.Message; }
        }

        /// <summary>The saved USB storage policy.</summary>
        public string GetUsbPolicy()
        {
            return BrateLinSettings.Load().UsbPolicy;
        }

        /// <summary>
        /// Saves the USB storage policy, then applies it to Windows; "" or the error text. The
        /// saved policy stays when applying fails (it needs administrator rights).
        /// </summary>
        public string SetUsbPolicy(string policy)
        {
            if (!UsbPolicies.Contains(policy)) return "Unknown USB policy: " + policy;
            try
            {
                BrateLinSettings settings = BrateLinSettings.Load();
                settings.UsbPolicy = policy;
                settings.Save();
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\USBSTOR", "Start", policy == "block" ? 4 : 3, RegistryValueKind.DWord);
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\StorageDevicePolicies", "WriteProtect", policy == "read-only" ? 1 : 0, RegistryValueKind.DWord);
                return "";
            }
            catch (Exception ex) { return ex.Message; }
        }

        private void Scan(ScanRun run)
        {
            try
            {
                foreach (string file in Targets(run))
                {
                    if (_abort) { run.State = "aborted"; break; }
                    ScanFile(run, file);
                    if ((run.Scanned + run.Skipped) % 100 == 0) Post("progress", run);
                }
                if (run.State == "running") run.State = "completed";
            }
            catch (Exception ex)
            {
                lock (Sync) { run.State = "failed"; run.Error = ex.Message; }
            }
            lock (Sync) run.Ended = DateTime.Now;
            _active = false;
            Post("done", run);
        }

        /// <summary>
        /// The files to scan: the run's path (a file, or a folder and its subfolders); with no
        /// path every ready fixed drive for "full", else Desktop, Downloads and temp.
        /// </summary>
        private static IEnumerable<string> Targets(ScanRun run)
        {
            IEnumerable<string> roots;
            if (run.Path != "")
            {
                if (File.Exists(run.Path)) return new[] { run.Path };
                if (!Directory.Exists(run.Path)) throw new DirectoryNotFoundException("Path not found: " + run.Path);
                roots = new[] { run.Path };
            }
            else if (run.Mode == "full")
            {
                roots = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady).Select(d => d.RootDirectory.FullName);
            }
            else
            {
                roots = new[]
                {
                    Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads"),
                    Path.GetTempPath(),
                }.Where(Directory.Exists);
            }
            return roots.SelectMany(root => Directory.EnumerateFiles(root, "*", Walk));
        }

        private static void ScanFile(ScanRun run, string file)
        {
            FileInfo info = new FileInfo(file);
            (long, DateTime) stamp = info.Exists ? (info.Length, info.LastWriteTimeUtc) : default;
            if (!run.Force && CleanCache.TryGetValue(file, out var seen) && seen == stamp)
            {
                lock (Sync) run.Skipped++;
                return;
            }
            ScanVerdict verdict = FileScanner.Scan(file);
            if (verdict == ScanVerdict.Clean) CleanCache[file] = stamp;
            lock (Sync)
            {
                run.Scanned++;
                if (verdict != ScanVerdict.Clean) run.Findings.Add(new Finding { Path = file, Verdict = verdict });
            }
        }

        private void Post(string type, ScanRun run)
        {
            if (_post == null) return;
            string json;
            lock (Sync) json = JsonSerializer.Serialize(new { type, run }, Json);
            // A window that is gone must not end the scan thread.
            try { _post(json); } catch { }
        }

        private sealed class ScanRun
        {
            public string Id { get; set; }
            public string Mode { get; set; }
            public string Path { get; set; }
            public bool Force { get; set; }
            public string State { get; set; }
            public int Scanned { get; set; }
            public int Skipped { get; set; }
            public string Error { get; set; }
            public DateTime Started { get; set; }
            public DateTime? Ended { get; set; }
            public List<Finding> Findings { get; } = new List<Finding>();
        }

        private sealed class Finding
        {
            public string Path { get; set; }
            public ScanVerdict Verdict { get; set; }
        }
    }
}
