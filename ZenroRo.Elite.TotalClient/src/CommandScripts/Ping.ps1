# Ping.ps1: tells that the display PC answers, with its local time and time zone.
$zone = Get-TimeZone
$now = Get-Date
@{
    Success  = $true
    When     = $now.ToString("s")
    TimeZone = @{ Id = $zone.Id; DisplayName = $zone.DisplayName; UTCOffSetSeconds = [int]$zone.GetUtcOffset($now).TotalSeconds }
} | ConvertTo-Json -Compress -Depth 4
