/*
 * Runs as a Windows service that accepts TCP connections on a configured port and reads one framed
 * text command per connection. For most command types it turns the command into a prescription or
 * patient request to the PharmAPI web service and logs the result. OnStart loads settings and a
 * logger, then a BackgroundWorker runs BeginListen, which loops posting BeginAccept and waiting on
 * the static allDone event. Each connection passes through AcceptCallback, PrepReceive,
 * ReceiveCallback and HandleData, and allDone is set only when that chain finishes or fails, so
 * the next connection is accepted only after the current one is done. Received text builds up in
 * the shared commBuffer field until the record delimiter arrives or the client closes, and
 * HandleData clears it afterward.
 */
using Newtonsoft.Json;
using Microsoft.VisualBasic;
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AuditorNET.Commands;
using PharmAPIClient;
using PharmAPIClient.Dtos;
using AuditorNET.Common;
using AuditorNET.Common.Models;

namespace AuditorNET
{
    public class Auditor : ServiceBase
    {
        /// <summary>
        /// A frame starts with these two control characters and separates fields with
        /// dataSeparator. It ends with recordDelimiter, and the first field is the command name,
        /// for example start + "CMD|a|b|" + delimiter.
        /// </summary>
        private const string startingSentinel = "\x1\x2";
        private const string dataSeparator = "|";
        /// <summary>
        /// Both characters must be present for a message to count as complete. ReceiveCallback
        /// searches the whole accumulated buffer, so the pair may still arrive split across two
        /// reads.
        /// </summary>
        private const string recordDelimiter = "\x3\x4";
        /// <summary>
        /// One field serves every connection. This works because BeginListen does not accept
        /// another connection until allDone is set for the current one. ReceiveCallback appends to
        /// it, and HandleData's finally or ReceiveCallback's catch blocks empty it.
        /// </summary>
        protected string commBuffer;

        private System.ComponentModel.IContainer components;

        protected AuditorSettings AuditorSettings { get; set; }
        /// <summary>
        /// Stays null until OnStart creates it, and the listener and handler methods call it
        /// without checks, so they depend on OnStart having got that far.
        /// </summary>
        protected Logger logger;

        public Auditor()
        {
            commBuffer = string.Empty;
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            // The finally makes sure the base class is disposed even if disposing the container
            // throws.
            try
            {
                if (disposing && this.components != null)
                {
                    this.components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// The main entry point for the process
        /// </summary>
        [MTAThread]
        public static void Main()
        {
            ServiceBase[] ServicesToRun;

            ServicesToRun = new ServiceBase[] { new Auditor() };

            // ServiceBase.Run hands this instance to the Windows service control manager and
            // blocks until the service ends. OnStart and OnStop are then called from there, not
            // from Main.
            ServiceBase.Run(ServicesToRun);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "Auditor";
        }

        private BackgroundWorker _bgSSListen;
        protected virtual BackgroundWorker bgSSListen
        {
            get
            {
                return this._bgSSListen;
            }

            // Synchronized locks on the instance, so two threads cannot swap the worker and its
            // handler at the same time.
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // A fresh delegate still removes the earlier subscription, because delegates with
                // the same target and method compare equal. The old worker is unhooked and only
                // the new one runs Init_SS_Listener.
                DoWorkEventHandler value_SS_Listener = new DoWorkEventHandler(Init_SS_Listener);
                if (this._bgSSListen != null)
                {
                    this._bgSSListen.DoWork -= value_SS_Listener;
                }

                this._bgSSListen = value;
                if (this._bgSSListen != null)
                {
                    this._bgSSListen.DoWork += value_SS_Listener;
                }
            }
        }
        protected override void OnStart(string[] args)
        {
            // Settings load outside the try, so a failure here propagates out of OnStart and the
            // service does not start.
            AuditorSettings = AuditorHelper.GetAuditorSettings();
            try
            {

                logger = GetLogger(AuditorSettings.LogPriorityLevel);
                logger.LogMessage($"Loaded Auditor Settings: Port {AuditorSettings.AuditorPort}, Log Priority {AuditorSettings.LogPriorityLevel}, Service URL {AuditorSettings.PharmAPIServiceURL}", Logger.msgPriority.Low, EventLogEntryType.Information);
                InitListener();
            }
            catch (Exception ex)
            {
                // With a logger, the error is only logged and start completes, even if
                // InitListener was never reached. Without a logger, rethrowing is the only way the
                // failure is reported.
                if (logger != null)
                {
                    logger.LogMessage($"ERROR in OnStart: {ex}", Logger.msgPriority.High, EventLogEntryType.Error);
                }
                else
                {
                    throw;
                }
            }
        }
        protected override void OnStop()
        {
            bgSSListen.Dispose();
        }

        private void InitListener()
        {
            try
            {
                // Assigning through the property runs its setter, which attaches Init_SS_Listener
                // to DoWork before RunWorkerAsync starts it on a thread-pool thread.
                bgSSListen = new BackgroundWorker();
                bgSSListen.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                logger.LogMessage($"ERROR! InitListener: {ex}", Logger.msgPriority.High, EventLogEntryType.Error);
            }
        }

        private void Init_SS_Listener(object sender, DoWorkEventArgs e)
        {
            try
            {
                // BeginListen loops without end on this worker thread, so DoWork does not complete
                // while the service is listening.
                BeginListen();
            }
            catch (Exception ex)
            {
                logger.LogMessage($"ERROR! Init_SS_Listener: {ex}", Logger.msgPriority.High, EventLogEntryType.Error);
            }
        }

        #region S/S Listener Methods

        /// <summary>
        /// Gates the accept loop. BeginListen resets it and waits on it, and the callbacks set it
        /// once a connection has been fully handled or has failed.
        /// </summary>
        public static ManualResetEvent allDone = new ManualResetEvent(false);
        public static ManualResetEvent connectPMS = new ManualResetEvent(false);
        public static ManualResetEvent sendDone = new ManualResetEvent(false);

        private void BeginListen()
        {
            // Created before the try so the SocketException handler can close it.
            Socket listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                // The socket binds to this one local IPv4 address rather than to all interfaces,
                // so clients must reach the service at that address and the configured port.
                var ipv4 = AuditorHelper.GetLocalIpV4Address();
                if (ipv4 == null)
                {
                    throw new Exception("Unable to locate IP information");
                }

                // Port value from config
                IPEndPoint localEndPoint = new IPEndPoint(ipv4, AuditorSettings.AuditorPort);

                listener.Bind(localEndPoint);
                // Up to 100 pending connection requests can queue in the OS while the loop is busy
                // with the current connection.
                listener.Listen(100);

                logger.LogMessage($"Listener established on port {AuditorSettings.AuditorPort.ToString()}", Logger.msgPriority.Medium, EventLogEntryType.Information);

                while (true)
                {
                    // The reset must come before BeginAccept. Otherwise a Set left over from the
                    // previous connection would let WaitOne return at once.
                    allDone.Reset();

                    logger.LogMessage("Listener waiting for a connection...", Logger.msgPriority.Low, EventLogEntryType.Information);

                    // BeginAccept returns immediately, and AcceptCallback runs on another thread
                    // when a client connects.
                    listener.BeginAccept(
                        new AsyncCallback(AcceptCallback),
                        listener);

                    // Wait until a connection is made before continuing.
                    allDone.WaitOne();
                }
            }
            catch (SocketException ex)
            {
                logger.LogMessage($"Socket ERROR! BeginListen: {ex.ErrorCode}  ---  {ex}", Logger.msgPriority.High, EventLogEntryType.Error);

                // Only the address-in-use message, matched on its text, leads to a retry. The
                // socket is closed with a zero linger time, the thread sleeps ten seconds, and
                // BeginListen starts over with a new socket. Any other SocketException is logged
                // and the method returns, which ends the listen loop.
                if (ex.Message.IndexOf("Only one usage of each socket address") > -1)
                {
                    if (listener != null)
                    {
                        if (listener.Connected)
                        {
                            listener.Shutdown(SocketShutdown.Both);
                            listener.Disconnect(true);
                        }
                        listener.LingerState = new LingerOption(true, 0);
                        listener.Close();
                        logger.LogMessage("Socket Shutdown: BeginListen", Logger.msgPriority.Medium, EventLogEntryType.Information);
                        Thread.Sleep(10000);
                    }
                    BeginListen();
                }
            }
            catch (Exception ex)
            {
                // Other errors, including the missing IP address thrown above, are logged and also
                // end the loop.
                logger.LogMessage($"ERROR! BeginListen: {ex}", Logger.msgPriority.High, EventLogEntryType.Error);
            }

        }

        private void AcceptCallback(IAsyncResult ar)
        {
            Socket listener = null;
            try
            {
                logger.LogMessage($"AcceptCallback", Logger.msgPriority.Low, EventLogEntryType.Information);

                listener = (Socket)ar.AsyncState;
                // EndAccept returns the connected client socket. On success allDone is left unset
                // here, because the receive chain sets it once the client is done.
                PrepReceive(listener.EndAccept(ar));
            }
            catch (SocketException ex)
            {
                logger.LogMessage($"Socket ERROR! AcceptCallback: {ex.ErrorCode}  ---  {ex}", Logger.msgPriority.High, EventLogEntryType.Error);

                if (ex.Message.IndexOf("An existing connection was forcibly closed") > -1)
                {
                    if (listener != null)
                    {
                        if (listener.Connected)
                        {
                            listener.Shutdown(SocketShutdown.Both);
                            listener.Disconnect(true);
                        }
                        listener.LingerState = new LingerOption(true, 0);
                        listener.Close();
                        logger.LogMessage("Socket Shutdown: Accept Callback", Logger.msgPriority.Medium, EventLogEntryType.Information);
                        Thread.Sleep(2000);
                    }
                    BeginListen();
                }
                // Releasing allDone lets the waiting loop post another BeginAccept after the
                // failure.
                allDone.Set();
            }
            catch (Exception ex)
            {
                logger.LogMessage($"ERROR! AcceptCallback: {ex}", Logger.msgPriority.High, EventLogEntryType.Error);
                allDone.Set();
            }
        }

        private void PrepReceive(Socket client)
        {

            try
            {
                // Create the state object.
                SocketStateObject state = new SocketStateObject();
                state.workSocket = client;
                // The state object carries the socket and its buffer into ReceiveCallback, which
                // reuses the same buffer for each further read.
                client.BeginReceive(state.buffer, 0, state.BufferSize, SocketFlags.None, new AsyncCallback(ReceiveCallback), state);
            }
            catch (SocketException ex)
            {
                logger.LogMessage($"Socket ERROR! PrepReceive: {ex.ErrorCode}  ---  {ex}", Logger.msgPriority.High, EventLogEntryType.Error);

                if (ex.Message.IndexOf("An existing connection was forcibly closed") > -1)
                {
                    if (client != null)
                    {
                        if (client.Connected)
                        {
                            client.Shutdown(SocketShutdown.Both);
                            client.Disconnect(true);
                        }
                        client.LingerState = new LingerOption(true, 0);
                        client.Close();
                        logger.LogMessage("Socket Shutdown: PrepReceive", Logger.msgPriority.Medium, EventLogEntryType.Information);
                        Thread.Sleep(2000);
                    }
                }
                // A failed receive setup must release the accept loop itself, since no
                // ReceiveCallback will run to do it.
                allDone.Set();
            }
            catch (Exception ex)
            {
                logger.LogMessage($"ERROR! PrepReceive: {ex}", Logger.msgPriority.High, EventLogEntryType.Error);
                allDone.Set();
            }
        }
        /// <summary>
        /// Being async void, this hands its caller no task. HandleData catches its own errors, and
        /// allDone is set only after HandleData finishes, so the next connection waits for the web
        /// service call.
        /// </summary>
        private async void ReceiveCallback(IAsyncResult ar)
        {

            Socket client = null;
            try
            {
                SocketStateObject state = (SocketStateObject)ar.AsyncState;
                client = state.workSocket;

                // Read data from the client socket.
                int bytesRead = client.EndReceive(ar);

                // Logs the raw chunk at Low priority. With zero bytes read, the text part is
                // empty.
                logger.LogMessage($"Bytes Read: {bytesRead.ToString()}\r\n\r\nBuffer Size: {state.BufferSize.ToString()}\r\n\r\nBytes: {Encoding.ASCII.GetString(state.buffer, 0, bytesRead)}", Logger.msgPriority.Low, EventLogEntryType.Information);

                // Zero bytes means the client closed its side, so whatever has arrived is
                // processed even without a delimiter.
                if (bytesRead > 0)
                {
                    // ASCII decoding turns any byte above 127 into '?'. Appending to the whole
                    // buffer lets a delimiter split across two reads still be found by the IndexOf
                    // below.
                    commBuffer += Encoding.ASCII.GetString(state.buffer, 0, bytesRead);
                    if (commBuffer.IndexOf(recordDelimiter) == -1)
                    {
                        // Message is not complete until its record delimiter arrives, so keep reading
                        logger.LogMessage($"Looping to retrieve more of the message...", Logger.msgPriority.Low, EventLogEntryType.Information);
                        // Reissuing BeginReceive with the same state continues the chain.
                        // Returning leaves allDone unset, so no new connection is accepted in the
                        // meantime.
                        client.BeginReceive(state.buffer, 0, state.BufferSize, SocketFlags.None, new AsyncCallback(ReceiveCallback), state);
                        return;
                    }
                }

                // Process message once complete, or once the client has closed the connection
                if (commBuffer.Length > 0)
                {
                    logger.LogMessage($"Received message: {commBuffer}", Logger.msgPriority.Low, EventLogEntryType.Information);
                    // Awaiting keeps the client open and the accept loop blocked until the request
                    // has been sent and logged. Any text after the delimiter in this buffer is
                    // discarded when HandleData clears it.
                    await HandleData(commBuffer);
                }

                // No reply is written to the socket. Closing the client and then setting allDone
                // ends this connection and frees the loop.
                client.Close();
                allDone.Set();
            }
            catch (SocketException ex)
            {
                logger.LogMessage($"Socket ERROR! ReceiveCallback: {ex.ErrorCode}  ---  {ex}", Logger.msgPriority.High, EventLogEntryType.Error);

                // Only the forcibly-closed message triggers a hard close of the client, while
                // other socket errors are just logged. In both cases the partial buffer is dropped
                // and the loop released.
                if (ex.Message.IndexOf("An existing connection was forcibly closed") > -1)
                {
                    if (client != null)
                    {
                        if (client.Connected)
                        {
                            client.Shutdown(SocketShutdown.Both);
                            client.Disconnect(true);
                        }
                        client.LingerState = new LingerOption(true, 0);
                        client.Close();
                        logger.LogMessage("Socket Shutdown: Receive Callback", Logger.msgPriority.Medium, EventLogEntryType.Information);
                        Thread.Sleep(2000);
                    }
                }
                commBuffer = "";
                allDone.Set();
            }
            catch (Exception ex)
            {
                logger.LogMessage($"ERROR! ReceiveCallback: {ex}", Logger.msgPriority.High, EventLogEntryType.Error);
                commBuffer = "";
                allDone.Set();
            }

        }
        private void SendCallback(IAsyncResult ar)
        {
            try
            {
                Socket client = (Socket)ar.AsyncState;
                logger.LogMessage($"Sent {client.EndSend(ar)} bytes to server on end point: {client.RemoteEndPoint}", Logger.msgPriority.Medium, EventLogEntryType.Information);

                client.Close();
            }
            catch (Exception ex)
            {
                logger.LogMessage($"SendCallback ERROR: {ex.ToString()}", Logger.msgPriority.High, EventLogEntryType.Information);
            }
        }
        #endregion


        /// <summary>
        /// Comparison is exact and case-sensitive. "LOW" or "L" give Low, and "MEDIUM", "MED" or
        /// "M" give Medium. Anything else, including "low", an empty string or null, gives High.
        /// </summary>
        public static Logger GetLogger(string logPriorityLevel)
        {
            Logger.msgPriority priorityLevel = Logger.msgPriority.High;
            if (logPriorityLevel == "LOW" || logPriorityLevel == "L")
            {
                priorityLevel = Logger.msgPriority.Low;
            }
            else if (logPriorityLevel == "MEDIUM" || logPriorityLevel == "MED" || logPriorityLevel == "M")
            {
                priorityLevel = Logger.msgPriority.Medium;
            }
            else
            {
                priorityLevel = Logger.msgPriority.High;
            }

            return new Logger(priorityLevel);
        }
        /// <summary>
        /// Builds a new Client on every request, pointed at the configured service URL.
        /// </summary>
        private Client GetPharmApiClient()
        {
            return new Client(AuditorSettings.PharmAPIServiceURL);
        }
        private async Task HandleDeleteRx_Async(string commandMessage)
        {
            logger.LogMessage($"Starting {nameof(HandleDeleteRx_Async)} for request: {commandMessage}", Logger.msgPriority.Medium, EventLogEntryType.Information);
            // The SendRx is built before the try, so a parse error here escapes to HandleData's
            // catch instead of this one. The delete request comes from
            // To_Delete_Prescription_Request but goes through the same Prescription_Async call as
            // a send.
            SendRx rx = new SendRx(ParseMessageFields(commandMessage), AuditorSettings);
            try
            {
                Prescription_Response serviceResponse = await GetPharmApiClient().Prescription_Async(rx.To_Delete_Prescription_Request(AuditorSettings), AuditorSettings.StoreID, AuditorSettings.PharmacyLocationKey);
                // The response is serialized to JSON only for the log entry.
                var jsonResponse = JsonConvert.SerializeObject(serviceResponse);
                LogResponse(nameof(HandleDeleteRx_Async), serviceResponse.Status, jsonResponse);
            }
            catch (Exception ex)
            {
                logger.LogMessage($"ERROR! {nameof(HandleDeleteRx_Async)}: {ex.ToString()}", Logger.msgPriority.High, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Doubled separators get a space between them, so an empty field comes back as " ". The
        /// replace does not overlap, so "a||b" gives a, " ", b, while "a|||b" gives a, " ", "", b.
        /// A trailing separator yields a final empty field.
        /// </summary>
        private string[] ParseMessageFields(string commandMessage) => commandMessage.Replace("||", "| |").Split(new string[] { dataSeparator }, StringSplitOptions.None);
        private async Task HandleSendRx_Async(string commandMessage)
        {
            logger.LogMessage($"Starting {nameof(HandleSendRx_Async)} for request: {commandMessage}", Logger.msgPriority.Medium, EventLogEntryType.Information);
            SendRx rx = new SendRx(ParseMessageFields(commandMessage), AuditorSettings);
            try
            {
                // Differs from the delete path only in using To_Prescription_Request to build the
                // request.
                Prescription_Response serviceResponse = await GetPharmApiClient().Prescription_Async(rx.To_Prescription_Request(AuditorSettings), AuditorSettings.StoreID, AuditorSettings.PharmacyLocationKey);
                var jsonResponse = JsonConvert.SerializeObject(serviceResponse);
                LogResponse(nameof(HandleSendRx_Async), serviceResponse.Status, jsonResponse);
            }
            catch (Exception ex)
            {
                logger.LogMessage($"ERROR! {nameof(HandleSendRx_Async)}: {ex.ToString()}", Logger.msgPriority.High, EventLogEntryType.Error);
            }
        }
        private void LogResponse(string functionName, string status, string jsonResponse)
        {
            // Only FAIL, ERROR and EMPTY are logged as High-priority errors. Any other status,
            // null included, is logged at Low priority as information.
            if (status == "FAIL" || status == "ERROR" || status == "EMPTY")
            {
                logger.LogMessage($"ERROR! {functionName} - WS - Response Status: {status} - Response: {jsonResponse}", Logger.msgPriority.High, EventLogEntryType.Error);
            }
            else
            {
                logger.LogMessage($"{functionName} - WS - Response Status: {status} - Response: {jsonResponse}", Logger.msgPriority.Low, EventLogEntryType.Information);
            }
        }
        private async Task HandleSendCust_Async(string commandMessage)
        {
            logger.LogMessage($"Starting {nameof(HandleSendCust_Async)} for request: {commandMessage}", Logger.msgPriority.Medium, EventLogEntryType.Information);
            // SendCust is built from the fields alone, and the settings come in only at
            // To_Patient_Request. Like SendRx, it is built outside the try.
            SendCust cust = new SendCust(ParseMessageFields(commandMessage));
            try
            {
                Patient_Response serviceResponse = await GetPharmApiClient().Patient_Async(cust.To_Patient_Request(AuditorSettings), AuditorSettings.StoreID, AuditorSettings.PharmacyLocationKey);
                var jsonResponse = JsonConvert.SerializeObject(serviceResponse);
                LogResponse(nameof(HandleSendCust_Async), serviceResponse.Status, jsonResponse);
            }
            catch (Exception ex)
            {
                logger.LogMessage($"ERROR! {nameof(HandleSendCust_Async)}: {ex.ToString()}", Logger.msgPriority.High, EventLogEntryType.Error);
            }
        }
        private async Task HandleChangeAccountNumber_Async(string commandMessage)
        {
            logger.LogMessage($"Starting {nameof(HandleChangeAccountNumber_Async)} for request: {commandMessage}", Logger.msgPriority.Medium, EventLogEntryType.Information);
            // Parses and sends exactly as HandleSendCust_Async does, with the same SendCust and
            // Patient_Async call; only the name in the log differs.
            SendCust cust = new SendCust(ParseMessageFields(commandMessage));
            try
            {
                Patient_Response serviceResponse = await GetPharmApiClient().Patient_Async(cust.To_Patient_Request(AuditorSettings), AuditorSettings.StoreID, AuditorSettings.PharmacyLocationKey);
                var jsonResponse = JsonConvert.SerializeObject(serviceResponse);
                LogResponse(nameof(HandleChangeAccountNumber_Async), serviceResponse.Status, jsonResponse);
            }
            catch (Exception ex)
            {
                logger.LogMessage($"ERROR! {nameof(HandleChangeAccountNumber_Async)}: {ex.ToString()}", Logger.msgPriority.High, EventLogEntryType.Error);
            }
        }
        private async Task HandleUpdateAR_Async(string commandMessage)
        {
            logger.LogMessage($"Starting {nameof(HandleUpdateAR_Async)} for request: {commandMessage}", Logger.msgPriority.Medium, EventLogEntryType.Information);
            string[] fields = ParseMessageFields(commandMessage);
        }

        /// <summary>
        /// Returns empty unless the buffer is non-empty, contains both markers and splits on
        /// dataSeparator into at least two parts with a non-empty first part. The name is that
        /// first part, uppercased, with the markers stripped: start + "cmd|a|" + end gives "CMD".
        /// Text before the start marker stays in the name.
        /// </summary>
        private string GetCommandName(string commBuffer)
        {
            if (string.IsNullOrEmpty(commBuffer))
            {
                return string.Empty;
            }

            if (commBuffer.IndexOf(startingSentinel) == -1)
            {
                return string.Empty;
            }

            if (commBuffer.IndexOf(recordDelimiter) == -1)
            {
                return string.Empty;
            }

            string[] commBufferParts = Strings.Split(commBuffer, dataSeparator);
            if (commBufferParts.Length < 2)
            {
                return string.Empty;
            }

            if (string.IsNullOrEmpty(commBufferParts[0]))
            {
                return string.Empty;
            }

            return commBufferParts[0].ToUpper().Replace(startingSentinel, "").Replace(recordDelimiter, "");
        }
        private string GetCommandMessageFromBuffer(string auditorCommand)
        {
            string message = string.Empty;

            // The name is recomputed from the commBuffer field, so this returns empty when the
            // field does not hold this command.
            if (GetCommandName(commBuffer) != auditorCommand)
            {
                return string.Empty;
            }

            // InStr is 1-based and case-insensitive here, so Right keeps everything after the
            // start marker, the name and the separator after it. For start + "CMD|a|b|" + end, the
            // length is 12 and the name is at position 3, so Right keeps 12 - 3 - 3 = 6
            // characters: "a|b|" plus the end marker.
            string messageShort = Strings.Right(commBuffer, Strings.Len(commBuffer) - Strings.InStr(commBuffer, auditorCommand, CompareMethod.Text) - auditorCommand.Length);

            // In that example the end marker is at position 5, and 5 - 2 = 3 gives "a|b", dropping
            // the character just before the marker. If the marker directly follows the name's
            // separator, the length is -1 and Strings.Left throws, which HandleData's catch logs.
            return Strings.Left(messageShort, Strings.InStr(messageShort, recordDelimiter) - 2);
        }
        private async Task HandleSendCharge_Async(string commandMessage)
        {
            logger.LogMessage($"Starting {nameof(HandleSendCharge_Async)} for request: {commandMessage}", Logger.msgPriority.Medium, EventLogEntryType.Information);
            SendCharge charge = new SendCharge(ParseMessageFields(commandMessage));
        }
        /// <summary>
        /// Works from the commBuffer field; ReceiveCallback passes that same string as msg.
        /// </summary>
        private async Task HandleData(string msg)
        {
            logger.LogMessage($"HandleData: {commBuffer} ", Logger.msgPriority.Medium, EventLogEntryType.Information);

            try
            {
                // InStr returns 0 when a marker is absent. Both markers must be present, or the
                // buffer is logged as incomplete and then cleared.
                if (Strings.InStr(commBuffer, startingSentinel) != 0 && Strings.InStr(commBuffer, recordDelimiter) != 0)
                {
                    // Verify this is the end of a communication segment

                    switch (GetCommandName(commBuffer).ToUpper())
                    {
                        // Each case cuts its field text out of commBuffer and awaits the matching
                        // handler before the buffer is cleared in finally.
                        case AuditorCommands.SENDRX:

                            string rxMessage = GetCommandMessageFromBuffer(AuditorCommands.SENDRX);
                            await HandleSendRx_Async(rxMessage);

                            break;

                        case AuditorCommands.DELETERX:

                            string delRxMessage = GetCommandMessageFromBuffer(AuditorCommands.DELETERX);
                            await HandleDeleteRx_Async(delRxMessage);

                            break;

                        case AuditorCommands.UPDATEAR:

                            string updARMessage = GetCommandMessageFromBuffer(AuditorCommands.UPDATEAR);
                            await HandleUpdateAR_Async(updARMessage);

                            break;

                        case AuditorCommands.SENDCHARGE:

                            string chargeMessage = GetCommandMessageFromBuffer(AuditorCommands.SENDCHARGE);
                            await HandleSendCharge_Async(chargeMessage);

                            break;

                        case AuditorCommands.SENDCUST:

                            string custMessage = GetCommandMessageFromBuffer(AuditorCommands.SENDCUST);
                            await HandleSendCust_Async(custMessage);

                            break;

                        case AuditorCommands.CHANGEACCOUNTNUMBER:

                            string changeAcctNumMessage = GetCommandMessageFromBuffer(AuditorCommands.CHANGEACCOUNTNUMBER);
                            await HandleChangeAccountNumber_Async(changeAcctNumMessage);

                            break;

                        default:
                            // A name that matches no case is logged at Medium priority and
                            // dropped.
                            logger.LogMessage($"Message Type Not Recognized: {commBuffer}", Logger.msgPriority.Medium, EventLogEntryType.Warning);
                            break;
                    }

                }
                else
                {
                    logger.LogMessage($"Message Incomplete: {commBuffer}", Logger.msgPriority.Medium, EventLogEntryType.Warning);
                    // Something has gone wrong, or user has not completed the message process (CTRL-X)
                }

            }
            catch (Exception ex)
            {
                logger.LogMessage($"ERROR! HandleData: {ex}", Logger.msgPriority.High, EventLogEntryType.Error);
            }
            finally
            {
                // Clear the communication buffer, pass or fail
                commBuffer = "";

            }
        }
    }
}
