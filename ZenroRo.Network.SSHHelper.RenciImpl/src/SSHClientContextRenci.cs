/*
 * Wraps a Renci SshClient to run commands on a remote Windows host and hands out the helper
 * objects tied to the live connection. ReConnectAsync is the central path, and InitializeAsync
 * simply delegates to it. It tears down the old forwarded ports, file manager and client, connects
 * a new client under a Polly retry pipeline, then builds the path provider, a loopback port
 * forward, the command object and the file manager. The accessors check the connection and read
 * the fields set by the last successful reconnect. PowerShell scripts are sent inline as Base64
 * when short enough; otherwise they are uploaded as a temporary file, run and deleted.
 */
using ZenroRo.Network.SSHHelper.ZenroRo.Network.SSHHelper.Elite2;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.Retry;
using Renci.SshNet;
using System.Net;
using System.Text;

namespace ZenroRo.Network.SSHHelper.RenciImpl
{

    /// <summary>
    /// Implementation of <see cref="ISSHClientContext"/> using Renci to manage the connection and command execution.
    /// </summary>
    public class SSHClientContextRenci : ISSHClientContext
    {
        /// <summary>
        /// Port that the forwarded tunnel targets on the remote host's loopback address.
        /// </summary>
        private const int PortSerialSupport = 9700;
        private readonly ILoggerFactory loggerFactory;
        private readonly ILogger<SSHClientContextRenci> logger;
        private bool disposedValue;
        private IEliteRemotePathProvider? eliteRemotePathProvider;
        /// <summary>
        /// Retry settings applied only to the connect attempt in ReConnectAsync.
        /// </summary>
        private readonly RetryStrategyOptions optionsComplexSystemNotSupportedException;

        /// <summary>
        /// Throws NetworkException when disconnected, and ArgumentNullException when no reconnect
        /// has finished; otherwise returns the cached, already completed task.
        /// </summary>
        public Task<IElitePiCommands> GetElitePiCommandsAsync()
        {
            ThrowIfNotConnected(nameof(GetElitePiCommandsAsync));
            ArgumentNullException.ThrowIfNull(_lazyElitePiCommands, nameof(_lazyElitePiCommands));
            return _lazyElitePiCommands.Value;
        }

        public required ConnectionInfo ConnectionInfo { get; init; }

        internal async Task InitializeAsync(CancellationToken cancellationToken)
        {
            await ReConnectAsync(cancellationToken);
        }

        public async Task<bool> ReConnectAsync(CancellationToken cancellationToken)
        {
            try
            {
                // Cleared first so that a reconnect failing partway leaves callers with an
                // exception rather than commands bound to the old tunnel.
                _lazyElitePiCommands = null; //Reset Pipelines!
                var pipeline = new ResiliencePipelineBuilder().AddRetry(optionsComplexSystemNotSupportedException).Build();

                // On the first call sshclient is null, so the loop runs over an empty collection;
                // later calls release the old client's ports before it is disconnected.
                foreach (var c in sshclient?.ForwardedPorts ?? [])
                {
                    c.Stop();
                    c.Dispose();
                }
                FileManager?.Dispose();
                FileManager = null;
                sshclient?.Disconnect();
                sshclient?.Dispose();
                // A fresh client is needed because the previous one has just been disposed.
                sshclient = new SshClient(ConnectionInfo);
                // Each connect attempt is repeated according to the retry options, and the
                // caller's token flows into every attempt.
                await pipeline.ExecuteAsync(async token => await sshclient.ConnectAsync(token), cancellationToken);
                eliteRemotePathProvider = new EliteRemotePathProvider(this, cancellationToken);

                // The port is added and started only after the connection succeeds, since
                // forwarding runs over the open session.
                ForwardedPortLocal localport = new(IPAddress.Loopback.ToString(), IPAddress.Loopback.ToString(), PortSerialSupport);
                sshclient.AddForwardedPort(localport);
                localport.Start();
                var tmp2 = new ForwardedPortLocalRenci(localport);

                var tmp3 = new ElitePiCommands(loggerFactory.CreateLogger<ElitePiCommands>(), tmp2);

                // The file manager is initialized before it is published to the field, so
                // GetFileManagerAsync never returns an uninitialized instance.
                var tmp = new FileManagerCRenci(this, loggerFactory.CreateLogger<FileManagerCRenci>());
                await tmp.InitializeAsync(cancellationToken);
                FileManager = tmp;


                // The Lazy wraps a completed task, so every caller gets the same command object
                // until the next reconnect.
                _lazyElitePiCommands = new Lazy<Task<IElitePiCommands>>(() => Task.FromResult((IElitePiCommands)tmp3));
                return sshclient.IsConnected;
            }
            catch (Exception e)
            {
                // Logs host and port at debug level and rethrows; fields reset earlier stay null.
                logger.LogDebug(e, $"{ConnectionInfo.Host} {ConnectionInfo.Port} {nameof(ReConnectAsync)}");
                throw;
            }
        }

        private Lazy<Task<IElitePiCommands>>? _lazyElitePiCommands;

        private SshClient? sshclient;
        private FileManagerCRenci? FileManager;

        public Task<bool> IsConnectedAsync()
        {
            // Reports false when no client exists yet or after Dispose has cleared it.
            return Task.FromResult(sshclient?.IsConnected ?? false);
        }

        [Obsolete("For Testing Only")]
        public SshClient GetSshClientForTesting()
        {
            logger.LogWarning(nameof(GetSshClientForTesting)); //Only for testing!
            return sshclient!;
        }

        public SSHClientContextRenci(ILoggerFactory loggerFactory, RetryStrategyOptions retryStrategyOptions)
        {
            ArgumentNullException.ThrowIfNull(loggerFactory, nameof(loggerFactory));
            this.loggerFactory = loggerFactory;
            logger = loggerFactory.CreateLogger<SSHClientContextRenci>();
            optionsComplexSystemNotSupportedException = retryStrategyOptions;
        }

        public Task<IFileManagerC> GetFileManagerAsync(CancellationToken cancellationToken = default)
        {

            ThrowIfNotConnected(nameof(GetFileManagerAsync));
            ArgumentNullException.ThrowIfNull(FileManager, nameof(FileManager));
            return Task.FromResult((IFileManagerC)FileManager);
        }

        /// <summary>
        /// Calling Dispose again does nothing because disposedValue is set. Each field is copied to
        /// a local and nulled before disposal, so other members see null rather than a disposed
        /// object.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    foreach (var c in sshclient?.ForwardedPorts ?? [])
                    {
                        c.Stop();
                        c.Dispose();
                    }

                    if (FileManager is not null)
                    {
                        var tmp = FileManager;
                        FileManager = null;
                        tmp?.Dispose();
                    }
                    if (sshclient is not null)
                    {
                        var tmp = sshclient;
                        sshclient = null;
                        tmp.Disconnect();
                        tmp.Dispose();
                    }
                }

                disposedValue = true;
            }
        }



        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A null client counts as disconnected: !null yields null, and ?? true makes the check
        /// throw.
        /// </summary>
        public void ThrowIfNotConnected(string nameof)
        {
            if (!sshclient?.IsConnected ?? true)
            {
                throw new NetworkException(
                                $"SSHClient is not connected. {ConnectionInfo.Host}:{ConnectionInfo.Port}",
                                ConnectionInfo.Host,
                                ConnectionInfo.Port.ToString(),
                                null);
            }
        }
        public async Task<ExecCommandResponse> ExecPowershellCommandAsync(string commandscript, CancellationToken cancellationToken)
        {
            //Execute powershell commands for Elite

            ThrowIfNotConnected(nameof(ExecPowershellCommandAsync));
            ArgumentNullException.ThrowIfNull(eliteRemotePathProvider, nameof(eliteRemotePathProvider));

            var psencodingString = EncodeBase64Unicode(commandscript);

            // The threshold is 8191 - 1191 = 7000 characters. A 2000-character script becomes 4000
            // UTF-16 bytes and 5336 Base64 characters, so it runs inline. A 3000-character script
            // becomes 6000 bytes and 8000 characters, so it takes the file route.
            if (psencodingString.Length < 8191 - 1191) //Normal Commands
            {
                return await ExecCommandAsync("PowerShell.exe -OutputFormat \"Text\" -EncodedCommand " + psencodingString, cancellationToken);
            }

            //Execute FTP File

            var ms = new MemoryStream(Encoding.ASCII.GetBytes(commandscript));

            var path = eliteRemotePathProvider.GetTempPath("ps1");
            var filemanager = await GetFileManagerAsync();
            await filemanager.CreateFileAsync(ms, path.FTPPath, cancellationToken);
            //Execute Commands
            var x = await eliteRemotePathProvider.GetCommandPathAsync(path);
            // ByPass lets the uploaded .ps1 run whatever execution policy the host has set.
            var response = await ExecCommandAsync("PowerShell.exe -OutputFormat \"Text\" -ExecutionPolicy ByPass -File \"" + x + '\"', cancellationToken);

            //Clean
            try
            {
                // Only an InvalidOperationException from the delete is recorded in the response;
                // other exception types propagate even though the command has already run.
                await filemanager.DeleteFileAsync(path.FTPPath, cancellationToken);
            }
            catch (InvalidOperationException e)
            {
                response.OtherExceptions.Add(new("DeleteFile", e));
            }

            return response;
        }


        /// <summary>
        /// PowerShell's -EncodedCommand expects Base64 of UTF-16LE bytes, which Encoding.Unicode
        /// produces.
        /// </summary>
        private static string EncodeBase64Unicode(string powershellcommand)
        {
            return Convert.ToBase64String(Encoding.Unicode.GetBytes(powershellcommand));
        }


        public async Task<ExecCommandResponse> ExecCommandAsync(string cmdtext, CancellationToken cancellationToken)
        {
            ThrowIfNotConnected(nameof(ExecCommandAsync));
            ArgumentNullException.ThrowIfNull(sshclient, nameof(sshclient));
            // The command text is sent as ASCII, and the command object is disposed once its exit
            // status and output have been read.
            using var cmd = sshclient.CreateCommand(cmdtext, Encoding.ASCII);

            await cmd.ExecuteAsync(cancellationToken);
            return new()
            {
                ExitStatus2024_1 = cmd.ExitStatus,
                Results = cmd.Result
            };
        }

        [Obsolete("Untested")]
        public async Task<ExecCommandResponse> ExecLargeCommandAsync(string cmdtext, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(sshclient, nameof(sshclient));
            ArgumentNullException.ThrowIfNull(eliteRemotePathProvider, nameof(eliteRemotePathProvider));


            var ms = new MemoryStream(Encoding.ASCII.GetBytes(cmdtext));

            // Unlike the PowerShell route, the command path is resolved before the file is
            // uploaded, and there is no connection check before running it.
            var path = eliteRemotePathProvider.GetTempPath("cmd");

            var commandpath = await eliteRemotePathProvider.GetCommandPathAsync(path);

            var filemanager = await GetFileManagerAsync();
            await filemanager.CreateFileAsync(ms, path.FTPPath, cancellationToken);

            ExecCommandResponse response;
            //Execute Commands
            using (var cmd = sshclient.CreateCommand(@$"cmd.exe /c ""{commandpath}""", Encoding.ASCII))
            {
                await cmd.ExecuteAsync(cancellationToken);

                response = new()
                {
                    ExitStatus2024_1 = cmd.ExitStatus,
                    Results = cmd.Result,

                };
            }

            // The delete is unguarded, so a failure here throws and discards the response even
            // though the command ran.
            await filemanager.DeleteFileAsync(path.FTPPath, cancellationToken);

            return response;
        }


        [Obsolete("For Unit Testing Only, No Production")]
        public T GetSSHClientForTestingOnly<T>() where T : class
        {
            // Throws when the client is null or is not of type T.
            return sshclient as T ?? throw new InvalidOperationException("Invalid Type");
        }

        public Task<IEliteRemotePathProvider> GetEliteRemotePathProviderAsync(CancellationToken cancellationToken)
        {
            // Set only once a reconnect has passed the connect step; there is no connection check
            // here.
            ArgumentNullException.ThrowIfNull(eliteRemotePathProvider, nameof(eliteRemotePathProvider));
            return Task.FromResult<IEliteRemotePathProvider>(eliteRemotePathProvider);
        }
    }


}
