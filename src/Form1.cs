/*
 * Lets the user check for and install a newer build from a server named in the application
 * settings. A button click starts CheckUpdates, which first probes the ConnectionCheck address on
 * a worker thread. It then downloads the Version text from UpdateServer and compares it with
 * CME_Version. When they differ and the user agrees, UpdateProgram downloads Update.exe and swaps
 * it in under the executable's name. Each download finishes in a WebClient completion handler that
 * disposes its client.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.ComponentModel;
using System.Configuration;

namespace Update
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Compared with the server's version text after that text's last character is removed; any
        /// difference, older or newer, is offered as an update.
        /// </summary>
        public static readonly string CME_Version = "1.0.1";

        #region Initializing
        public Form1()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            CheckUpdates();
        }
        #endregion

        #region Checking updates
        /// <summary>
        /// Check internet connection and then update
        /// </summary>
        private async void CheckUpdates()
        {
            // The probe runs before any download, so a missing connection gives one message
            // instead of a failed request.
            if (!(await IsInternetConnected()))
            {
                _= MessageBox.Show("Нет подключения к интернету.", "Context Menu Editor", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            WebClient web = new WebClient();
            web.DownloadStringAsync(new Uri(ConfigurationManager.AppSettings["UpdateServer"] + "Version"));
            web.DownloadStringCompleted += (s,a) =>
            {
                web.Dispose();
                // The server text is expected to end with one extra character, such as a newline:
                // "1.0.2\n" is trimmed to "1.0.2", which differs from "1.0.1" and leads to the
                // update prompt.
                if (a.Error != null)
                    _ = MessageBox.Show("Нет подключения к интернету.", "Context Menu Editor", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                else if (CME_Version != a.Result.Remove(a.Result.Length - 1))
                {
                    // For "1.0.2\n", splitting on dots gives "1", "0" and "2\n", so Version is
                    // "1.0" and Build is "2" once the trailing character is cut from the last
                    // part.
                    var SplitResult = a.Result.Split('.');
                    var Version = SplitResult[0] + "." + SplitResult[1];
                    var Build = SplitResult[2].Remove(SplitResult[2].Length - 1);

                    DialogResult DlgResult = MessageBox.Show("Доступно обновление " + Version + " (build " + Build +
                        "). " + Environment.NewLine + "Обновляемся?", "Context Menu Editor",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                    if (DlgResult == DialogResult.Yes)
                        UpdateProgram();
                }
                else
                    _ = MessageBox.Show("У вас самая свежая версия", 
                        "Context Menu Editor", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            };
        }
        #endregion

        #region Update
        /// <summary>
        /// Replace an old version to a new
        /// </summary>
        private void UpdateProgram()
        {
            // All paths are built in the current working directory, which need not be the folder
            // of the running executable.
            string file_path = Environment.CurrentDirectory + @"\";

            //downloading
            WebClient fileload = new WebClient();
            fileload.DownloadFileAsync(new Uri(ConfigurationManager.AppSettings["UpdateServer"] + "Update.exe"),
                file_path + @"CME_new.exe");
            fileload.DownloadFileCompleted += (s, a) =>
            {
                fileload.Dispose();
                //replace an old version to a new
                if (a.Error == null && File.Exists(file_path + @"CME_new.exe"))
                {
                    // The old file is deleted first because File.Move does not overwrite an
                    // existing destination; the swap happens only after a download with no error.
                    if (File.Exists(file_path + @"Context Menu Editor.exe"))
                        File.Delete(file_path + @"Context Menu Editor.exe");
                    File.Move(file_path + @"CME_new.exe", file_path + @"Context Menu Editor.exe");
                }
            };
        }
        #endregion

        #region Additionals
        /// <summary>
        /// Check internet connection
        /// </summary>
        private static async Task<bool> IsInternetConnected()
        {
            // The blocking request runs on the thread pool so the UI thread stays responsive; a
            // response read in full means connected, and only a WebException maps to false.
            return await Task.Run(() =>
            {
                var req = WebRequest.Create(new Uri(ConfigurationManager.AppSettings["ConnectionCheck"]));
                try
                {
                    using (var response = req.GetResponse())
                        using (var reader = new StreamReader(response.GetResponseStream()))
                            reader.ReadToEnd();
                    return true;
                }
                catch (WebException) { return false; }
            });
        }
        #endregion
    }
}
