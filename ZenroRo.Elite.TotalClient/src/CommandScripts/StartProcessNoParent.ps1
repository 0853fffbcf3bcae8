# StartProcessNoParent.ps1: starts a program through WMI, so that it outlives this SSH session, after DelayMS.
param([string]$ProcessPath, [string]$WorkingDirectory, [string]$ArgumentList = "", [string]$WindowStyle = "Normal", [int]$DelayMS = 0)
try {
    Start-Sleep -Milliseconds $DelayMS
    $startup = New-CimInstance -ClassName Win32_ProcessStartup -ClientOnly -Property @{ ShowWindow = [uint16]$(if ($WindowStyle -eq "Hidden") { 0 } else { 1 }) }
    $result = Invoke-CimMethod -ClassName Win32_Process -MethodName Create -Arguments @{
        CommandLine = "`"$ProcessPath`" $ArgumentList"; CurrentDirectory = $WorkingDirectory; ProcessStartupInformation = $startup }
    if ($result.ReturnValue -ne 0) { throw "Win32_Process.Create returned $($result.ReturnValue)" }
    @{ Success = $true } | ConvertTo-Json -Compress
}
catch {
    @{ Success = $false; Error = @{ Code = 1; Message = $_.Exception.Message } } | ConvertTo-Json -Compress
}
