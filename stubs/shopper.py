#!/usr/bin/env python3
"""Stand-in for the Shopper, the part of the product that asks the launcher for a session.

Sends one request (CONNECT <MAC>, CANCEL, ABOUT or DISCONNECT) to the launcher's UDP port
on this machine and, for CONNECT, prints the answer it gets (ACCEPT or DENY).
Usage: shopper.py PORT CONNECT 00:11:22:33:44:55 | shopper.py PORT CANCEL|ABOUT|DISCONNECT
"""
import socket
import sys

port, words = int(sys.argv[1]), sys.argv[2:]
with socket.socket(socket.AF_INET, socket.SOCK_DGRAM) as s:
    s.sendto(" ".join(words).encode("ascii"), ("127.0.0.1", port))
    if words[0].upper() == "CONNECT":
        s.settimeout(120)
        answer, _ = s.recvfrom(1024)
        print(answer.decode("ascii"))
