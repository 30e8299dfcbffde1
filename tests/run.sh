#!/usr/bin/env bash
# Builds the launcher, then lays out installs in temporary folders, runs the launcher under Mono
# and checks its exit code and what the stand-in core or the message box printed.
set -u
cd "$(dirname "$0")/.."
dotnet build -nologo -v q Launcher.csproj >/dev/null || { echo "build failed"; exit 1; }
CORE=ExactCut-core.exe
pass=0
fail=0
work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT

check() # name, got, expected
{
    if [ "$2" = "$3" ]; then
        pass=$((pass + 1))
    else
        fail=$((fail + 1))
        printf 'FAIL %s\n  expected: %s\n  got:      %s\n' "$1" "$3" "$2"
    fi
}

# install NAME: a launcher beside an empty app/ folder; with VERSION...: a core in each folder.
install()
{
    d=$work/$1
    shift
    mkdir -p "$d/app"
    cp bin/Debug/net48/Launcher.exe bin/Debug/net48/libuser32.so "$d"
    for v in "$@"; do
        mkdir -p "$d/app/$v"
        cp stubs/core.sh "$d/app/$v/$CORE"
    done
}

launch()
{
    out=$(mono "$d/Launcher.exe" "some file.txt" x 2>"$d/err")
    rc=$?
    err=$(cat "$d/err")
}

# Start the version that app/current names, even when a higher one is there.
install current 1.2 1.10
printf ' 1.2\n' >"$d/app/current"
launch
check "current: core's output" "$out" "$(printf '%s\n' "$d/app/1.2" "some file.txt" x)"
check "current: exit code" "$rc" 2

# Fall back to the highest-ranked version folder with a core; refused names and folders
# without a core are passed over even when they would rank higher.
install highest 1.2 1.9.9 1.10 9a 100000 .9 9..1 99999.0.0.0.0.0.0.0.0.0.0
mkdir "$d/app/50"
for current in none empty 7.0; do
    case $current in
        none) rm -f "$d/app/current" ;;
        empty) : >"$d/app/current" ;;
        *) echo "$current" >"$d/app/current" ;;
    esac
    launch
    check "highest, current $current" "$rc $(head -n 1 <<<"$out")" "2 $d/app/1.10"
done

# A first segment of 9224 or more still ranks above lower ones.
install large 9223 9224
launch
check "highest, large first segment" "$rc $(head -n 1 <<<"$out")" "2 $d/app/9224"

# Report a broken install: no app/ folder, or none with a core under a valid name.
install broken
rmdir "$d/app"
launch
check "no app folder: exit code" "$rc" 3
check "no app folder: message" "$(grep -om 1 -F "$d/app/<verzia>/$CORE" <<<"$err")" "$d/app/<verzia>/$CORE"
install unusable x1 1..0
mkdir "$d/app/1.0"
launch
check "no usable folder: exit code" "$rc" 3

# Report a failed start: the core is there but cannot be started.
install failed 1.0
chmod -x "$d/app/1.0/$CORE"
launch
check "failed start: exit code" "$rc" 4
check "failed start: message" "$(grep -om 1 -F "$d/app/1.0/$CORE" <<<"$err")" "$d/app/1.0/$CORE"

echo "$pass passed, $fail failed"
[ "$fail" -eq 0 ]
