using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace PELSAVEL.TopCoins.Tests
{
    // Drives MainForm as Program.Main creates it; its controls are private, so they are
    // reached by reflection. Needs an X display (xvfb-run).
    public class MainFormTests : IDisposable
    {
        private MainForm form;

        private T Get<T>(string field)
        {
            return (T)typeof(MainForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private static void WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(condition());
        }

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // Opens the window with every request sent to the proxy on the given port, and waits
        // until the category list has loaded.
        private void Open(int proxyPort)
        {
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + proxyPort);
            form = new MainForm();
            form.Show();
            WaitFor(() => Get<Button>("btnStart").Enabled);
        }

        public void Dispose()
        {
            form.Close();
            form.Dispose();
        }

        [Fact]
        public void StartWithoutSiteShowsEmptyCategoryList()
        {
            // Nothing listens on a free port, so every request fails.
            Open(FreePort());
            Assert.Equal("TopCoins", form.Text);
            Assert.Empty(Get<CheckedListBox>("chkCategory").Items);
            Assert.True(Get<Button>("btnStart").Enabled);
        }
    }
}
