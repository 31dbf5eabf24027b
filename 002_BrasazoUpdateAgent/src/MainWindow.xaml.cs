/*
 * Runs a WPF update agent for a sibling executable in its own folder: it reads that program's
 * version and settings, asks an upgrade service for pending patches, and offers an upgrade button
 * when any exist. After confirmation, a background task downloads every patch zip into a temporary
 * folder while a UI timer shows progress. It then kills the running program, extracts the patches
 * in build order over the install folder, restarts the program and closes itself. The patch list
 * found by the last check is kept in a field and shared by the check, download and apply steps, so
 * a check must succeed before an upgrade can run.
 */
using Ionic.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Brasazo.UpdateAgent.Properties;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using NLog;

namespace Brasazo.UpdateAgent
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        private static Logger log = LogManager.GetCurrentClassLogger();
        private FileVersionInfo fileVersion;
        /// <summary>
        /// Default endpoint, used only if the constructor fails before it builds the URL from the
        /// main program's settings.
        /// </summary>
        private string UpdateUrl = "http://localhost:8084/api/upgrade/check";

        /// <summary>
        /// Null until a check returns at least one patch; the upgrade button stays hidden until
        /// then, so Upgrade never sees it empty.
        /// </summary>
        private JArray updateItems = null;

        private string MainDirectory = "";
        private string AppName = "BrasazoApp";
        private string PatchDir = "patch_temp";

        public MainWindow()
        {
            InitializeComponent();
            try
            {
                MainDirectory = AppDomain.CurrentDomain.BaseDirectory;
                PatchDir = Path.Combine(MainDirectory, "patch_temp");

                // The version and the settings below come from the main executable, not from this
                // agent.
                var mainExe = $"{MainDirectory}\\{AppName}.exe";
                fileVersion = FileVersionInfo.GetVersionInfo(mainExe);

                UpdateProcessText($"当前客户端版本为<{fileVersion.FileVersion}>");
                ButtonUpgrade.Visibility = Visibility.Hidden;

                // Opens the main program's own config file and reads its applicationSettings
                // section directly, since this agent's Settings class does not declare those
                // entries.
                var mySettings = (System.Configuration.ClientSettingsSection)System.Configuration.ConfigurationManager.OpenExeConfiguration(mainExe).GetSectionGroup("applicationSettings").Sections["Brasazo.Main.Properties.Settings"];
                var devMode= mySettings.Settings.Get("DevMode").Value.ValueXml.InnerText;
                var ShoplizeServiceUrl = mySettings.Settings.Get("GarmetiaServiceUrl").Value.ValueXml.InnerText;
                var ShoplizeServiceUrlLocal = mySettings.Settings.Get("GarmetiaServiceUrlLocal").Value.ValueXml.InnerText;
                // The comparison is exact and case-sensitive: a DevMode of "True" picks the local
                // URL, while "true" or anything else picks the regular one, and
                // "/api/upgrade/check" is appended either way.
                UpdateUrl = $"{(string.Equals("True", devMode) ? ShoplizeServiceUrlLocal : ShoplizeServiceUrl)}/api/upgrade/check";
            }
            catch (Exception exception)
            {
                log.Error(exception);
                // The window still opens after a failure; later checks then use whatever values
                // were set before the exception.
                MessageBox.Show(exception.Message, "错误", MessageBoxButton.OK);
            }
        }

        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!IsNewVersionAvailable())
            {
                return;
            }

            // Treats the last entry of the returned list as the version being upgraded to.
            var targetVer = (string) updateItems[updateItems.Count - 1]["VersionNo"];

            UpdateProcessText($"发现新版本 {targetVer}！");
            ButtonUpgrade.Content = $"升级到版本 {targetVer}！";
            ButtonUpgrade.Visibility = Visibility.Visible;
        }

        private bool IsNewVersionAvailable()
        {
            var response = DetectNewVersion();

            if (response == null || response.Code != 200)
            {
                UpdateProcessText("未获取到更新信息！");
                return false;
            }

            // A 200 reply with an empty list means nothing to install.
            if (response.Code == 200 && response.Data.Count == 0)
            {
                UpdateProcessText("已是最新版本！");
                return false;
            }

            updateItems = response.Data;

            return true;
        }

        private void Upgrade()
        {
            var cts = new CancellationTokenSource();
            var token = cts.Token;
            token.Register(() =>
            {
                UpdateProcessText("更新任务已取消！");
            });

            // One upgrade at a time: the button comes back once this run has ended.
            ButtonUpgrade.IsEnabled = false;
            // The whole pipeline runs off the UI thread, so every UI change inside it goes through
            // UpdateProcessText, CloseAgent or the Dispatcher-bound timer.
            Task.Factory.StartNew(() =>
           {
               if (!Download(updateItems))
               {
                   UpdateProcessText("下载更新包失败！");
                   return;
               }

               if (token.IsCancellationRequested)
               {
                   return;
               }

               // The program is stopped only after all downloads finish and before files are
               // copied, because Windows will not overwrite files that a running process holds
               // open.
               CloseMainProcess();

               if (!PrepareUpdate())
               {
                   UpdateProcessText("升级失败！");
                   return;
               }

               UpdateProcessText("升级完成，启动客户端！");
               StartMain();
               CloseAgent();
           }).ContinueWith(t => ButtonUpgrade.IsEnabled = true, TaskScheduler.FromCurrentSynchronizationContext());

        }

        private BaseResponse<JArray> DetectNewVersion()
        {
            try
            {
                var body = JsonConvert.SerializeObject(new
                {
                    Target = 18,
                    Version = fileVersion.FileVersion,
                    Build = fileVersion.FileBuildPart,
                    Major = fileVersion.FileMajorPart,
                    Minor = fileVersion.FileMinorPart,
                    Patch = fileVersion.FilePrivatePart
                });

                var resp = HttpClientUtil.DoPost(UpdateUrl, body);

                return JsonConvert.DeserializeObject<BaseResponse<JArray>>(resp);
            }
            catch (Exception exception)
            {
                log.Error(exception);
                // Request and JSON errors are logged and returned as an error response instead of
                // escaping to the UI handlers.
                return BaseResponse<JArray>.Error("获取更新失败！"+exception.Message);
            }

        }

        private bool Download(JArray UpdateInfo)
        {
            try
            {
                // Sums the sizes reported by the server; the progress bar measures against this
                // total, not against the real bytes on disk.
                var totalSize = 0.0;
                foreach (var patch in UpdateInfo)
                {
                    totalSize += (double) patch["Size"];
                }

                // Clears any earlier run so stale zips are neither counted in progress nor
                // applied.
                if (Directory.Exists(PatchDir))
                {
                    Directory.Delete(PatchDir, true);
                }

                Directory.CreateDirectory(PatchDir);

                var downloadComplete = false;
                // Bound to this window's Dispatcher, so Tick runs on the UI thread and may set the
                // progress bar while the downloads block a worker thread.
                var dispatcherTimer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher);

                dispatcherTimer.Interval = TimeSpan.FromMilliseconds(100);
                dispatcherTimer.Tick += (x, y) =>
                {
                    if (downloadComplete)
                    {
                        dispatcherTimer.Stop();
                        return;
                    }

                    long downloadedSize = 0;
                    var patchFiles = Directory.GetFiles(PatchDir, "patch_*.zip", SearchOption.AllDirectories);
                    if (patchFiles == null || patchFiles.Length == 0)
                    {
                        return;
                    }

                    foreach (var f in patchFiles)
                    {
                        downloadedSize += new FileInfo(f).Length;
                    }

                    // Percentage of bytes on disk against the server total: 500 bytes downloaded
                    // of 2000 gives 25.
                    ProgressBarUpdate.Value = downloadedSize * 100 / totalSize;
                };

                dispatcherTimer.Start();
                try
                {
                    foreach (var patch in UpdateInfo)
                    {
                        // The build number in the file name is what PrepareUpdate later parses to
                        // order the patches; a name that does not parse makes the apply step fail.
                        var filePath = Path.Combine(PatchDir, "patch_" + patch["BuildPart"] + ".zip");
                        HttpClientUtil.DownloadFileToCache((string)patch["PatchUrl"], filePath, 50000);
                    }
                }
                finally
                {
                    // Set in finally so the timer stops even when a download throws.
                    downloadComplete = true;
                }
                return true;
            }
            catch (Exception e)
            {
                log.Error(e);
            }

            return false;
        }

        private void UpdateProcessText(string message)
        {
            // BeginInvoke queues the change to the UI thread, so this is callable from the
            // background upgrade task without blocking it.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                LabelStatus.Content = message;
            }));
        }

        private void CloseAgent()
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                this.Close();
            }));
        }

        private bool PrepareUpdate()
        {
            try
            {
                // Oldest build first, by number (patch_9 before patch_10), so newer files overwrite older ones.
                string[] patchFileList = Directory.GetFiles(PatchDir, "patch_*.zip", System.IO.SearchOption.AllDirectories)
                    .OrderBy(f => long.Parse(Path.GetFileNameWithoutExtension(f).Substring("patch_".Length))).ToArray();
                if (patchFileList == null || patchFileList.Length == 0)
                {
                    // With no zip files there is nothing to copy, and the upgrade is reported as
                    // complete.
                    return true;
                }

                foreach (var patchFile in patchFileList)
                {

                    // The same extraction folder is reused for every patch, so each pass copies
                    // what earlier patches left there plus the new files.
                    var tempDir = System.IO.Path.Combine(PatchDir, "_data");

                    ReadOptions option = new ReadOptions();
                    // Uses the system code page for entry names, matching zips whose names are not
                    // flagged as UTF-8.
                    option.Encoding = System.Text.Encoding.Default;
                    using (ZipFile zip = ZipFile.Read(patchFile, option))
                    {
                        foreach (ZipEntry file in zip)
                        {
                            file.Extract(tempDir, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                        }
                    }

                    string[] fileList = Directory.GetFiles(tempDir, "*", SearchOption.AllDirectories);
                    foreach (var file in fileList)
                    {
                        // Turns the extracted path into a path under the install folder:
                        // "...\patch_temp\_data\lib\a.dll" becomes "lib\a.dll", copied to the main
                        // directory's "lib" subfolder, which is created first if missing.
                        var target = Path.Combine(MainDirectory, file.Substring(tempDir.Length + 1));
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        File.Copy(file, target, true);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                log.Error(e);
            }

            return false;
        }

        private void CloseMainProcess()
        {
            // Matches by name without ".exe" and kills every instance, waiting for each to exit so
            // its file locks are released before copying.
            foreach (Process process in Process.GetProcessesByName(AppName))
            {
                process.Kill();
                process.WaitForExit();
            }
        }

        private void StartMain()
        {
            // Launched before the agent closes, so the updated program starts even as this window
            // shuts down.
            Process.Start($"{MainDirectory}\\{AppName}.exe");
        }

        private void ButtonDetect_OnClick(object sender, RoutedEventArgs e)
        {
            // Repeats the startup check on demand and updates the same status text and button.
            if (!IsNewVersionAvailable())
            {
                return;
            }

            var targetVer = (string)updateItems[updateItems.Count - 1]["VersionNo"];

            UpdateProcessText($"发现新版本 {targetVer}！");
            ButtonUpgrade.Content = $"升级到版本 {targetVer}！";
            ButtonUpgrade.Visibility = Visibility.Visible;
        }

        private void ButtonUpgrade_OnClick(object sender, RoutedEventArgs e)
        {
            // Upgrading only starts after the user confirms with OK, since the main program will
            // be closed.
            if (MessageBox.Show("更新程序将关闭「头部玩家」客户端程序，\n请注意保存资料！\n确认继续？", "提示",
                MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                Upgrade();
            }
        }

        private void SetFolderPermission(string folderPath, string userName)
        {
            DirectoryInfo infoDirectory = new DirectoryInfo(folderPath);
            System.Security.AccessControl.DirectorySecurity sec = infoDirectory.GetAccessControl();
            // Adds an allow rule for full control to the folder's existing access list; the rules
            // already on the folder stay in place.
            sec.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(userName,
                System.Security.AccessControl.FileSystemRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
            infoDirectory.SetAccessControl(sec);
        }
    }
}
