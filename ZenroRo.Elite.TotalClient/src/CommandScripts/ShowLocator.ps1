# ShowLocator.ps1: shows Name in large type over the whole display for Duration seconds; Duration 0 clears it.
param([int]$Duration, [string]$Name)
Get-Process -Name powershell -ErrorAction SilentlyContinue | Where-Object { $_.Id -ne $PID -and $_.MainWindowTitle -eq "EliteLocator" } | Stop-Process -Force
if ($Duration -le 0) { return }
Add-Type -AssemblyName System.Windows.Forms, System.Drawing
$form = New-Object System.Windows.Forms.Form -Property @{ Text = "EliteLocator"; TopMost = $true; FormBorderStyle = "None"; WindowState = "Maximized"; BackColor = "Black" }
$label = New-Object System.Windows.Forms.Label -Property @{ Text = $Name; Dock = "Fill"; ForeColor = "Yellow"; TextAlign = "MiddleCenter"; Font = New-Object System.Drawing.Font("Arial", 96) }
$form.Controls.Add($label)
$timer = New-Object System.Windows.Forms.Timer -Property @{ Interval = $Duration * 1000 }
$timer.Add_Tick({ $form.Close() })
$timer.Start()
[void]$form.ShowDialog()
