#!/usr/bin/env python3
# Stand-in for a SEGGER J-Link probe's RTT telnet port (no probe can be had here): a TCP server
# on 127.0.0.1 that reads the "$$SEGGER_TELNET_ConfigStr=..." line a client sends, then streams
# lines - those of a file, or generated ones - until the client leaves.
# Usage: rtt-server.py [port] [file]
import socket, sys, threading, time

def serve(conn, lines):
    with conn:
        config = b""
        while not config.endswith(b"\n"):
            chunk = conn.recv(1)
            if not chunk:
                return
            config += chunk
        print("client config:", config.decode().strip(), flush=True)
        n = 0
        try:
            while True:
                n += 1
                line = lines[(n - 1) % len(lines)] if lines else "RTT channel line %d" % n
                conn.sendall((line + "\n").encode())
                time.sleep(0.3)
        except OSError:
            pass

def main():
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 19021
    lines = open(sys.argv[2]).read().splitlines() if len(sys.argv) > 2 else []
    server = socket.socket()
    server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    server.bind(("127.0.0.1", port))
    server.listen()
    print("RTT stand-in listening on 127.0.0.1:%d" % port, flush=True)
    while True:
        conn, _ = server.accept()
        threading.Thread(target=serve, args=(conn, lines), daemon=True).start()

main()
