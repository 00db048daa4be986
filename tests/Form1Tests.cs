/*
 * Tests Form1 by running it in its own message loop, where a timer clicks button1 and answers any
 * form that opens on top of it. An HttpListener at the configured UpdateServer prefix serves the
 * version text and the build. PressButton returns the text of the dialog that was shown, and
 * Serve's listener must be disposed before the next one binds the same prefix. The install test
 * works in a temporary working directory, because it expects the program file and the download to
 * be found there.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace Update.Tests
{
    public class Form1Tests
    {
        #region Checking updates
        [Fact]
        public void NothingListeningOrNoVersion_SaysNoConnection()
        {
            // With no listener running, the request has nothing to reach, and this is expected to
            // give the same message as a 404 on Version.
            Assert.Equal("Нет подключения к интернету.", PressButton(DialogResult.OK, () => true));
            using (Serve(null, new byte[0]))
                Assert.Equal("Нет подключения к интернету.", PressButton(DialogResult.OK, () => true));
        }

        [Fact]
        public void SameVersion_SaysUpToDate()
        {
            using (Serve("1.0.1\n", new byte[0]))
                Assert.Equal("У вас самая свежая версия", PressButton(DialogResult.OK, () => true));
        }

        [Fact]
        public void NewerVersion_OffersBuild_AndInstallsOnYesOnceDownloaded()
        {
            var build = new byte[] { 77, 90, 0, 1, 2 };
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var program = Path.Combine(folder, "Context Menu Editor.exe");
            var download = Path.Combine(folder, "CME_new.exe");
            var current = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            try
            {
                File.WriteAllBytes(program, new byte[] { 1 });
                var polls = 0;
                // Update.exe gets a 404 here, so done waits until the download file exists and
                // then ten more polls before closing, and the program must stay unchanged.
                using (Serve("1.0.12\n", null))
                    PressButton(DialogResult.Yes, () => File.Exists(download) && ++polls > 10);
                Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(program));
                // The served "1.0.12" is expected to show as 1.0, build 12, and done waits until
                // the download has replaced the program and is gone.
                using (Serve("1.0.12\n", build))
                    Assert.Equal("Доступно обновление 1.0 (build 12). " + Environment.NewLine + "Обновляемся?",
                        PressButton(DialogResult.Yes, () => !File.Exists(download)));
                Assert.Equal(build, File.ReadAllBytes(program));
                Assert.False(File.Exists(download));
            }
            finally
            {
                // Restored before the delete so that later tests don't run in a removed folder.
                Environment.CurrentDirectory = current;
                Directory.Delete(folder, true);
            }
        }
        #endregion

        #region Helpers
        private static string PressButton(DialogResult answer, Func<bool> done)
        {
            var form = new Form1();
            // A Forms timer ticks on the UI thread inside Application.Run(form), so it can click
            // and close controls directly.
            var timer = new Timer { Interval = 100 };
            string text = null;
            int ticks = 0;
            timer.Tick += (s, e) =>
            {
                if (++ticks == 1)
                {
                    ((Button)form.Controls["button1"]).PerformClick();
                    return;
                }
                // Any form other than form that is on top is taken as the dialog, and setting its
                // DialogResult closes it with answer.
                var last = Application.OpenForms[Application.OpenForms.Count - 1];
                if (last != form)
                {
                    text = (string)last.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(last);
                    last.DialogResult = answer;
                }
                else if ((text != null && done()) || ticks > 150)
                    form.Close();
            };
            timer.Start();
            Application.Run(form);
            timer.Dispose();
            return text;
        }

        private static HttpListener Serve(string version, byte[] build)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(ConfigurationManager.AppSettings["UpdateServer"]);
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    var path = context.Request.Url.AbsolutePath;
                    // Update.exe gets build. Version gets a 404 only when version is null, and
                    // every other path gets the version text, which is empty when version is null.
                    var body = path.EndsWith("/Update.exe") ? build : version == null && path.EndsWith("/Version") ? null : Encoding.UTF8.GetBytes(version ?? "");
                    if (body == null)
                        context.Response.StatusCode = 404;
                    else
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            // Disposing the listener stops it, so the blocked GetContext fails and the serving
            // loop ends.
            return listener;
        }
        #endregion
    }
}
