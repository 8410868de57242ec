#!/bin/bash
# Builds the program and the daemon stand-in, then runs the real exe from its own folder, as a
# user does, against the daemon on 127.0.0.1:10000 (the shipped cssConfiguration.cfg).
cd "$(dirname "$0")/.." || exit 1
dotnet build src/CSSConsoleTester.csproj -nologo -v q || exit 1
dotnet build stubs/CSSDaemon/CSSDaemon.csproj -nologo -v q || exit 1
DAEMON=$PWD/stubs/CSSDaemon/bin/Debug/net48/CSSDaemon.exe
OUT=$(mktemp -d)
cd src/bin/Debug/net48 || exit 1
rm -rf 'C:\LogDir\ConsoleTester\'*   # result files of earlier runs, and their folder
pass=0
fail=0
pids=()      # the runs that end by themselves
servers=()   # the daemon and the receiver, ended at exit
trap 'kill "${servers[@]}" 2>/dev/null' EXIT

check() { # name, then a command line that succeeds when the check passes
	if eval "$2"; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAIL: $1"; fi
}

run() { # log name, then the arguments of the exe; runs it in the background
	timeout 120 mono CSSConsoleTester.exe "${@:2}" </dev/null >"$OUT/$1.log" 2>&1 &
	pids+=($!)
}

sender() { # config name, senderType, conditionType, upto, msgType, msg, subject
	cat >"$OUT/$1.xml" <<EOF
<config>
	<application name="App" />
	<tester mode="TRACE" testerType="SENDER" senderType="$2" timeOut="1000" subject="$7" />
	<condition conditionType="$3" interval="100" upto="$4" />
	<message msgType="$5" msg="$6" />
</config>
EOF
	run "$1" "SENDER,$OUT/$1.xml,3,7,EQ"
}

wait_for() { # text, log name: waits up to 20 s for the text to appear in the log
	for _ in $(seq 100); do grep -qF "$1" "$OUT/$2.log" && return; sleep 0.2; done
}

# Error paths while no daemon runs and cssConfiguration.cfg is hidden, then the start with no
# arguments.
mv cssConfiguration.cfg cssConfiguration.cfg.hidden
sender missing_file SEND COUNT 1 FILE Missing.txt EQ07
run missing_config SENDER,/nonexistent/Sender.xml,3,7,EQ
run two_arguments SENDER,Sender.xml,3,7,EQ extra
run no_daemon RECEIVER,Receiver.xml,3,7,EQ
wait "${pids[@]}"
mv cssConfiguration.cfg.hidden cssConfiguration.cfg
check "error paths" 'grep -q "The configuration file does not exist." $OUT/missing_config.log &&
	grep -q "The CSS configuration file cannot be loaded" $OUT/no_daemon.log &&
	grep -q "Parameter is incorrect" $OUT/two_arguments.log &&
	grep -q "The message file does not exist." $OUT/missing_file.log &&
	grep -q "Cannot connect to the daemon" $OUT/no_daemon.log && ! grep -q "Receiver is Starting." $OUT/no_daemon.log'
timeout 60 mono CSSConsoleTester.exe </dev/null >"$OUT/no_arguments.log" 2>&1
rc=$?
check "no arguments" '[ $rc != 124 ] && grep -q "Sender is Starting" $OUT/no_arguments.log'

mono "$DAEMON" >"$OUT/daemon.log" 2>&1 &
servers+=($!)
wait_for listening daemon
run receiver RECEIVER,Receiver.xml,3,7,EQ
servers+=($!)
wait_for "Receiver is Starting." receiver
pids=()
sender count SEND COUNT 3 TEXT "hello [TID] [TIME]" EQ07
sender file SEND COUNT 1 FILE Message.txt EQ07
sender sendwait SENDWAIT COUNT 1 TEXT "wait [TID]" EQ07
sender timeout SENDWAIT COUNT 1 TEXT "nobody" EQ98
sender duration SEND DURATION 0 TEXT "duration [TID]" EQ07
wait "${pids[@]}"

TIME='[0-9]{4}-[0-9]{2}-[0-9]{2} [0-9]{2}:[0-9]{2}:[0-9]{2}\.[0-9]{3}'
check "COUNT with a TEXT message" '[ "$(grep -oE "Received: hello [0-9]+ $TIME\$" $OUT/receiver.log | cut -d" " -f3 | xargs)" = "1 2 3" ] &&
	head -1 "C:\LogDir\ConsoleTester\\"*_App_3_EQ07_3.txt | grep -qx "DATE TIME,START TIME,END TIME,DURATION(MIN),APP,EQP,TOTAL,SEND" &&
	tail -1 "C:\LogDir\ConsoleTester\\"*_App_3_EQ07_3.txt | grep -qE "^$TIME,$TIME,$TIME,[0-9.]+,App,EQ07,3\$"'
check "FILE message" 'grep -qF "<eqpid>EQ07</eqpid>" $OUT/receiver.log'
check "SENDWAIT" 'grep -q "Reply: EQ07 Reply." $OUT/receiver.log && ! grep -q TIMEOUT $OUT/sendwait.log &&
	grep -q TIMEOUT $OUT/timeout.log'
check "DURATION upto 0" 'grep -q "Received: duration 1" $OUT/receiver.log && ! grep -q "Received: duration 2" $OUT/receiver.log'

echo "$pass passed, $fail failed"
[ "$fail" = 0 ]
