/*
 * Builds paths on a remote device from the executable path the device reports through an SSH
 * client context. The device's current parameters are fetched once, on first use, and every later
 * caller awaits that same task. The base directory, which is the executable's folder with its
 * trailing backslash, feeds the working directory, result file, converted and command paths, while
 * temp paths are built locally without any remote call.
 */
using Polly;
using Polly.Retry;
using ZenroRo.Network.SSHHelper.ZenroRo.Network.SSHHelper.Elite;
using ZenroRo.Network.SSHHelper.ZenroRo.Network.SSHHelper.Elite2;
namespace ZenroRo.Network.SSHHelper;

public class EliteRemotePathProvider : IEliteRemotePathProvider
{
    private readonly ISSHClientContext sshclient;
    private readonly Lazy<Task<string?>> BASE_REMOTE_PATH_TASK;
    private readonly Lazy<Task<GetCurrentParamsResponseDTO?>> DTO_TASK;

    public EliteRemotePathProvider(ISSHClientContext iSSHClient,CancellationToken cancellationToken)
    {
        sshclient = iSSHClient;
        DTO_TASK = new Lazy<Task<GetCurrentParamsResponseDTO?>>(async () =>
        {
            var eliteCommands = await sshclient.GetElitePiCommandsAsync();

            // Only SerialProtocolException is retried, up to four times after the first try, with
            // jittered delays that roughly double from about three seconds.
            var retryOptions = new RetryStrategyOptions
            {
                ShouldHandle = new PredicateBuilder().Handle<SerialProtocolException>(),
                BackoffType = DelayBackoffType.Exponential,
                UseJitter = true,
                MaxRetryAttempts = 4,
                Delay = TimeSpan.FromSeconds(3)
            };

            // Retry is added first, so it wraps the timeout: the 30 seconds apply to each attempt,
            // and a timeout is not retried.
            return await new ResiliencePipelineBuilder()
                .AddRetry(retryOptions)
                .AddTimeout(TimeSpan.FromSeconds(30))
                .Build()
                .ExecuteAsync(async (token) =>
            {
                return await eliteCommands.GetCurrentParams(token);
            }); 
        }
        
        );


        BASE_REMOTE_PATH_TASK = new Lazy<Task<string?>>(
            async () =>
            {
                var b = await DTO_TASK.Value;
                ArgumentNullException.ThrowIfNull(b);
                ArgumentNullException.ThrowIfNull(b.ExecutablePath);
                // "C:\app\elite.exe" gives index 6, so the slice keeps "C:\app\"; with no
                // backslash the index is -1 and the result is empty.
                int index = b.ExecutablePath.LastIndexOf('\\');
                return b.ExecutablePath[..(index+1)];
            });
    }

    public async Task<string?> GetWorkingDirectoryAsync()
    {
        var p= await BASE_REMOTE_PATH_TASK.Value;

        // Drops the trailing backslash, so "C:\app\" becomes "C:\app"; an empty base path makes
        // this slice throw.
        return p[..^1];
    }

    public EliteRemotePath GetTempPath(string extension="tmp")
    {
        // A new GUID makes each path unique, e.g. ".\temp\<guid>.tmp".
        return new EliteRemotePath($@".\temp\{Guid.NewGuid()}.{extension}");
    }

    public async Task<string> GetResultJSONPathAsync()
    {
        // The file beside the base path, e.g. "C:\app\eepresult.json"; joined as text, since the
        // host's Path.GetFullPath does not know the device's Windows paths off Windows.
        return await BASE_REMOTE_PATH_TASK.Value + "eepresult.json";
    }

    public async Task<string?> ConvertToWindowsPathAsync(string? folder)
    {
        // Plain concatenation: "C:\app\" and "data" give "C:\app\data"; a null folder yields just
        // the base path.
        return (await BASE_REMOTE_PATH_TASK.Value) + folder;
    }

    public async Task<string> GetCommandPathAsync(EliteRemotePath x)
    {
       
        // Path.Combine keeps the dot segment, giving "C:\app\.\temp\a.tmp" on Windows.
        return Path.Combine(await BASE_REMOTE_PATH_TASK.Value, x.RelativeDOSpath);
    }

    public async Task<string?> GetExeFileNameAsync()
    {
        var dto = await DTO_TASK.Value;
        ArgumentNullException.ThrowIfNull(dto);
        ArgumentNullException.ThrowIfNull(dto.ExecutablePath);
        // "C:\app\elite.exe" gives "elite.exe"; a path with no backslash comes back whole.
        return dto.ExecutablePath.Split(@"\").Last();
    }

    public async Task<string?> GetIniFileNameAsync()
    {
        var dto = await DTO_TASK.Value;
        ArgumentNullException.ThrowIfNull(dto);
        ArgumentNullException.ThrowIfNull(dto.ExecutablePath);
        // "C:\app\elite.exe" gives "elite.ini".
        return Path.GetFileNameWithoutExtension(dto.ExecutablePath.Split(@"\").Last())+".ini";
    }

    public EliteRemotePath GetTempFilePath(string fileName)
    {
        // Unlike GetTempPath, the name is used as given, so equal names give the same remote file.
        return new EliteRemotePath(@".\temp\"+fileName);
    }
}
