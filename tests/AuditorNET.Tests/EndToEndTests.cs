using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using AuditorNET.Common;
using AuditorNET.Common.Models;
using AuditorNetFormApp;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AuditorNET.Tests
{
    /// <summary>
    /// Starts the stand-in PharmAPI server as its own process and an Auditor the way its host
    /// does (OnStart), on settings written to the settings file. The listener binds to the
    /// machine's address, so this must run inside a loopback-only network namespace.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        /// <summary>
        /// The server is started with exactly this store and key pair, so only this pair validates
        /// and gets SUCCESS.
        /// </summary>
        public const int StoreID = 1001;
        public const string LocationKey = "KEY-1001";
        /// <summary>
        /// Filled by the server's output handler on another thread; BlockingCollection lets
        /// NextServerLine wait for a line with a timeout.
        /// </summary>
        public readonly BlockingCollection<string> ServerLines = new BlockingCollection<string>();
        public readonly AuditorSettings Settings;
        /// <summary>
        /// The Auditor listens on this address, which the constructor requires to be loopback.
        /// </summary>
        public readonly IPAddress Address = AuditorHelper.GetLocalIpV4Address();
        private readonly Process server;

        private class HostedAuditor : Auditor
        {
            /// <summary>
            /// Calls OnStart with no arguments, as a service host would start it.
            /// </summary>
            public void Start() => OnStart(new string[0]);
        }

        public ServiceFixture()
        {
            Assert.True(Address != null && IPAddress.IsLoopback(Address), "Run the tests inside a loopback-only network namespace (see README).");
            // AuditorPort and the server's port each come from a separate FreePort call.
            Settings = new AuditorSettings
            {
                StoreID = StoreID,
                PharmacyLocationKey = LocationKey,
                AuditorPort = FreePort(),
                PharmAPIServiceURL = $"http://127.0.0.1:{FreePort()}/api",
                LogPriorityLevel = "LOW",
            };
            AuditorHelper.SaveAuditorSettings(Settings);

            // HttpListener requires a prefix ending in "/", hence the slash added to the saved
            // URL; the store=key argument is the single pair the server accepts, and the working
            // directory is the test output folder where PharmAPIServer.exe is looked up.
            server = Process.Start(new ProcessStartInfo("mono", $"PharmAPIServer.exe {Settings.PharmAPIServiceURL}/ {StoreID}={LocationKey}")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // A null Data marks the end of the output and is skipped.
            server.OutputDataReceived += (sender, e) => { if (e.Data != null) ServerLines.Add(e.Data); };
            server.BeginOutputReadLine();
            // Waits for the server's startup line so no request goes out before it listens; any
            // other first line fails the fixture.
            Assert.StartsWith("Listening", NextServerLine());

            // The settings file was saved above, before this start, because the Auditor reads it
            // when started.
            new HostedAuditor().Start();
            // The port may not accept connections yet when Start returns, so it is polled.
            WaitForListener();
        }

        private static int FreePort()
        {
            // Binding port 0 lets the OS pick a free port; the probe is stopped so the port is
            // free for its real user.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void WaitForListener()
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    // An empty connection is read as zero bytes and handled as nothing.
                    new TcpClient(Address.ToString(), Settings.AuditorPort).Close();
                    return;
                }
                catch (SocketException) when (watch.Elapsed < TimeSpan.FromSeconds(60))
                {
                    // Retries every 200 ms; once 60 seconds have passed the exception filter is
                    // false, so the SocketException escapes and the fixture fails.
                    Thread.Sleep(200);
                }
            }
        }

        public void SendFrame(string frame)
        {
            // Disposing the client right after writing closes the connection, so each call is one
            // connection carrying one frame.
            using (var client = Connect())
            {
                byte[] bytes = Encoding.ASCII.GetBytes(frame);
                client.GetStream().Write(bytes, 0, bytes.Length);
            }
        }

        public TcpClient Connect()
        {
            // NoDelay sends small writes at once, which the split-frame test relies on;
            // ReceiveTimeout bounds the read that waits for the Auditor to close.
            var client = new TcpClient { NoDelay = true, ReceiveTimeout = 60000 };
            client.Connect(Address, Settings.AuditorPort);
            return client;
        }

        public string NextServerLine()
        {
            // Fails with a message after 60 seconds without a line, instead of hanging.
            Assert.True(ServerLines.TryTake(out string line, TimeSpan.FromSeconds(60)), "The stand-in PharmAPI server printed nothing.");
            return line;
        }

        public void Dispose()
        {
            // Only the server process is stopped; the Auditor started in the constructor is not.
            server.Kill();
        }
    }

    public class EndToEndTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture service;

        public EndToEndTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// For example, command SENDCUST with fields A and B gives bytes 1 and 2, then
        /// SENDCUST|A|B|, then bytes 3 and 4; the last field is followed by a pipe too.
        /// </summary>
        private static string Frame(string command, string[] fields) => "\x01\x02" + command + "|" + string.Join("|", fields) + "|\x03\x04";

        /// <summary>Splits "Endpoint storeID {json}" as the stand-in prints it.</summary>
        private JObject NextRequest(string endpoint)
        {
            // At most three parts, so spaces inside the JSON stay in parts[2].
            string[] parts = service.NextServerLine().Split(new[] { ' ' }, 3);
            Assert.Equal(endpoint, parts[0]);
            Assert.Equal(ServiceFixture.StoreID.ToString(), parts[1]);
            return JObject.Parse(parts[2]);
        }

        /// <summary>
        /// Both commands reach the Prescription endpoint; only the record status and quantity
        /// differ.
        /// </summary>
        [Theory]
        [InlineData("SENDRX", "Active", 1)]
        [InlineData("DELETERX", "DELETED", 0)]
        public void RxCommand_ReachesPharmApiAsPrescription(string command, string recordStatus, decimal quantity)
        {
            service.SendFrame(Frame(command, SendRxTests.RxFields()));

            JObject request = NextRequest("Prescription");
            // The same item number as the unit test's baseline, so the padded Rx and refill
            // survive the trip.
            Assert.Equal("000012345002", (string)request["ItemNumber"]);
            Assert.Equal(recordStatus, (string)request["RecordStatus"]);
            Assert.Equal(quantity, (decimal)request["Quantity"]);
            // PMSLocationID is expected to carry the pharmacy location key from the settings.
            Assert.Equal(ServiceFixture.LocationKey, (string)request["PMSLocationID"]);
        }

        [Theory]
        [InlineData("SENDCUST")]
        [InlineData("CHANGEACCOUNTNUMBER")]
        public void CustomerCommand_ReachesPharmApiAsPatient(string command)
        {
            // The account code is tagged with the command so the checked line can only come from
            // this request.
            service.SendFrame(Frame(command, SendCustTests.CustFields((0, command + "-ACC"))));

            JObject request = NextRequest("Patient");
            Assert.Equal(command + "-ACC", (string)request["CustomerCode"]);
            Assert.Equal("Jane", (string)request["FirstName"]);
            // 2 follows from the baseline's charge-account flag Y and credit limit 100.
            Assert.Equal(2, (int)request["PaymentTypeID"]);
        }

        [Fact]
        public void UnknownCommandAndIncompleteFrame_SendNothing()
        {
            service.SendFrame(Frame("SENDNOTHING", SendCustTests.CustFields()));
            // This frame lacks the closing pipe and bytes 3 and 4, and its connection then closes,
            // so it must be dropped.
            service.SendFrame("\x01\x02SENDCUST|" + string.Join("|", SendCustTests.CustFields()));
            service.SendFrame(Frame("SENDCUST", SendCustTests.CustFields((0, "AFTER"))));

            // The first line the server prints must come from the third frame, which shows the
            // first two sent nothing.
            Assert.Equal("AFTER", (string)NextRequest("Patient")["CustomerCode"]);
        }

        [Fact]
        public void FrameInTwoSegments_IsForwardedWhole_ThenTheConnectionIsClosed()
        {
            byte[] frame = Encoding.ASCII.GetBytes(Frame("SENDCUST", SendCustTests.CustFields((0, "SPLIT"))));
            using (var client = service.Connect())
            {
                // The first 20 bytes go out alone and the pause makes it likely they arrive before
                // the rest, so the Auditor must join two reads into one frame.
                client.GetStream().Write(frame, 0, 20);
                Thread.Sleep(500);
                client.GetStream().Write(frame, 20, frame.Length - 20);

                Assert.Equal("SPLIT", (string)NextRequest("Patient")["CustomerCode"]);
                // A read of zero bytes means the Auditor closed the connection after forwarding
                // the frame; the 60-second ReceiveTimeout keeps this from hanging.
                Assert.Equal(0, client.GetStream().Read(new byte[1], 0, 1));
            }
        }

        [Theory]
        [InlineData("")]
        [InlineData("\x01\x02SENDCUST|PART")]
        public void ConnectionResetByTheClient_NextMessageStillHandled(string sent)
        {
            using (var client = service.Connect())
            {
                // Sends either nothing or part of a frame, then waits so it arrives before the
                // reset.
                client.Client.Send(Encoding.ASCII.GetBytes(sent));
                Thread.Sleep(200);
                // A linger time of zero makes Close send a TCP reset instead of a normal close.
                client.LingerState = new LingerOption(true, 0);
                client.Client.Close();
            }
            service.SendFrame(Frame("SENDCUST", SendCustTests.CustFields((0, "AFTER-RESET"))));

            // A frame on a new connection is still expected to reach the server after the reset.
            Assert.Equal("AFTER-RESET", (string)NextRequest("Patient")["CustomerCode"]);
        }

        private class ShownSettingsForm : AuditorSettingsForm
        {
            /// <summary>
            /// Exposes the form's settings object so the test can read the device ID it ends up
            /// with.
            /// </summary>
            public AuditorSettings Settings => AuditorSettings;
        }

        [Fact]
        public void Form_ValidatesTheEditedDeviceID()
        {
            AuditorHelper.SaveAuditorSettings(new AuditorSettings { StoreID = ServiceFixture.StoreID, DeviceID = 9, PharmAPIServiceURL = service.Settings.PharmAPIServiceURL });
            using (var form = new ShownSettingsForm())
            {
                form.Show();
                form.Controls.Find("txtDeviceID", true)[0].Text = "10";
                form.Controls.Find("txtPharmacyLocationKey", true)[0].Text = ServiceFixture.LocationKey;
                ((Button)form.Controls.Find("button_Validate", true)[0]).PerformClick();
                var watch = Stopwatch.StartNew();
                while (!form.CredentialsValidated && watch.Elapsed < TimeSpan.FromSeconds(60))
                {
                    // DoEvents pumps this thread's message queue while polling, for up to 60
                    // seconds, so any work queued on the form's thread can run.
                    Application.DoEvents();
                    Thread.Sleep(20);
                }

                Assert.True(form.CredentialsValidated);
                // After validation the form's settings carry the typed device ID 10, not the saved
                // 9.
                Assert.Equal(10, form.Settings.DeviceID);
            }
        }

        [Fact]
        public async Task FormValidatesCredentialsThroughPharmApi()
        {
            // The server lists only store 1001 with its key, so the next store number with the
            // same settings must fail.
            Assert.True(await AuditorSettingsForm.ValidateAuditorCredentials(ServiceFixture.StoreID, service.Settings));
            Assert.False(await AuditorSettingsForm.ValidateAuditorCredentials(ServiceFixture.StoreID + 1, service.Settings));
        }
    }
}
