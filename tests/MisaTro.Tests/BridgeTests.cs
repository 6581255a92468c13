/*
 * Drives the Bridge as a page would, running real scans on its background thread against temporary
 * folders. Each test instance points the settings file into its own temp folder, so every Load and
 * Save stays there. RunScan turns the post callback into a blocking call that returns the run from
 * the done message, and Folder builds the trees that scans walk.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Threading;
using BrateLin.Engine;
using MisaTro.AntiMalware;
using Xunit;

// The settings file and the runs are process-wide, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MisaTro.Tests
{
    /// <summary>
    /// Scans and settings through the Bridge, as the windows create it.
    /// </summary>
    public class BridgeTests : IDisposable
    {
        /// <summary>
        /// Must match the scanner's signature byte for byte; every character is ASCII, so
        /// File.WriteAllText writes exactly these bytes.
        /// </summary>
        private const string Eicar = @"X5O!P%@AP[4\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*";
        private readonly string _dir = Directory.CreateTempSubdirectory("misatro").FullName;

        public BridgeTests()
        {
            // xUnit builds a new instance for each test, so each test starts with no settings
            // file, and Load returns defaults.
            BrateLinSettings.FilePath = Path.Combine(_dir, "settings.json");
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>Runs a scan to its end and returns the run from the done message.</summary>
        private static JsonElement RunScan(string path, bool force = false, Action<Bridge, string> onMessage = null)
        {
            using ManualResetEventSlim done = new ManualResetEventSlim();
            JsonElement run = default;
            Bridge bridge = null;
            // The bridge is declared first so the callback can hand it to onMessage. The parsed
            // document is never disposed, which keeps the returned element readable after the
            // callback.
            bridge = new Bridge(json =>
            {
                JsonElement msg = JsonDocument.Parse(json).RootElement;
                string type = msg.GetProperty("type").GetString();
                // Runs on the scan thread inside Post, before the loop moves on, so an abort
                // called here stops the scan at its next check.
                onMessage?.Invoke(bridge, type);
                if (type == "done") { run = msg.GetProperty("run"); done.Set(); }
            });
            Assert.NotEqual("", bridge.StartScan("custom", path, force));
            // A failed or aborted run still posts done, so only a hang reaches the 30-second
            // limit.
            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            Assert.False(bridge.IsScanActive);
            return run;
        }

        private string Folder(string name, int cleanFiles, bool withEicar)
        {
            // CreateDirectory returns the sub folder; Parent gives the named folder, e.g.
            // _dir/scan for "scan".
            string dir = Directory.CreateDirectory(Path.Combine(_dir, name, "sub")).Parent.FullName;
            for (int i = 0; i < cleanFiles; i++) File.WriteAllText(Path.Combine(dir, "sub", "clean" + i + ".txt"), "clean " + i);
            // The 12-character prefix puts the signature mid-file rather than at offset zero.
            if (withEicar) File.WriteAllText(Path.Combine(dir, "eicar.com"), "junk before " + Eicar);
            return dir;
        }

        [Fact]
        public void ScanFindsEicarAndKeepsTheRun()
        {
            string dir = Folder("scan", 1, true);
            JsonElement run = RunScan(dir);
            Assert.Equal("completed", run.GetProperty("state").GetString());
            Assert.Equal(2, run.GetProperty("scanned").GetInt32());
            JsonElement finding = Assert.Single(run.GetProperty("findings").EnumerateArray());
            Assert.Equal(Path.Combine(dir, "eicar.com"), finding.GetProperty("path").GetString());
            Assert.Equal("infected", finding.GetProperty("verdict").GetString());

            string id = run.GetProperty("id").GetString();
            // A bridge with no post callback still sees the run, since runs are static and newest
            // first.
            Bridge bridge = new Bridge(null);
            Assert.Equal(id, JsonDocument.Parse(bridge.GetScanRuns()).RootElement[0].GetProperty("id").GetString());
            Assert.Contains("\"completed\"", bridge.GetScanRun(id));
            Assert.Null(bridge.GetScanRun("no-such-run"));
        }

        [Fact]
        public void OneScanAtATimeAndAbortStopsIt()
        {
            // Progress posts when scanned plus skipped is a multiple of 100, so the first message
            // comes after the 100th file. The handler's second StartScan gets "" from the busy
            // bridge. The abort is seen before file 101, so scanned stays 100. Force keeps the
            // clean cache from skipping any file.
            string dir = Folder("abort", 150, false);
            string second = null;
            JsonElement run = RunScan(dir, true, (bridge, type) =>
            {
                if (type != "progress") return;
                second = bridge.StartScan("custom", dir, true);
                bridge.AbortScan();
            });
            Assert.Equal("", second);
            Assert.Equal("aborted", run.GetProperty("state").GetString());
            Assert.Equal(100, run.GetProperty("scanned").GetInt32());
        }

        [Fact]
        public void PageRequestsReachTheWindows()
        {
            string opened = null;
            Bridge bridge = new Bridge(null)
            {
                OnOpenScanWindow = (mode, path, force) => opened = mode + "|" + path + "|" + force,
                OnOpenScanWindowReadonly = id => opened = "details " + id,
            };
            bridge.OpenScanWindow("custom", "D:\\work", true);
            Assert.Equal("custom|D:\\work|True", opened);
            bridge.OpenScanDetails("run1");
            Assert.Equal("details run1", opened);
        }

        [Fact]
        public void CleanFilesAreSkippedUntilChangedOrForced()
        {
            string dir = Folder("cache", 1, true);
            // The first run scans both files and caches the clean one. The second skips it (same
            // size and time) but rescans the infected file, which is never cached. Force scans
            // both again, and appending text changes the size, so nothing is skipped.
            Assert.Equal(2, RunScan(dir).GetProperty("scanned").GetInt32());

            JsonElement again = RunScan(dir);
            Assert.Equal(1, again.GetProperty("scanned").GetInt32());
            Assert.Equal(1, again.GetProperty("skipped").GetInt32());
            Assert.Single(again.GetProperty("findings").EnumerateArray());

            Assert.Equal(2, RunScan(dir, true).GetProperty("scanned").GetInt32());

            File.AppendAllText(Path.Combine(dir, "sub", "clean0.txt"), " changed");
            Assert.Equal(0, RunScan(dir).GetProperty("skipped").GetInt32());
        }

        [Fact]
        public void MissingPathFailsTheRun()
        {
            string missing = Path.Combine(_dir, "missing");
            // Targets throws for the missing folder; Scan catches it, marks the run failed with
            // that message and still posts done.
            JsonElement run = RunScan(missing);
            Assert.Equal("failed", run.GetProperty("state").GetString());
            Assert.Contains(missing, run.GetProperty("error").GetString());
        }

        [Fact]
        public void ThemeAndDisplayNameComeFromTheSettingsFile()
        {
            Assert.Equal("light", BrateLinSettings.Load().Theme);
            Assert.Equal("MisaTro Anti-Malware", Bridge.ResolveDisplayName());

            // PascalCase keys; Read matches names ignoring case, so camelCase keys would load too.
            File.WriteAllText(BrateLinSettings.FilePath, "{\"Theme\":\"carbon\",\"DisplayName\":\"Front Desk\"}");
            Assert.Equal("carbon", BrateLinSettings.Load().Theme);
            Assert.Equal("Front Desk", Bridge.ResolveDisplayName());
            Assert.Contains("\"Front Desk\"", new Bridge(null).GetInfo());
        }

        [Fact]
        public void ExportThenImportBringsTheSettingsBack()
        {
            Bridge bridge = new Bridge(null);
            string profile = Path.Combine(_dir, "profile.json");
            new BrateLinSettings { DisplayName = "Exported" }.Save();
            Assert.Equal("", bridge.ExportProfile(profile));
            new BrateLinSettings { DisplayName = "Changed" }.Save();
            Assert.Equal("", bridge.ImportProfile(profile));
            Assert.Equal("Exported", BrateLinSettings.Load().DisplayName);
        }

        [Fact]
        public void ImportRefusesWhatHoldsNoSettings()
        {
            Bridge bridge = new Bridge(null);
            new BrateLinSettings { DisplayName = "Kept" }.Save();
            string notJson = Path.Combine(_dir, "not.json");
            string empty = Path.Combine(_dir, "empty.json");
            File.WriteAllText(notJson, "not settings");
            File.WriteAllText(empty, "{}");
            // Four refusals: text that isn't JSON fails to parse, {} names no known property, a
            // missing file can't be read, and an empty path is stopped before any file access.
            // None reaches Save, so "Kept" remains.
            Assert.NotEqual("", bridge.ImportProfile(notJson));
            Assert.NotEqual("", bridge.ImportProfile(empty));
            Assert.NotEqual("", bridge.ImportProfile(Path.Combine(_dir, "missing.json")));
            Assert.NotEqual("", bridge.ImportProfile(""));
            Assert.Equal("Kept", BrateLinSettings.Load().DisplayName);
        }

        [Fact]
        public void UsbPolicyIsSavedOnlyWhenKnown()
        {
            Bridge bridge = new Bridge(null);
            Assert.Equal("allow", bridge.GetUsbPolicy());
            // Applying it to Windows fails here; the saved policy stays all the same.
            bridge.SetUsbPolicy("block");
            // Save runs before the registry writes, so the policy is stored even when those writes
            // throw.
            Assert.Equal("block", bridge.GetUsbPolicy());
            // An unknown value is refused before Load or Save, leaving "block" in place.
            Assert.NotEqual("", bridge.SetUsbPolicy("off"));
            Assert.Equal("block", bridge.GetUsbPolicy());
        }
    }
}
