/*
 * Runs the built program end to end under mono and checks what it prints, the block it appends to
 * the shared log, and how it rewrites the updates file. Each test calls Run, which writes the
 * inputs into the test's own temporary directory, points MSIEXEC_PATCHES and WUA_UPDATES at them,
 * puts the stubs directory first on PATH, answers the closing prompt, and returns the printed
 * lines and only this run's log lines. Dispose deletes that directory after each test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Fixit1911.Tests
{
    /// <summary>
    /// Runs the built Fixit1911.exe under mono as the README starts it, with the stand-ins in
    /// stubs/. The runs share the log file, so they stay in this one class and run one at a time.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        const string LogFile = "/usr/share/RENRIZA Products/RENRIZA Common Files/Fix/Fixit1911.log";
        /// <summary>
        /// Each patch constant is one line of the patches file: two braced GUIDs separated by a
        /// space.
        /// </summary>
        const string Access2016Runtime32 = "{90160000-001C-0000-0000-0000000FF1CE} {30E7368C-04DA-4246-B86B-8A7F75A57DF0}";
        const string Office2010x64 = "{91140000-0014-0000-1000-0000000FF1CE} {19C1D896-64D7-4C08-A6D7-47760D460FFF}";
        const string NotUninstalled = "KB4484113、KB4484119及びKB4484127はアンインストールされませんでした。";

        /// <summary>
        /// FindRoot climbs parent directories from the test output folder until it finds one
        /// holding src/Fixit1911.csproj.
        /// </summary>
        static readonly string Root = FindRoot(AppContext.BaseDirectory);

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a fresh directory.
        /// </summary>
        readonly string _dir = Directory.CreateTempSubdirectory("fixit1911-").FullName;
        string PatchesFile => Path.Combine(_dir, "patches.txt");
        string UpdatesFile => Path.Combine(_dir, "updates.txt");

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void UninstallsEachAppliedPatch()
        {
            var (output, _) = Run($"{Access2016Runtime32}\n{Office2010x64}\n", "");

            Assert.Equal(new[] { "Access Runtime 2016 32bit(KB4484113)をアンインストールしました。", "Office 2010 64bit(KB4484127)をアンインストールしました。" },
                output.Where(l => l.EndsWith("をアンインストールしました。")));
            Assert.DoesNotContain(NotUninstalled, output);
            // After both uninstalls the patches file holds nothing but whitespace.
            Assert.Equal("", File.ReadAllText(PatchesFile).Trim());
        }

        [Fact]
        public void SaysSoWhenNoPatchIsApplied()
        {
            var (output, _) = Run("", "");

            Assert.Contains(NotUninstalled, output);
            Assert.DoesNotContain(output, l => l.EndsWith("をアンインストールしました。"));
        }

        [Fact]
        public void AppendsOneBlockWithEachExitCode()
        {
            // Creating the directory and appending a line lets the test show that earlier log
            // content survives the run.
            Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
            File.AppendAllText(LogFile, "earlier run\n");
            string before = File.ReadAllText(LogFile);

            var (_, log) = Run($"{Access2016Runtime32}\n{Office2010x64}\n", "");

            Assert.StartsWith(before, File.ReadAllText(LogFile));
            // Fourteen lines are the start line, twelve exit-code lines and the end line; only the
            // two applied patches end in " -> 0".
            Assert.Equal(14, log.Length);
            Assert.Equal("Fixit1911 Start -------------", log[0]);
            Assert.Equal("Fixit1911 End -------------", log[13]);
            var codes = log.Skip(1).Take(12).ToArray();
            Assert.All(codes, c => Assert.Matches(@"^.+ -> \d+$", c));
            Assert.Equal(new[] { "Access Runtime 2016 32bit(KB4484113) -> 0", "Office 2010 64bit(KB4484127) -> 0" }, codes.Where(c => c.EndsWith(" -> 0")));
        }

        [Fact]
        public void HidesEachNotInstalledListedKbOnce()
        {
            // Updates A and B are hidden because they are not installed and list the checked KBs;
            // C is left alone because it is installed, and D because its KB is not listed. 4484127
            // is printed once, though B and C both list it.
            string updates = "Update A\t4484119\t0\t0\nUpdate B\t4484113,4484127\t0\t0\nUpdate C\t4484127\t1\t0\nUpdate D\t4011111\t0\t0\n";

            var (output, log) = Run("", updates);

            Assert.Equal(new[] { "KB4484119を非表示にしました。", "KB4484113を非表示にしました。", "KB4484127を非表示にしました。" },
                output.Where(l => l.EndsWith("を非表示にしました。")));
            Assert.Contains("■■■ 正常終了 ■■■", output);
            Assert.Equal(new[] { "KB4484119を非表示", "KB4484113を非表示", "KB4484127を非表示" },
                log.Where(l => l.EndsWith("を非表示")));
            Assert.Equal("Update A\t4484119\t0\t1\nUpdate B\t4484113,4484127\t0\t1\nUpdate C\t4484127\t1\t0\nUpdate D\t4011111\t0\t0\n",
                File.ReadAllText(UpdatesFile));

            (output, _) = Run("", null);

            Assert.Contains("非表示にするKBは存在しませんでした。", output);
        }

        [Fact]
        public void ReportsAFailedSearchAndStillClosesTheLog()
        {
            // No updates file is written, so WUA_UPDATES names a missing file.
            var (output, log) = Run("", null);

            Assert.Contains("KBを非表示にする際にエラーが発生しました", output);
            Assert.Contains("■■■ 異常終了 ■■■", output);
            Assert.Equal("何かキーを押すと画面が閉じます。", output.Last());
            Assert.Contains(log, l => l.StartsWith("KBを非表示にする際にエラー発生"));
            Assert.Equal("Fixit1911 End -------------", log.Last());
        }

        /// <summary>
        /// Writes the patches file and, unless updates is null, the updates file, runs the program
        /// and answers its closing prompt. Returns the printed lines and the lines it added to the log,
        /// each without its time stamp.
        /// </summary>
        (string[] Output, string[] Log) Run(string patches, string updates)
        {
            File.WriteAllText(PatchesFile, patches);
            if (updates != null)
            {
                File.WriteAllText(UpdatesFile, updates);
            }
            // Remembering the old log lets the Substring below keep only the lines this run added.
            string logBefore = File.Exists(LogFile) ? File.ReadAllText(LogFile) : "";

            var start = new ProcessStartInfo("mono", $"\"{Path.Combine(Root, "src/bin/Debug/net48/Fixit1911.exe")}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            start.Environment["PATH"] = $"{Path.Combine(Root, "stubs")}:{Environment.GetEnvironmentVariable("PATH")}";
            // MONO_IOMAP=all makes mono match file paths without regard to case and accept
            // backslashes as separators.
            start.Environment["MONO_IOMAP"] = "all";
            start.Environment["MSIEXEC_PATCHES"] = PatchesFile;
            start.Environment["WUA_UPDATES"] = UpdatesFile;
            // Mono prints in the locale's encoding; the Japanese lines need UTF-8.
            start.Environment["LANG"] = "C.UTF-8";

            using var process = Process.Start(start);
            // The single newline answers the closing key prompt; without it ReadToEnd would wait
            // for a process that never exits.
            process.StandardInput.WriteLine();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // The exit code is 0 on the error path too.
            Assert.Equal(0, process.ExitCode);

            string log = File.ReadAllText(LogFile).Substring(logBefore.Length);
            return (output.Split('\n', StringSplitOptions.RemoveEmptyEntries),
                log.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => Regex.Replace(l, @"^\d{4}/\d\d/\d\d \d\d:\d\d:\d\d : ", "")).ToArray());
        }

        static string FindRoot(string dir) =>
            File.Exists(Path.Combine(dir, "src", "Fixit1911.csproj")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));
    }
}
