/*
 * Sends commands to an Elite device through a locally forwarded TCP port and parses the binary
 * replies into DTOs. Every public call goes through GetCmdAsync, which opens a fresh socket, lets
 * a lambda build the command bytes with SshNetDisplayCommandBuilder, send them and read the reply,
 * and then closes the socket. Exceptions from connecting or from inside the lambda, other than
 * TaskCanceledException, are rewrapped as SerialProtocolException. The text replies share one
 * framing: a 10-byte prefix is skipped and the last byte dropped before ASCII decoding and
 * splitting on ';'. Unzipping also polls RequestStatusAsync until the device reports completion,
 * and live data waits for an acknowledgement after each command.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ZenroRo.Network.SSHHelper.ZenroRo.Network.SSHHelper.Elite;
using Microsoft.Extensions.Logging;
using Polly;

namespace ZenroRo.Network.SSHHelper.ZenroRo.Network.SSHHelper.Elite2
{
    /// <summary>
    /// Suppresses CA1031 for the general Exception catches below, which wrap, log and rethrow, or
    /// in RequestStatusAsync fall back to a default reply.
    /// </summary>
    [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Program should continue to run")]
    public class ElitePiCommands : IElitePiCommands
    {
        /// <summary>
        /// Hex prefix that each live-data acknowledgement must begin with, in the uppercase form
        /// that Convert.ToHexString produces.
        /// </summary>
        private static readonly string DEADBEEF = "DEADBEEF0500";
        private readonly ILogger<ElitePiCommands> logger;
        /// <summary>
        /// Its BoundHost and BoundPort are the local endpoint that every command connects to, with
        /// one new TCP connection per call.
        /// </summary>
        private readonly IForwardedPortLocal forwardedPortLocal;



        public ElitePiCommands(ILogger<ElitePiCommands> logger, IForwardedPortLocal forwardedPortLocal)
        {
            ArgumentNullException.ThrowIfNull(logger, nameof(logger));
            ArgumentNullException.ThrowIfNull(forwardedPortLocal, nameof(forwardedPortLocal));

            this.logger = logger;
            this.forwardedPortLocal = forwardedPortLocal;
        }

        /// <summary>
        /// Connects a new socket to the forwarded port's bound host and port, passes a fresh
        /// command builder and the connected socket to func, and returns func's result. The using
        /// declaration closes the socket only after the awaited func finishes, so func must not
        /// keep the socket. The IP parse runs outside the try, so a BoundHost that is not an IP
        /// literal surfaces as the parse exception rather than as a SerialProtocolException.
        /// </summary>
        private async Task<T> GetCmdAsync<T>(Func<ElitePI.TransferV2.Services.SshNetDisplayCommandBuilder, Socket, CancellationToken, Task<T>> func, CancellationToken cancellationToken)
        {
            using var soc = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)!;

            var ipEndPo9int = new IPEndPoint(IPAddress.Parse(forwardedPortLocal.BoundHost), (int)forwardedPortLocal.BoundPort);

            try
            {
                await soc.ConnectAsync(ipEndPo9int, cancellationToken);
                var cmdBuilder = new ElitePI.TransferV2.Services.SshNetDisplayCommandBuilder();
                return await func.Invoke(cmdBuilder, soc, cancellationToken);
            }
            catch (TaskCanceledException)
            {
                // Cancellation is rethrown unwrapped so that callers can tell it apart from a
                // protocol failure. An OperationCanceledException that is not a
                // TaskCanceledException still reaches the wrapping catch below.
                throw;
            }
            catch (Exception ex)
            {
                throw new SerialProtocolException($"Serial Protocol Failed", ex);
            }
        }

        /// <summary>
        /// Sends the command, then polls device status every 10 ms until byte 2 of the status data
        /// equals 50, throwing a SerialProtocolException after 30000 polls (about five minutes plus
        /// request time). The command result is returned only when completion was seen.
        /// </summary>
        private async Task<T> GetCmdWithCompletionAsync<T>(Func<ElitePI.TransferV2.Services.SshNetDisplayCommandBuilder, Socket, CancellationToken, Task<T>> func, CancellationToken cancellationToken)
        {
            float MaxPollCount = 30e3f;
            // The command's own socket is already closed when polling starts, and each status
            // request below opens its own connection.
            var retVal = await GetCmdAsync(func, cancellationToken);
            bool completed = false;
            for (int i = 0; i < MaxPollCount; i++)
            {
                var statusResponse = await RequestStatusAsync(cancellationToken);
                // Data stays null when the reply was shorter than ResponseLength + 6. This throws
                // ArgumentNullException, which GetCmdAsync does not wrap because polling runs
                // outside it.
                System.ArgumentNullException.ThrowIfNull(statusResponse.Data);
                // RequestStatusAsync's fallback reply carries Data = [0x00], so
                // ElementAtOrDefault(2) yields 0 and a failed status request counts as one more
                // poll instead of ending the loop.
                if (statusResponse.Data.ElementAtOrDefault(2) == 50)
                {
                    completed = true;
                    break;
                }
                await Task.Delay(10, cancellationToken);

            }

            if (!completed)
            {
                throw new SerialProtocolException("Device did not report completion", null);
            }


            return retVal;
        }


        /// <summary>
        /// Reads one reply of up to 1024 bytes and expects exactly four ';'-separated fields,
        /// mapped in order to ExecutablePath, ParamConfigFilename, ProductVerTextOnly and
        /// ScreenWidthHeigth. Errors are logged and rethrown.
        /// </summary>
        public async Task<GetCurrentParamsResponseDTO> GetCurrentParams(CancellationToken cancellationToken)
        {
            try
            {
                return await GetCmdAsync(async (cmdBuilder, soc, a) =>
                {

                    var reply = cmdBuilder.GetCurrentParams();

                    await soc.SendAsync(reply, SocketFlags.None, cancellationToken);
                    var in_buffer = new byte[1024];
                    int bytesReceived = await soc.ReceiveAsync(in_buffer, SocketFlags.None, cancellationToken);
                    // A zero-byte receive means the device closed the connection without a reply.
                    if (bytesReceived == 0)
                    {
                        throw new SerialProtocolException($"Connection closed before a reply in '{nameof(GetCurrentParams)}'", null);
                    }

                    // Skips the 10-byte prefix and drops the last byte. For example, a 40-byte
                    // reply decodes bytes 10 to 38, which is 29 characters, so any reply under 11
                    // bytes is rejected.
                    int bytesLength = bytesReceived - 11;
                    if (bytesLength < 0)
                    {
                        throw new SerialProtocolException($"Invalid Response, expecting atleast 11 bytes got {bytesReceived} in '{nameof(GetCurrentParams)}'", null);
                    }

                    var stringResponse = Encoding.ASCII.GetString(in_buffer, 10, bytesLength);
                    var tokens = stringResponse.Split(Convert.ToChar(';'));
                    GetCurrentParamsResponseDTO response;
                    // Exactly four tokens are accepted, so a field that contains ';' or a trailing
                    // ';' adds a token and the reply is rejected.
                    if (tokens.Length == 4)
                    {
                        response = new GetCurrentParamsResponseDTO();
                        response.ExecutablePath = tokens[0];
                        response.ParamConfigFilename = tokens[1];
                        response.ProductVerTextOnly = tokens[2];
                        response.ScreenWidthHeigth = tokens[3];
                    }
                    else
                    {
                        throw new SerialProtocolException($"Invalid Response, expecting 4 tokens got {tokens.Length} in '{stringResponse}'", null);
                    }
                    return response;
                }, cancellationToken);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, $"Error retrieving Device Parameters");
                throw;
            }

        }

        /// <summary>
        /// Returns the parsed status frame, or a fixed fallback frame after three 30-second
        /// timeouts or any other error during send or receive. Connection failures still throw from
        /// GetCmdAsync, and unlike the other public calls this method does not log and rethrow.
        /// </summary>
        public async Task<RequestStatusResponseDTO> RequestStatusAsync(CancellationToken cancellationToken)
        {
            int attempt = 0;

            return await GetCmdAsync(async (cmdBuilder, soc, cancellationToken) =>
            {
                var result = new RequestStatusResponseDTO();
                var reply = cmdBuilder.RequestStatus();

                while (attempt < 3)
                {
                    attempt = attempt + 1;
                    // Each attempt gets a fresh 30-second timeout linked with the caller's token,
                    // and a timed-out attempt resends the same request on the same socket.
                    using var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
                    try
                    {
                        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCts.Token);

                        await soc.SendAsync(reply, SocketFlags.None, linkedCts.Token);

                        var in_buffer = new byte[1024];
                        var bytesLength = await soc.ReceiveAsync(in_buffer, SocketFlags.None, linkedCts.Token);

                        // Bytes 0 to 3 are the header bytes, bytes 4 and 5 the response length via
                        // BitConverter in host byte order, and byte 6 the command. A reply under 7
                        // bytes leaves these as the new DTO has them.
                        if (bytesLength >= 7)
                        {
                            result = result with { Header1 = in_buffer[0], Header2 = in_buffer[1], Header3 = in_buffer[2], Header4 = in_buffer[3], ResponseLength = BitConverter.ToUInt16([in_buffer[4], in_buffer[5]]), Command = in_buffer[6] };
                        }

                        // Data is bytes 7 through bytesLength - 3, and Checksum is the last byte.
                        // For example, a 12-byte reply with ResponseLength 6 passes (12 >= 12) and
                        // yields Data = bytes 7, 8 and 9 with Checksum = byte 11.
                        if (bytesLength >= result.ResponseLength + 6)
                        {
                            result = result with
                            {
                                Data = in_buffer[7..(bytesLength - 2)],
                                Checksum = in_buffer[bytesLength - 1],
                            };
                        }

                        return result;
                    }
                    catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                    {
                        if (attempt >= 3)
                        {
                            logger.LogError($"Max retries reached. Returning default response.");
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any other error, including a caller cancellation that fails the filter
                        // above, ends the loop and yields the fallback rather than an exception.
                        logger.LogError(ex, "Unexpected error in RequestStatusAsync");
                        break;
                    }
                }

                // The fallback frame has ResponseLength 1 and Data = [0x00], which completion
                // polling treats as not finished.
                return result with { Header1 = 0x00, Header2 = 0x00, Header3 = 0x00, Header4 = 0x00, ResponseLength = 1, Command = 0x00, Data = [0x00], Checksum = 0x00 }; // Return default response
            }, cancellationToken);
        }

        /// <summary>
        /// Uses the same 10-byte-prefix framing as GetCurrentParams, trims each ';' token and needs
        /// at least eight, ignoring any past the eighth. A zero-byte read is not singled out here
        /// and is reported by the 11-byte check.
        /// </summary>
        public async Task<IPInfoResponseDTO> GetIPInfoAsync(CancellationToken cancellationToken)
        {

            try
            {
                return await GetCmdAsync(async (cmdBuilder, soc, cancellationToken) =>
                {


                    var response = new IPInfoResponseDTO();
                    var reply = cmdBuilder.GetIPInfo();
                    await soc.SendAsync(reply, SocketFlags.None, cancellationToken);
                    var in_buffer = new byte[1024];

                    int bytesReceived = await soc.ReceiveAsync(in_buffer, SocketFlags.None, cancellationToken);

                    int bytesLength = bytesReceived - 11;
                    if (bytesLength < 0)
                    {
                        throw new SerialProtocolException($"Invalid Response, expecting atleast 11 bytes got {bytesReceived} in '{nameof(GetIPInfoAsync)}'", null);
                    }

                    var stringResponse = Encoding.ASCII.GetString(in_buffer, 10, bytesLength);
                    var tokens = stringResponse.Split(';').Select(x => x.Trim()).ToArray();

                    if (tokens.Length < 8)
                    {
                        throw new SerialProtocolException($"Invalid Response, expecting atleast 8 tokens got {tokens.Length} in '{stringResponse}'", null);
                    }

                    // ROTSwitchAddress is set only when token 0 parses as an int; otherwise it
                    // keeps the DTO's default.
                    if (int.TryParse(tokens[0], out var rotSwitchAddress))
                    {
                        response = response with { ROTSwitchAddress = rotSwitchAddress };
                    }
                    // Colons are stripped, so six colon-separated pairs become twelve hex
                    // characters.
                    response = response with { PhysicalAddress = tokens[1].Replace(":", string.Empty) };
                    response = response with { IPAddress = tokens[2] };
                    response = response with { SubnetMask = tokens[3] };
                    response = response with { DHCPStatus = tokens[4] };
                    response = response with { DHCPServerIPAddress = tokens[5] };
                    response = response with { LinkStatus = tokens[6] };
                    response = response with { GatewayIPAddress = tokens[7] };

                    return response;
                }, cancellationToken);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, $"Error getting device IP");
                throw;
            }
        }

        /// <summary>
        /// A reply of exactly 11 bytes, framing with no text, means success. A longer reply is
        /// decoded like the other text replies and returned as a failure carrying that text, while
        /// 0 to 10 bytes throw.
        /// </summary>
        public async Task<RunProgramResponseDTO> RunProgramAsync(string commandline, CancellationToken cancellationToken)
        {
            try
            {
                return await GetCmdAsync(async (cmdBuilder, soc, a) =>
                {
                    var reply = cmdBuilder.RunProgram(commandline);
                    await soc.SendAsync(reply, SocketFlags.None, cancellationToken);
                    var in_buffer = new byte[1024];
                    var bytesReceived = await soc.ReceiveAsync(in_buffer, SocketFlags.None, cancellationToken);

                    if (bytesReceived == 11)
                    {
                        return new RunProgramResponseDTO(true);
                    }
                    int bytesLength = bytesReceived - 11;
                    if (bytesLength < 0)
                    {
                        throw new SerialProtocolException($"Invalid Response, expecting atleast 11 bytes got {bytesReceived} in '{nameof(RunProgramAsync)}'", null);
                    }

                    var stringResponse = Encoding.ASCII.GetString(in_buffer, 10, bytesLength);


                    return new RunProgramResponseDTO(false, stringResponse);
                }, cancellationToken);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, $"Error running program on target elite");
                throw;
            }

        }

        /// <summary>
        /// Failure, including the device not reporting completion within the polling limit, is
        /// logged and rethrown, so the returned DTO is always built with true.
        /// </summary>
        public async Task<UnzipFileResponseDTO> UnzipFileAsync(string remoteFileName, string destination, bool restoreDirectories, CancellationToken cancellationToken)
        {
            try
            {
                // Only the send happens on this socket; success is reported once completion
                // polling sees the device finish.
                return await GetCmdWithCompletionAsync(async (cmdbuilder, soc, a) =>
                {
                    var reply = cmdbuilder.UnzipFile(remoteFileName, destination, restoreDirectories);
                    await soc.SendAsync(reply, SocketFlags.None, cancellationToken);

                    return new UnzipFileResponseDTO(true);
                }, cancellationToken);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, $"Error decompressing file on target elite");
                throw;
            }
        }

        /// <summary>
        /// Sends each (text, line id) pair over one connection in lock step. Every command the
        /// builder produces for a line must be sent in full and acknowledged before the next one
        /// goes out, and the first failure ends the whole batch with an exception that is logged
        /// and rethrown.
        /// </summary>
        public async Task SendLiveDataLinesAsync((string, byte)[] linesAndData, CancellationToken cancellationToken)
        {
            try
            {
                // Registers, process-wide, the code-page encodings that .NET Core does not provide
                // by default, before any command is built.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                await GetCmdAsync(async (cmdBuilder, soc, a) =>
                {

                    foreach (var data in linesAndData)
                    {
                        var lineText = data.Item1;
                        var lineId = data.Item2;

                        // One line can yield several commands, and ToArray materializes them
                        // before any is sent.
                        var cmds = (cmdBuilder.LiveData(lineId, lineText)).ToArray();
                        foreach (var cmd in cmds)
                        {
                            int bytesToSend = await soc.SendAsync(cmd, SocketFlags.None, cancellationToken);

                            if (bytesToSend != cmd.Length)
                            {
                                throw new SerialProtocolException($"Failed to send all data, expected {cmd.Length} got {bytesToSend}", null);
                            }

                            // The 5-second acknowledgement timeout uses its own token, which is
                            // not linked with the caller's token.
                            using var timeoutCts = new CancellationTokenSource(5000);

                            try
                            {

                                // The acknowledgement's hex form is compared with DEADBEEF, whose
                                // 12 hex digits cover the first 6 bytes, so a read shorter than 6
                                // bytes fails the StartsWith check.
                                var in_buffer = new byte[12];
                                var byteCount = await soc.ReceiveAsync(in_buffer, SocketFlags.None, timeoutCts.Token);
                                var hexIn = Convert.ToHexString(in_buffer, 0, byteCount);

                                if (!hexIn.StartsWith(DEADBEEF))
                                {
                                    throw new SerialProtocolException("Failed to get response from ElitePI with " + DEADBEEF + ", got " + hexIn, null);
                                }

                            }
                            catch (TaskCanceledException)
                            {

                                // A TaskCanceledException from the receive is reported as a
                                // missing acknowledgement.
                                throw new SerialProtocolException("Failed to get response from ElitePI", null);
                            }

                        }
                    }
                    // The bool only satisfies GetCmdAsync's generic result and is discarded.
                    return true;
                }, cancellationToken);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, $"Error sending live data");
                throw;
            }
        }
    }
}
