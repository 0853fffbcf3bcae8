# GetScreenShot.ps1: captures the display PC's primary screen as a PNG, scaled to Width x Height unless FullScreen.
param([int]$Width = 1, [int]$Height = 1, [bool]$FullScreen = $true)
try {
    Add-Type -AssemblyName System.Windows.Forms, System.Drawing
    $bounds = [System.Windows.Forms.Screen]::PrimaryScreen.Bounds
    $image = New-Object System.Drawing.Bitmap $bounds.Width, $bounds.Height
    $graphics = [System.Drawing.Graphics]::FromImage($image)
    $graphics.CopyFromScreen($bounds.Location, [System.Drawing.Point]::Empty, $bounds.Size)
    $graphics.Dispose()
    if (-not $FullScreen) { $image = New-Object System.Drawing.Bitmap $image, $Width, $Height }
    $stream = New-Object System.IO.MemoryStream
    $image.Save($stream, [System.Drawing.Imaging.ImageFormat]::Png)
    @{
        Success = $true
        Payload = @{
            Screen       = @{ Width = $bounds.Width; Height = $bounds.Height }
            Zoomed       = @{ Width = $image.Width; Height = $image.Height }
            SourceBase64 = [Convert]::ToBase64String($stream.ToArray())
            ContentType  = "image/png"
        }
    } | ConvertTo-Json -Compress -Depth 4
}
catch {
    @{ Success = $false; Error = @{ Code = 1; Message = $_.Exception.Message } } | ConvertTo-Json -Compress
}
