/*
 * Runs once as a console tool with two phases. First it calls msiexec in turn to remove a fixed
 * set of patches from several installed products. Then it asks the Windows Update Agent for
 * updates that are neither installed nor hidden, and hides any whose KB number is in KbList. Each
 * step's outcome goes to the console and to a LogWriter, whose buffer reaches disk near the end.
 * One flag per phase decides whether a "nothing done" message is printed, and the window stays
 * open until a key is pressed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using WUApiLib;

namespace Fixit1911
{
    class Program
    {
        static void Main(string[] args)
        {
            // カーソルを非表示にする
            Console.CursorVisible = false;

            var log = new LogWriter();
            // Set by any uninstall that exits with 0; stays false when every msiexec call returns
            // a nonzero code.
            bool isExec = false;

            // アンインストール処理 ------------------------------------------
            Console.WriteLine("■■■ 処理開始 ■■■");
            Console.WriteLine("KB4484113、KB4484119及びKB4484127のアンインストールを開始します。");
            Console.WriteLine("お使いのOSやインストールされているソフト、またWindows Updateの適用状況等の違いにより処理の終了まで1分～10分程度かかることがあります。");
            Console.WriteLine("");

            // Access Runtime 2016 32bit(KB4484113)
            var process = Process.Start("msiexec", @"/package {90160000-001C-0000-0000-0000000FF1CE} /uninstall {30E7368C-04DA-4246-B86B-8A7F75A57DF0} /qn /norestart");
            // Waiting is needed because ExitCode can only be read after the process has ended, and
            // it keeps the installer runs from overlapping. /qn runs msiexec with no UI and
            // /norestart suppresses any reboot.
            process.WaitForExit();
            // Only exit code 0 counts as a removal on the console. Any other code is still logged
            // below, so the log holds the raw result for every product.
            if (process.ExitCode == 0)
            {
                isExec = true;
                Console.WriteLine("Access Runtime 2016 32bit(KB4484113)をアンインストールしました。");
            }
            log.Add($"Access Runtime 2016 32bit(KB4484113) -> {process.ExitCode}");

            // Access Runtime 2016 64bit(KB4484113)
            process = Process.Start("msiexec", @"/package {90160000-001C-0000-1000-0000000FF1CE} /uninstall {EE93C344-02F4-4D97-95A8-4BD8C954AB01} /qn /norestart");
            process.WaitForExit();
            if (process.ExitCode == 0)
            {
                isExec = true;
                Console.WriteLine("Access Runtime 2016 64bit(KB4484113)をアンインストールしました。");
            }
            log.Add($"Access Runtime 2016 64bit(KB4484113) -> {process.ExitCode}");

            // Access Runtime 2013 32bit(KB4484119(1))
            process = Process.Start("msiexec", @"/package {90150000-001C-0000-0000-0000000FF1CE} /uninstall {3B7EE494-CBED-477C-AF90-8B8653C86985} /qn /norestart");
            process.WaitForExit();
            if (process.ExitCode == 0)
            {
                isExec = true;
                Console.WriteLine("Access Runtime 2013 32bit(KB4484119(1))をアンインストールしました。");
            }
            log.Add($"Access Runtime 2013 32bit(KB4484119(1)) -> {process.ExitCode}");

            // Access Runtime 2013 32bit(KB4484119(2))
            process = Process.Start("msiexec", @"/package {90150000-006E-0411-0000-0000000FF1CE} /uninstall {3B7EE494-CBED-477C-AF90-8B8653C86985} /qn /norestart");
            // Same /uninstall value as the step above with a different /package value, so one
            // patch is removed from a second product.
            process.WaitForExit();
            if (process.ExitCode == 0)
            {
                isExec = true;
                Console.WriteLine("Access Runtime 2013 32bit(KB4484119(2))をアンインストールしました。");
            }
            log.Add($"Access Runtime 2013 32bit(KB4484119(2)) -> {process.ExitCode}");

            // Access Runtime 2013 64bit(KB4484119(1))
            process = Process.Start("msiexec", @"/package {90150000-001C-0000-1000-0000000FF1CE} /uninstall {64B5EAAC-A132-4834-B6E5-524598E25258} /qn /norestart");
            process.WaitForExit();
            if (process.ExitCode == 0)
            {
                isExec = true;
                Console.WriteLine("Access Runtime 2013 64bit(KB4484119(1))をアンインストールしました。");
            }
            log.Add($"Access Runtime 2013 64bit(KB4484119(1)) -> {process.ExitCode}");

            // Access Runtime 2013 64bit(KB4484119(2))
            process = Process.Start("msiexec", @"/package {90150000-006E-0411-1000-0000000FF1CE} /uninstall {64B5EAAC-A132-4834-B6E5-524598E25258} /qn /norestart");
            process.WaitForExit();
            if (process.ExitCode == 0)
            {
                isExec = true;
                Console.WriteLine("Access Runtime 2013 64bit(KB4484119(2))をアンインストールしました。");
            }
            log.Add($"Access Runtime 2013 64bit(KB4484119(2)) -> {process.ExitCode}");

            // Access Runtime 2010 32bit(KB4484127)
            process = Process.Start("msiexec", @"/package {90140000-001C-0000-0000-0000000FF1CE} /uninstall {F11D3275-8FE0-4ADB-B737-9766F9D0AD5B} /qn /norestart");
            process.WaitForExit();
            if (process.ExitCode == 0)
            {
                isExec = true;
                Console.WriteLine("Access Runtime 2010 32bit(KB4484127)をアンインストールしました。");
            }
            log.Add($"Access Runtime 2010 32bit(KB4484127) -> {process.ExitCode}");

            // Access Runtime 2010 64bit(KB4484127)
            process = Process.Start("msiexec", @"/package {90140000-001C-0000-1000-0000000FF1CE} /uninstall {19C1D896-64D7-4C08-A6D7-47760D460FFF} /qn /norestart");
            process.WaitForExit();
            if (process.ExitCode == 0)
            {
                isExec = true;
                Console.WriteLine("Access Runtime 2010 64bit(KB4484127)をアンインストールしました。");
            }
            log.Add($"Access Runtime 2010 64bit(KB4484127) -> {process.ExitCode}");

            // Access 2010 製品版 32bit(KB4484127)
            process = Process.Start("msiexec", @"/package {91140000-0015-0000-0000-0000000FF1CE} /uninstall {F11D3275-8FE0-4ADB-B737-9766F9D0AD5B} /qn /norestart");
            // The /uninstall values here repeat those of the two steps above, removing the same
            // patches from further products.
            process.WaitForExit();
            if (process.ExitCode == 0)
            {
                isExec = true;
                Console.WriteLine("Access 2010 製品版 32bit(KB4484127)をアンインストールしました。");
            }
            log.Add($"Access 2010 製品版 32bit(KB4484127) -> {process.ExitCode}");

            // Access 2010 製品版 64bit(KB4484127)
            process = Process.Start("msiexec", @"/package {91140000-0015-0000-1000-0000000FF1CE} /uninstall {19C1D896-64D7-4C08-A6D7-47760D460FFF} /qn /norestart");
            process.WaitForExit();
            if (process.ExitCode == 0)
            {
                isExec = true;
                Console.WriteLine("Access 2010 製品版 64bit(KB4484127)をアンインストールしました。");
            }
            log.Add($"Access 2010 製品版 64bit(KB4484127) -> {process.ExitCode}");

            // Office 2010 32bit(KB4484127)
            process = Process.Start("msiexec", @"/package {91140000-0014-0000-0000-0000000FF1CE} /uninstall {F11D3275-8FE0-4ADB-B737-9766F9D0AD5B} /qn /norestart");
            process.WaitForExit();
            if (process.ExitCode == 0)
            {
                isExec = true;
                Console.WriteLine("Office 2010 32bit(KB4484127)をアンインストールしました。");
            }
            log.Add($"Office 2010 32bit(KB4484127) -> {process.ExitCode}");

            // Office 2010 64bit(KB4484127)
            process = Process.Start("msiexec", @"/package {91140000-0014-0000-1000-0000000FF1CE} /uninstall {19C1D896-64D7-4C08-A6D7-47760D460FFF} /qn /norestart");
            process.WaitForExit();
            if (process.ExitCode == 0)
            {
                isExec = true;
                Console.WriteLine("Office 2010 64bit(KB4484127)をアンインストールしました。");
            }
            log.Add($"Office 2010 64bit(KB4484127) -> {process.ExitCode}");

            // Printed only when none of the twelve msiexec calls exited with 0.
            if (!isExec)
            {
                Console.WriteLine("KB4484113、KB4484119及びKB4484127はアンインストールされませんでした。");
            }

            Console.WriteLine("");
            Console.WriteLine("続いて、KB4484113、KB4484119及びKB4484127を非表示にしています。処理の終了まで、もうしばらくお待ちください。");
            Console.WriteLine("");

            // KB表示非表示維持 ------------------------------------------
            try
            {
                // The search runs after the removals because it returns only updates that are not
                // installed, so patches removed just now can be found and hidden in the same run.
                // IsHidden=0 leaves out updates that are already hidden.
                var session = new UpdateSession();
                IUpdateSearcher searcher = session.CreateUpdateSearcher();
                ISearchResult results = searcher.Search("IsInstalled=0 And IsHidden=0");

                // Stays false when the search returns nothing or no update carries a listed ID.
                var isHide = false;

                foreach (IUpdate up in results.Updates)
                {
                    // Matching is an exact string comparison on the bare number. For example
                    // "4484127" matches, while "KB4484127" would not, which is why the output adds
                    // the KB prefix itself.
                    foreach (string kb in up.KBArticleIDs)
                    {
                        if (KbList.Contains(kb))
                        {
                            // A hidden update is not offered again by Windows Update. If one
                            // update carries several listed IDs, this runs, prints and logs once
                            // per match.
                            up.IsHidden = true;
                            Console.WriteLine($"KB{kb}を非表示にしました。");
                            log.Add($"KB{kb}を非表示");
                            isHide = true;
                        }
                    }
                }

                if (!isHide)
                {
                    Console.WriteLine("非表示にするKBは存在しませんでした。");
                }

                Console.WriteLine("■■■ 正常終了 ■■■");
            }
            catch (Exception ex)
            {
                // Any failure in session creation, search or hiding lands here. The console gets a
                // short message, while the full exception text goes to the log only.
                Console.WriteLine("KBを非表示にする際にエラーが発生しました");
                Console.WriteLine("■■■ 異常終了 ■■■");
                log.Add($"KBを非表示にする際にエラー発生：{ex.ToString()}");
            }

            // ログ
            try
            {
                // Write errors are swallowed, so an unwritable log file still lets the program
                // restore the cursor and wait for a key.
                log.Write();
            }
            catch (Exception)
            { }

            // カーソルを非表示を解除する
            Console.CursorVisible = true;

            Console.WriteLine("");
            Console.WriteLine("何かキーを押すと画面が閉じます。");
            // Keeps the console window open until the user has read the output.
            Console.ReadKey();
        }

        /// <summary>
        /// Bare KB numbers without the "KB" prefix, compared with each entry of an update's
        /// KBArticleIDs.
        /// </summary>
        static readonly List<string> KbList = new List<string>() { "4484119", "4484127", "4484113" };
    }
}
