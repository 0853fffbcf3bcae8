#!/usr/bin/env bash
# Starts the stand-in display device: Debian's OpenSSH server on ELITE_DEVICE_ADDRESS:ELITE_DEVICE_PORT
# (user DefaultUser, the project's key, TCP forwarding, SFTP in the device folder), with the
# EliteDevice program as its login shell, and "EliteDevice serve" (port 9700, MNDP, restarts).
# Needs root. Settings (environment, with these defaults) are the same for the tests.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
export ELITE_DEVICE_ADDRESS="${ELITE_DEVICE_ADDRESS:-127.0.0.1}"
export ELITE_DEVICE_PORT="${ELITE_DEVICE_PORT:-5120}"
export ELITE_DEVICE_ROOT="${ELITE_DEVICE_ROOT:-/srv/elite-device}"
export ELITE_DEVICE_MNDP_TARGET="${ELITE_DEVICE_MNDP_TARGET:-127.0.0.1}"
state=/run/elite-device
export ELITE_DEVICE_SSHD_PID="$state/sshd.pid"

bash "$here/stop.sh" >/dev/null 2>&1 || true

if [ ! -x /usr/sbin/sshd ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq openssh-server
fi

# The program, where the device user can run it.
dotnet build "$here/EliteDevice.csproj" -v q -nologo
rm -rf /opt/elite-device && mkdir -p /opt/elite-device
cp -r "$here"/bin/Debug/net10.0/. /opt/elite-device/
cat > /usr/local/bin/elite-device-shell <<SHELL
#!/bin/sh
export ELITE_DEVICE_ROOT="$ELITE_DEVICE_ROOT" DOTNET_CLI_TELEMETRY_OPTOUT=1
exec /usr/bin/dotnet /opt/elite-device/EliteDevice.dll shell "\$@"
SHELL
chmod 755 /usr/local/bin/elite-device-shell

# The device user and its folder: C:\Elite\ is ELITE_DEVICE_ROOT, the slots are /current1 and /current2.
id DefaultUser >/dev/null 2>&1 || useradd --no-create-home --home-dir "$ELITE_DEVICE_ROOT" --shell /usr/local/bin/elite-device-shell DefaultUser
usermod -p '*' -d "$ELITE_DEVICE_ROOT" -s /usr/local/bin/elite-device-shell DefaultUser
mkdir -p "$ELITE_DEVICE_ROOT/temp" /current1 /current2
for slot in current1 current2; do ln -sfn "/$slot" "$ELITE_DEVICE_ROOT/$slot"; done
[ -f "$ELITE_DEVICE_ROOT/ElitePI.ini" ] || printf '[Startup]\r\nParamConfigFileName=C:\\Elite\\current1\\show.clt\r\n' > "$ELITE_DEVICE_ROOT/ElitePI.ini"
chown -R DefaultUser "$ELITE_DEVICE_ROOT" /current1 /current2

mkdir -p "$state" /run/sshd
[ -f "$state/ssh_host_ed25519_key" ] || ssh-keygen -q -t ed25519 -N "" -f "$state/ssh_host_ed25519_key"
install -m 644 "$here/DefaultUser.openssh.pem.pub" "$state/authorized_keys"
cat > "$state/sshd_config" <<CONFIG
ListenAddress $ELITE_DEVICE_ADDRESS:$ELITE_DEVICE_PORT
HostKey $state/ssh_host_ed25519_key
PidFile $state/sshd.pid
AuthorizedKeysFile $state/authorized_keys
StrictModes no
UsePAM no
PasswordAuthentication no
KbdInteractiveAuthentication no
AllowUsers DefaultUser
AllowTcpForwarding local
PermitOpen 127.0.0.1:9700
MaxStartups 100
PrintMotd no
Subsystem sftp internal-sftp
CONFIG
/usr/sbin/sshd -f "$state/sshd_config"

nohup /usr/bin/dotnet /opt/elite-device/EliteDevice.dll serve > "$state/device.log" 2>&1 &
echo $! > "$state/device.pid"

for _ in $(seq 1 50); do
    if (exec 3<>"/dev/tcp/$ELITE_DEVICE_ADDRESS/$ELITE_DEVICE_PORT") 2>/dev/null && (exec 3<>/dev/tcp/127.0.0.1/9700) 2>/dev/null; then
        echo "stand-in display device up on $ELITE_DEVICE_ADDRESS:$ELITE_DEVICE_PORT"
        exit 0
    fi
    sleep 0.2
done
echo "stand-in display device did not start; see $state/device.log" >&2
exit 1
