# GetTimeZone.ps1: reads (-Get) or sets (-Set '<Windows zone id>') the display PC's time zone.
param([switch]$Get, [string]$Set)
try {
    if ($Set) { Set-TimeZone -Id $Set }
    $zone = Get-TimeZone
    $now = Get-Date
    @{
        Success  = $true
        Payload  = $zone.Id
        When     = $now.ToString("s")
        TimeZone = @{ Id = $zone.Id; DisplayName = $zone.DisplayName; UTCOffSetSeconds = [int]$zone.GetUtcOffset($now).TotalSeconds }
    } | ConvertTo-Json -Compress -Depth 4
}
catch {
    @{ Success = $false; Error = @{ Code = 1; Message = $_.Exception.Message } } | ConvertTo-Json -Compress
}
