/*
 * Talks to a local server over two named pipes, one read and one write. Connect opens both with
 * short timeouts and sets IsConnected only when both succeed; Send connects on demand, wraps the
 * object in an Envelope and writes it as one JSON line. WaitForMessages needs a prior Connect,
 * since it returns at once without a read stream, and passes each incoming message text to a
 * callback until the stream ends.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace EACmd.Pipes
{
    public class PipeCommunicationService : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger("PipeCommunicationService");
        private const string ReadPipe = "MBEA2_R";
        private const string WritePipe = "MBEA2_W";

        private readonly EnvelopeParser _envelopeParser;
        private NamedPipeClientStream _readStream;
        private NamedPipeClientStream _writeStream;

        private bool _isDisposed;

        public PipeCommunicationService()
        {
            _envelopeParser = new EnvelopeParser();
        }

        public bool Send(object message)
        {
            _log.Info($"Send message: {message}");

            // Connection is lazy: the first Send, or the first after a failed write, opens both
            // pipes.
            if (!IsConnected)
            {
                _log.Info("Pipe is not connected, connect to pipe");

                var result = Connect();

                if (!result)
                {
                    _log.Error("I am unable to connect to the pipe");
                    return false;
                }
            }

            _log.Info("Package message in envelope");
            var envelope = GetEnvelope(message);
            // The payload is already a JSON string inside the envelope, so it ends up nested as a
            // string within the outer JSON.
            var serialized = JsonConvert.SerializeObject(envelope);
            _log.Info($"Envelope packaged successfully: {serialized}");

            _log.Info($"Write stream is {(_writeStream == null ? "NULL" : "not null")}");
            _log.Info($"Pipe is {(IsConnected ? "" : "not ")}connected");

            if (_writeStream != null && IsConnected)
            {
                try
                {
                    _log.Info("Send envelope through the pipe");
                    // leaveOpen is true so disposing the writer keeps the pipe stream open for
                    // later sends.
                    using (var writer = new StreamWriter(_writeStream, Encoding.UTF8, 1024, true))
                    {
                        writer.WriteLine(serialized);
                        writer.Flush();
                        _log.Info("Envelope sent successfully");
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    // Marking the pipe disconnected makes the next Send call Connect again.
                    IsConnected = false;
                    _log.Info("Could not send over pipe", ex);
                }
            }
            return false;
        }

        public bool Connect()
        {
            _log.Debug("Connect to pipe");

            // A new read stream is created on every call; the 100 ms timeout stops a missing
            // server from blocking the caller.
            _readStream = new NamedPipeClientStream(".", ReadPipe, PipeDirection.InOut, PipeOptions.Asynchronous);

            try
            {
                _readStream.Connect(100);
                _log.Debug("Read pipe connection succeeded");
            }
            catch (Exception ex)
            {
                _log.Error("Read pipe connection failure", ex);
                return false;
            }

            if (!_readStream.IsConnected)
            {
                _log.Error("Read stream connect reported success but is no longer connected");
                return false;
            }

            _writeStream = new NamedPipeClientStream(WritePipe);

            try
            {
                _writeStream.Connect(100);
                _log.Debug("Write pipe connection succeeded");
            }
            catch (Exception ex)
            {
                _log.Error("Write pipe connection failure", ex);
                return false;
            }

            if (!_writeStream.IsConnected)
            {
                _log.Error("Write stream connect reported success but is no longer connected");
                return false;
            }

            _log.Info("Pipe communication created successfully");
            // IsConnected turns true only here; every early return leaves it unchanged.
            IsConnected = true;
            return IsConnected;
        }

        public bool IsConnected { get; set; }

        private Envelope GetEnvelope(object message)
        {
            // TypeName carries the runtime type's full name so the receiver can tell what the
            // Message JSON holds.
            return new Envelope
            {
                Message = JsonConvert.SerializeObject(message),
                TypeName = message.GetType().FullName
            };
        }

        public async Task WaitForMessages(Action<string> onMessageReceived, CancellationToken cancellationToken)
        {
            _log.Info("Wait for message");
            _log.Debug($"Read stream is {(_readStream == null ? "NULL" : "not null")}");
            // If Connect has never run there is no read stream, so nothing is awaited.
            if (_readStream == null)
            {
                return;
            }

            // Message transmission mode is Windows-only, so elsewhere incoming text is split by
            // newlines and the loop ends when ReadLineAsync returns null at end of stream.
            if (!OperatingSystem.IsWindows())
            {
                using (var reader = new StreamReader(_readStream, Encoding.UTF8, false, 1024, true))
                {
                    string line;
                    while ((line = await reader.ReadLineAsync(cancellationToken)) != null)
                    {
                        onMessageReceived(line);
                    }
                }
                return;
            }

            _readStream.ReadMode = PipeTransmissionMode.Message;
            // One decoder serves the whole loop because it keeps state, so a multi-byte UTF-8
            // character split across two reads still decodes correctly.
            var decoder = Encoding.UTF8.GetDecoder();

            do
            {
                var message = new StringBuilder();
                do
                {
                    // Reads in 16-byte chunks: a 40-byte message takes reads of 16, 16 and 8 bytes
                    // before IsMessageComplete turns true.
                    var buffer = new byte[16];
                    var read = await _readStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
                    // Zero bytes means the server closed the pipe, which ends the method.
                    if (read == 0)
                    {
                        return;
                    }

                    // GetMaxCharCount sizes for the worst case; only the count GetChars returns is
                    // appended.
                    var chars = new char[Encoding.UTF8.GetMaxCharCount(read)];
                    message.Append(chars, 0, decoder.GetChars(buffer, 0, read, chars, 0));
                } while (!_readStream.IsMessageComplete);

                // The token is checked only between whole messages; cancelling during a read is
                // left to ReadAsync, which gets the same token.
                onMessageReceived(message.ToString());
                message.Clear();
            } while (!cancellationToken.IsCancellationRequested);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The _isDisposed guard makes repeated Dispose calls harmless.
            if (_isDisposed)
            {
                return;
            }

            _readStream?.Dispose();
            _writeStream?.Dispose();

            _isDisposed = true;
        }
    }
}
