#!/usr/bin/env bash
# Builds the updater, then runs it under Mono in a fresh folder a case and checks what it did.
set -u
root=$(cd "$(dirname "$0")/.." && pwd)
dotnet build -c Release "$root/DTALauncherUpdater.csproj" >/dev/null || { echo "build failed"; exit 1; }
export MONO_IOMAP=all
passed=0 failed=0 pids=() dirs=()
trap 'kill "${pids[@]}" 2>/dev/null; rm -rf "${dirs[@]}"' EXIT

fresh() { dir=$(mktemp -d); dirs+=("$dir"); cp "$root/bin/Release/net48/DTALauncherUpdater.exe" "$dir"; }
update() { cp "$root/stubs/launcher.sh" "$dir/Launcher.exe_u"; }
run() { out=$(cd "$dir" && echo | mono DTALauncherUpdater.exe 2>&1); rc=$?; }
# A copy of sleep, so that the updater sees a running process of that name.
start() { cp /bin/sleep "$dir/$1"; "$dir/$1" 60 & pid=$!; pids+=("$pid"); }
# 137 when the updater killed it (SIGKILL), 143 when it was still running for this SIGTERM.
stop() { kill "$pid" 2>/dev/null; wait "$pid" 2>/dev/null; }
result() {
    if [ "$2" = 0 ]; then passed=$((passed + 1))
    else failed=$((failed + 1)); printf 'FAIL: %s\n%s\n' "$1" "$out"; fi
}

fresh; update; echo old > "$dir/Launcher.exe"; echo status > "$dir/cncnetstatus"
out=$(cd / && echo | mono "$dir/DTALauncherUpdater.exe" -iamadeveloper 2>&1); rc=$?
[ $rc = 0 ] && cmp -s "$root/stubs/launcher.sh" "$dir/DTA_Launcher.exe" && [ ! -e "$dir/Launcher.exe" ] \
    && [ ! -e "$dir/Launcher.exe_u" ] && [ ! -e "$dir/cncnetstatus" ] \
    && [[ $out == *"started with arguments: -iamadeveloper"* ]]
result update $?

fresh; update; echo old > "$dir/DTA_Launcher.exe"; start DTA_Launcher
run; stop
[ $? = 137 ] && [[ $out == *"Launcher terminated, proceeding.."*"Updating launcher.."* ]] \
    && cmp -s "$root/stubs/launcher.sh" "$dir/DTA_Launcher.exe"
result close $?

fresh
run
[[ $out == *"No updated launcher found."* ]] && [ "$(ls "$dir")" = DTALauncherUpdater.exe ]
result "no update" $?

fresh; update; mkdir "$dir/DTA_Launcher.exe"
run
[[ $out == *"An error occured during the Launcher Updater"*"Returned error was: "* ]] && [ -e "$dir/Launcher.exe_u" ]
result error $?

fresh; update; echo old > "$dir/Launcher.exe"; start Launcher
run; stop
[ $? = 143 ] && [[ $out == *"Failed to terminate launcher! Proceeding update.."* ]] \
    && [ $rc = 0 ] && [ -e "$dir/DTA_Launcher.exe" ] && [ ! -e "$dir/Launcher.exe_u" ]
result "unreadable launcher" $?

echo "$passed passed, $failed failed"
[ $failed = 0 ]
