/*
 * xUnit tests that start a local Python site process, write each test's categories and goods to a
 * temporary JSON file for it to serve, and route the form's web requests to that process through
 * the default proxy. OpenSite writes the data, starts the site on a free port and waits until the
 * port accepts connections, then Open builds the form and waits until btnStart is enabled. Clicks
 * go through btnStart, and WaitPass waits for a finished pass before rows are read. The form, the
 * site process and the data file are fields of the test instance, and Dispose releases them.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Xunit;
using ThreadState = System.Threading.ThreadState;

namespace PELSAVEL.TopCoins.Tests
{
    // Drives MainForm as Program.Main creates it, against the site stand-in (stubs/site.py)
    // started on a free port with each test's own data. The form's controls are private, so
    // they are reached by reflection. Needs an X display (xvfb-run).
    public class MainFormTests : IDisposable
    {
        /// <summary>
        /// Replaced on each Open call, which disposes the previous instance first.
        /// </summary>
        private MainForm form;
        private Process site;
        /// <summary>
        /// Created empty when the test instance is built, then overwritten by WriteSite, even while
        /// the site is running, so later passes read changed goods.
        /// </summary>
        private readonly string dataFile = Path.GetTempFileName();

        /// <summary>
        /// Reads a private instance field of the current form by name; a misspelt name makes
        /// GetField return null, and the call then throws.
        /// </summary>
        private T Get<T>(string field)
        {
            return (T)typeof(MainForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Pumps the message loop every 20 ms for up to 30 seconds so form events run on this
        /// thread, then asserts once more so that a timeout fails the test.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// Port 0 makes the OS choose an unused loopback port; the listener is stopped at once, so
        /// the number is only free until something else takes it.
        /// </summary>
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The params array becomes the goods list, which is empty when no goods are given.
        /// </summary>
        private static object Category(int id, string name, params object[] goods)
        {
            return new { id, name, goods };
        }

        /// <summary>
        /// The default url and image embed the escaped title, so goods with the same title share a
        /// url from one pass to the next.
        /// </summary>
        private static object Goods(string title, int coins, int left, string freight, string url = null)
        {
            string id = Uri.EscapeDataString(title);
            return new
            {
                title, coins, left, freight, sales = "已兑换 1 件",
                url = url ?? "http://item.shop.example/item.htm?id=" + id + "&from=coins",
                image = "http://img.shop.example/" + id + ".png"
            };
        }

        private void WriteSite(params object[] categories)
        {
            // Wraps the arguments as a "categories" array and replaces the whole file.
            File.WriteAllText(dataFile, new JavaScriptSerializer().Serialize(new { categories }));
        }

        // Opens the window with every request sent to the proxy on the given port, and waits
        // until the category list has loaded.
        private void Open(int proxyPort)
        {
            // Disposing the old form lets a test reopen the window against another port.
            if (form != null)
            {
                form.Dispose();
            }
            // Every WebRequest without its own proxy goes through this one, so the form's requests
            // reach whatever listens on proxyPort.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + proxyPort);
            form = new MainForm();
            form.Show();
            // An enabled btnStart is taken as the sign that category loading has ended, whether it
            // succeeded or failed.
            WaitFor(() => Get<Button>("btnStart").Enabled);
        }

        private void OpenSite(params object[] categories)
        {
            WriteSite(categories);
            int port = FreePort();
            // site.py is looked up in the test output directory; the data path is quoted in case
            // the temp path holds spaces.
            site = Process.Start(new ProcessStartInfo("python3", string.Format("site.py {0} \"{1}\"", port, dataFile))
            {
                UseShellExecute = false,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            });
            // Waiting for an accepted connection keeps the form's first request from failing
            // before the site is up.
            WaitFor(() =>
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            });
            Open(port);
        }

        public void Dispose()
        {
            form.Dispose();
            if (site != null)
            {
                site.Kill();
            }
            File.Delete(dataFile);
        }

        private void Click()
        {
            Get<Button>("btnStart").PerformClick();
        }

        // Waits until the worker has finished a pass and the form has reported it.
        private void WaitPass()
        {
            // The thread check stops a previous pass's completion text from satisfying the wait
            // while a new pass is still running.
            WaitFor(() => Get<Thread>("thread").ThreadState == ThreadState.Stopped
                && Get<Label>("lblInfo").Text.StartsWith("搜索完成"));
        }

        // Each row as name|coins|left|freight|category, top to bottom.
        private string[] Rows()
        {
            // Column 1 holds the product image and is left out.
            return Get<DataGridView>("dataGridView1").Rows.Cast<DataGridViewRow>()
                .Select(r => string.Join("|", r.Cells[0].Value, r.Cells[2].Value, r.Cells[3].Value, r.Cells[4].Value, r.Cells[5].Value))
                .ToArray();
        }

        private bool FiltersEnabled()
        {
            // These three groups hold the filters and are disabled while a pass runs.
            return Get<GroupBox>("groupBox1").Enabled && Get<GroupBox>("groupBox3").Enabled && Get<GroupBox>("groupBox6").Enabled;
        }

        [Fact]
        public void StartListsTopLevelCategoriesOrNoneWithoutSite()
        {
            // Category 1 carries a subs list, but only top-level categories are listed, and every
            // one of them starts checked.
            OpenSite(
                new { id = 1, name = "数码家电", subs = new[] { new { id = 11, name = "手机配件" } } },
                Category(2, "居家日用"));
            Assert.Equal("TopCoins", form.Text);
            CheckedListBox list = Get<CheckedListBox>("chkCategory");
            Assert.Equal(new[] { "数码家电", "居家日用" }, list.Items.Cast<category>().Select(c => c.ToString()));
            Assert.Equal(new[] { "1", "2" }, list.Items.Cast<category>().Select(c => c.id));
            Assert.Equal(2, list.CheckedItems.Count);
            Assert.True(Get<Button>("btnStart").Enabled);

            // Nothing listens on a free port, so every request fails.
            Open(FreePort());
            // A failed load leaves the list empty but still enables btnStart.
            Assert.Empty(Get<CheckedListBox>("chkCategory").Items);
            Assert.True(Get<Button>("btnStart").Enabled);
        }

        [Fact]
        public void SelectAllUnchecksAndChecksEveryCategory()
        {
            OpenSite(Category(1, "数码家电"), Category(2, "居家日用"));
            CheckBox checkAll = Get<CheckBox>("checkAll");
            CheckedListBox list = Get<CheckedListBox>("chkCategory");
            // Toggling checkAll updates the checks at once, so no wait is needed.
            checkAll.Checked = false;
            Assert.Empty(list.CheckedItems);
            checkAll.Checked = true;
            Assert.Equal(2, list.CheckedItems.Count);
        }

        [Fact]
        public void SearchPassShowsGoodsByRemainingCount()
        {
            OpenSite(
                Category(1, "数码家电", Goods("USB 充电线", 1500, 5, "包邮"), Goods("蓝牙耳机", 12000, 120, "10.00")),
                Category(2, "居家日用", Goods("保温杯", 3000, 45, "包邮")));
            Click();
            Assert.Equal("停止读取", Get<Button>("btnStart").Text);
            // The filters stay locked until the pass ends.
            Assert.False(FiltersEnabled());
            WaitPass();

            // Rows are ordered by remaining count, descending: 120, 45, 5, regardless of the
            // category they came from.
            Assert.Equal(new[] { "蓝牙耳机|12000|120|10.00|数码家电", "保温杯|3000|45|包邮|居家日用", "USB 充电线|1500|5|包邮|数码家电" }, Rows());
            DataGridViewRow[] rows = Get<DataGridView>("dataGridView1").Rows.Cast<DataGridViewRow>().ToArray();
            // Rows with 45 and 5 left are red and the row with 120 left is not.
            Assert.Equal(new[] { false, true, true }, rows.Select(r => r.DefaultCellStyle.ForeColor == Color.Red));
            // Each image is shown at 100x100.
            Assert.All(rows, r => Assert.Equal(new Size(100, 100), ((Image)r.Cells[1].Value).Size));
            // The row's Tag is the product, and its url keeps the escaped title.
            Assert.Equal("http://item.shop.example/item.htm?id=USB%20%E5%85%85%E7%94%B5%E7%BA%BF&from=coins", ((product)rows[2].Tag).url);
            Assert.Equal("搜索完成。共3条记录", Get<Label>("lblInfo").Text);
        }

        [Fact]
        public void FiltersAreInclusiveCaseSensitiveAndSkipUnselectedCategories()
        {
            OpenSite(
                Category(1, "文具",
                    Goods("Blue Pen", 1000, 2, "包邮"),
                    Goods("Red Pen", 3000, 10, "包邮"),
                    Goods("Cheap Pen", 999, 5, "包邮"),
                    Goods("Dear Pen", 3001, 5, "包邮"),
                    Goods("Last Pen", 2000, 1, "包邮"),
                    Goods("Many Pen", 2000, 11, "包邮"),
                    Goods("blue pen", 2000, 5, "包邮"),
                    Goods("Green Pen", 2000, 5, "10.00")),
                Category(2, "礼品", Goods("Gold Pen", 2000, 5, "包邮")));
            // Traced: Cheap Pen (999) and Dear Pen (3001) fail the price range, Last Pen (1) and
            // Many Pen (11) fail the count range, blue pen fails the case-sensitive "Pen", Green
            // Pen's freight is not 包邮, and Gold Pen's category is unchecked; Red Pen at 3000/10
            // and Blue Pen at 1000/2 show that both bounds are inclusive.
            Get<NumericUpDown>("priceMin").Value = 1000;
            Get<NumericUpDown>("priceMax").Value = 3000;
            Get<TextBox>("txtKeywords").Text = "Pen";
            Get<NumericUpDown>("nuLeftFrom").Value = 2;
            Get<NumericUpDown>("nuLeftTo").Value = 10;
            Get<CheckBox>("chkIsFreight").Checked = true;
            Get<CheckedListBox>("chkCategory").SetItemChecked(1, false);
            Click();
            WaitPass();
            // Sorted by count left: 10, then 2.
            Assert.Equal(new[] { "Red Pen|3000|10|包邮|文具", "Blue Pen|1000|2|包邮|文具" }, Rows());
        }

        [Fact]
        public void RereadsAfterIntervalAndMergesByUrlWithoutAutoScroll()
        {
            // b and d are reused between rewrites, so their urls stay the same.
            object b = Goods("B", 100, 2, "包邮"), d = Goods("D", 100, 4, "包邮");
            OpenSite(Category(1, "文具", Goods("A", 100, 3, "包邮"), b, Goods("C", 100, 1, "包邮")));
            // A small interval lets the timer start later passes well within WaitFor's timeout.
            Get<NumericUpDown>("checkInterval").Value = 1;
            Click();
            WaitPass();
            // All three have the same price, so only their counts 3, 2, 1 set the order.
            Assert.Equal(new[] { "A|100|3|包邮|文具", "B|100|2|包邮|文具", "C|100|1|包邮|文具" }, Rows());

            // Each pass after the first is started by the timer; with auto-scroll it shows only
            // what the current pass found.
            WriteSite(Category(1, "文具", Goods("A", 100, 7, "包邮"), b, Goods("C", 100, 1, "包邮")));
            // The new first row shows that the timer started a second pass; WaitPass lets it
            // finish before the file changes again.
            WaitFor(() => Rows()[0] == "A|100|7|包邮|文具");
            WaitPass();
            WriteSite(Category(1, "文具", Goods("A", 100, 8, "包邮"), b, d));
            // C is gone and D appears, sorted 8, 4, 2, because auto-scroll keeps only the latest
            // pass's goods.
            WaitFor(() => Rows().SequenceEqual(new[] { "A|100|8|包邮|文具", "D|100|4|包邮|文具", "B|100|2|包邮|文具" }));
            WaitPass();

            // Without auto-scroll the goods add up across passes: D stays, A and B stay one row each.
            Get<CheckBox>("autoScroll").Checked = false;
            // D is missing from this pass, and B rises to 9.
            WriteSite(Category(1, "文具", Goods("A", 100, 8, "包邮"), Goods("B", 100, 9, "包邮")));
            WaitFor(() => Rows()[0] == "B|100|9|包邮|文具");
            WaitPass();
            // Merged by url and sorted 9, 8, 4: D is kept from the earlier pass, and A and B are
            // each updated in place.
            Assert.Equal(new[] { "B|100|9|包邮|文具", "A|100|8|包邮|文具", "D|100|4|包邮|文具" }, Rows());
        }

        [Fact]
        public void StopBetweenPassesHaltsTimerAndStartRunsNewPass()
        {
            OpenSite(Category(1, "文具", Goods("A", 100, 3, "包邮")));
            Get<NumericUpDown>("checkInterval").Value = 1;
            Click();
            WaitPass();
            // This click comes while the worker is idle and the timer is waiting.
            Click();
            Assert.Equal("开始读取", Get<Button>("btnStart").Text);
            Assert.False(Get<System.Windows.Forms.Timer>("timer1").Enabled);
            Assert.True(FiltersEnabled());

            WriteSite(Category(1, "文具", Goods("A", 100, 5, "包邮")));
            // Pumping events for 2.5 seconds would give an enabled timer time to start a pass, so
            // the unchanged count of 3 shows that none ran.
            DateTime end = DateTime.Now.AddSeconds(2.5);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.Equal(new[] { "A|100|3|包邮|文具" }, Rows());

            // Starting again runs a new pass, which picks up the rewritten count of 5.
            Click();
            Assert.Equal("停止读取", Get<Button>("btnStart").Text);
            WaitFor(() => Rows().SequenceEqual(new[] { "A|100|5|包邮|文具" }));
            WaitPass();
        }

        [Fact]
        public void ClickOnNameWithNonHttpUrlDoesNothing()
        {
            // The url is not http, so the form must not open it.
            OpenSite(Category(1, "文具", Goods("A", 100, 3, "包邮", "ftp://item.shop.example/a")));
            Click();
            WaitPass();
            DataGridView grid = Get<DataGridView>("dataGridView1");
            // Raised as a click on the name cell; a URL handed on to Process.Start would throw here.
            typeof(DataGridView).GetMethod("OnCellContentClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(grid, new object[] { new DataGridViewCellEventArgs(0, 0) });
            // Getting here without an exception, with the rows unchanged, is the expected outcome.
            Assert.Equal(new[] { "A|100|3|包邮|文具" }, Rows());
        }
    }
}
