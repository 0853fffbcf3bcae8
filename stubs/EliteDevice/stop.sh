#!/usr/bin/env bash
# Stops the stand-in display device that start.sh started (its sshd, its sessions and "EliteDevice serve").
state=/run/elite-device
for pidfile in "$state/sshd.pid" "$state/device.pid"; do
    if [ -f "$pidfile" ]; then
        pkill -P "$(cat "$pidfile")" 2>/dev/null
        kill "$(cat "$pidfile")" 2>/dev/null
        rm -f "$pidfile"
    fi
done
exit 0
