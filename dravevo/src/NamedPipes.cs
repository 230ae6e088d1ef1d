/*
 * Exchanges short Unicode text messages between local processes over named pipes named "pipe_"
 * plus the given name or number. Listen starts an inbound server whose callback reads one message
 * per connection, raises PipeMessage and re-arms itself. Send opens a client, writes
 * asynchronously and closes it in AsyncSend. WaitForMessage and SendAndWaitForMessage set
 * messageToWait and poll the messages list, which the internal PipeMessage handler fills from the
 * callback thread with messages starting with that text. Errors go to logMessage instead of being
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Text;

namespace dravevo
{
    public class NamedPipes
    {
        public delegate void NamedPipeMessage(string message);
        /// <summary>
        /// Raised on the pipe callback thread once for each message read.
        /// </summary>
        public event NamedPipeMessage PipeMessage;
        public delegate void LogMessage(string message);
        public event LogMessage logMessage;

        /// <summary>
        /// One matching message together with its local receive time.
        /// </summary>
        public struct MessageType
        {
            public string text;
            public DateTime dateTime;
        }
        /// <summary>
        /// Overwritten by Listen and reused when the callback rebuilds the server after an error.
        /// </summary>
        private int maxNumberOfServerInstances = 1;

        /// <summary>
        /// Received messages are kept in a list so that a waiting caller can pick up the response
        /// </summary>
        private List<MessageType> messages = new List<MessageType>();
        /// <summary>
        /// Returns the same list the callback thread appends to, not a snapshot.
        /// </summary>
        public List<MessageType> Messages { get { return messages; } }

        private List<MessageType> logMessages = new List<MessageType>();
        public List<MessageType> LogMessages { get { return logMessages; } }

        /// <summary>
        /// The object subscribes its own handlers first, so neither event is null when it is
        /// raised. External subscribers are added after these.
        /// </summary>
        public NamedPipes()
        {
            PipeMessage += NamedPipes_PipeMessage;
            logMessage += NamedPipes_logMessage;
        }

        private void NamedPipes_logMessage(string message)
        {

        }

        public const string MESSAGE_LANGUAGE = "Language";

        /// <summary>
        /// A message is kept only while a waiter has set a prefix and the message starts with it.
        /// The list is capped at 100 entries by dropping the oldest.
        /// </summary>
        private void NamedPipes_PipeMessage(string message)
        {
            if (!string.IsNullOrWhiteSpace(messageToWait))
            {
                if (message.StartsWith(messageToWait))
                {
                    messages.Add(new MessageType { dateTime = DateTime.Now, text = message });
                    if (messages.Count > 100)
                        messages.RemoveAt(0);
                }
            }
        }

        private string messageToWait = "";
        /// <summary>
        /// Clears earlier messages so that only arrivals after this call count, then polls every
        /// millisecond until one arrives or timeout milliseconds pass. Example: with 500, it
        /// returns false after about 500 ms of silence.
        /// </summary>
        public bool WaitForMessage(string messageToWait, int timeout)
        {
            messages.Clear();
            this.messageToWait = messageToWait;
            DateTime d1 = DateTime.Now;
            DateTime d2 = d1.AddMilliseconds(timeout);

            while (messages.Count == 0)
            {
                System.Threading.Thread.Sleep(1);
                if (DateTime.Now > d2)
                {
                    break;
                }
            }

            // Clearing the prefix makes later messages ignored until the next wait.
            this.messageToWait = "";

            if (messages.Count > 0) { return true; }
            else return false;
        }
        /// <summary>
        /// Sends a message and waits for a response that starts with the given text
        /// </summary>
        /// <param name="pipeNameOrProccesNumber"></param>
        /// <param name="messegeToSend"></param>
        /// <param name="sendTimeout"></param>
        /// <param name="messageToWait"></param>
        /// <param name="waitTimeout"></param>
        /// <returns></returns>
        public bool SendAndWaitForMessage(string pipeNameOrProccesNumber, string messegeToSend, int sendTimeout,
                                           string messageToWait, int waitTimeout)
        {
            // The prefix and the deadline are set before sending, so a fast reply is not missed.
            // The time Send spends connecting, up to sendTimeout, also counts against waitTimeout.
            messages.Clear();
            this.messageToWait = messageToWait;
            DateTime d1 = DateTime.Now;
            DateTime d2 = d1.AddMilliseconds(waitTimeout);

            Send(messegeToSend, pipeNameOrProccesNumber, sendTimeout);

            while (messages.Count == 0)
            {
                System.Threading.Thread.Sleep(1);
                if (DateTime.Now > d2)
                {
                    break;
                }
            }

            this.messageToWait = "";

            if (messages.Count > 0) { return true; }
            else return false;
        }


        private NamedPipeServerStream pipeServer;
        private string PipeName;

        /// <summary>
        /// Starts listening on a named pipe
        /// </summary>
        /// <param name="PipeNameOrProcessNumber"></param>
        /// <param name="maxNumberOfServerInstances"></param>
        public void Listen(string PipeNameOrProcessNumber, int maxNumberOfServerInstances)
        {
            try
            {
                // The prefix must match the "pipe_" prefix that Send adds, or the two sides never
                // meet.
                PipeName = "pipe_" + PipeNameOrProcessNumber;
                this.maxNumberOfServerInstances = maxNumberOfServerInstances;

                // Inbound only and asynchronous, so the server can use BeginWaitForConnection.
                pipeServer = new NamedPipeServerStream(PipeName, PipeDirection.In, this.maxNumberOfServerInstances,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

                // The callback re-arms itself, so one Listen call serves connections one after
                // another.
                pipeServer.BeginWaitForConnection(new AsyncCallback(WaitForConnectionCallBack), pipeServer);
            }
            catch (Exception ex)
            {
                logMessage("NamedPipe.Listen: " + ex.Message);
            }
        }

        private void WaitForConnectionCallBack(IAsyncResult iar)
        {
            // Get the pipe

            NamedPipeServerStream pS = (NamedPipeServerStream)iar.AsyncState;

            bool restart = false;

            try
            {
                // End waiting for the connection


                pS.EndWaitForConnection(iar);

                // Read data and prevent access beyond max_sApp_message_length

                byte[] buffer = new byte[255];
                // A single Read of at most 255 bytes. In UTF-16 that is at most 127 whole
                // characters of one message.
                int bytesRead = pS.Read(buffer, 0, 255);
                string message = System.Text.Encoding.Unicode.GetString(buffer, 0, bytesRead);

                // Raise event
                PipeMessage(message);
            }
            catch (Exception ex)
            {
                logMessage("NamedPipe.WaitForConectionCallback: " + ex.Message);
                restart = true;
            }
            finally
            {

                // After an error, the stream is torn down and a new server with the same name and
                // instance count takes its place. After success, the same stream is disconnected
                // and reused for the next client.
                if (restart)
                {
                    logMessage("NamedPipe.WaitForConectionCallback: new pipe server");

                    if (pS.IsConnected)
                        pS.Disconnect();
                    pS.Close();
                    pS.Dispose();
                    pS = new NamedPipeServerStream(PipeName, PipeDirection.In, maxNumberOfServerInstances,
                          PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

                    pS.BeginWaitForConnection(new AsyncCallback(WaitForConnectionCallBack), pS);
                }
                else
                {
                    pS.Disconnect();
                    pS.BeginWaitForConnection(new AsyncCallback(WaitForConnectionCallBack), pS);
                }
            }
        }

        /// <summary>
        /// Connect blocks for up to TimeOut milliseconds. If no server answers, the exception is
        /// caught and logged with the target and the message.
        /// </summary>
        public void Send(string message, string PipeNameOrProcessNumber, int TimeOut)
        {
            // Send a message to a sAppeocified server through a named pipe.
            try
            {
                NamedPipeClientStream pipeStream = new NamedPipeClientStream(".", "pipe_" + PipeNameOrProcessNumber, PipeDirection.Out, 
                PipeOptions.Asynchronous);
                pipeStream.Connect(TimeOut);

                // Unicode (UTF-16) matches the decoding in the server callback.
                byte[] _buffer = Encoding.Unicode.GetBytes(message);

                // check if is connected
                if (pipeStream.IsConnected)
                    pipeStream.BeginWrite(_buffer, 0, _buffer.Length, new AsyncCallback(AsyncSend), pipeStream);
            }
            catch (Exception ex)
            {
                logMessage("NamedPipe.Send: " + PipeNameOrProcessNumber + "/" + message + Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// Runs when the asynchronous write finishes and then disposes the client stream that Send
        /// opened.
        /// </summary>
        private void AsyncSend(IAsyncResult iar)
        {
            try
            {
                // Get the pipe
                NamedPipeClientStream pS = (NamedPipeClientStream)iar.AsyncState;
                // End the write
                pS.EndWrite(iar);
                pS.Flush();
				pS.Close();
                pS.Dispose();
            }
            catch (Exception ex)
            {
                logMessage("NamedPipe.AsyncSend: " + ex.Message);
            }
        }
    }
}
