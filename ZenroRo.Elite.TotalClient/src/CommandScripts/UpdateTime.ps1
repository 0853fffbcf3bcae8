# UpdateTime.ps1: sets the display PC's clock to the local time given as text ("MMMM dd, yyyy hh:mm:ss tt").
param([string]$dateTime)
try {
    $when = Set-Date -Date ([DateTime]::Parse($dateTime, [Globalization.CultureInfo]::InvariantCulture))
    @{ Success = $true; When = $when.ToString("s") } | ConvertTo-Json -Compress
}
catch {
    @{ Success = $false; Error = @{ Code = 1; Message = $_.Exception.Message } } | ConvertTo-Json -Compress
}
