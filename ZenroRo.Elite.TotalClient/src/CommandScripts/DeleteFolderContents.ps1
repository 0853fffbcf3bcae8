# DeleteFolderContents.ps1: empties a folder of the display software, keeping the folder itself.
param([string]$path)
try {
    Get-ChildItem -LiteralPath $path -Force | Remove-Item -Recurse -Force
    @{ Success = $true } | ConvertTo-Json -Compress
}
catch {
    @{ Success = $false; Error = @{ Code = 1; Message = $_.Exception.Message } } | ConvertTo-Json -Compress
}
