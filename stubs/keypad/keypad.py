# Stand-in for the Obbeza keypad, on a pseudo-terminal linked at the path given (plug gives
# /dev/ttyACM0). It answers the probe '-' with '!' at once; it keeps a label sent as '*', a button
# digit 2 to 8 and the text, once no byte has followed for 100 ms, and answers '!'; it answers
# anything else with '?', the bytes it got and a newline.
import os
import re
import select
import sys
import tty

master, slave = os.openpty()
tty.setraw(slave)
os.symlink(os.ttyname(slave), sys.argv[1])

labels = {}
frame = b""
while True:
    ready, _, _ = select.select([master], [], [], 0.1 if frame else None)
    if ready:
        frame += os.read(master, 1024)
        if frame != b"-":
            continue
        reply = b"!"
    elif match := re.fullmatch(rb"\*([2-8])(.*)", frame, re.S):
        button, text = match[1].decode(), match[2].decode(errors="replace")
        labels[button] = text
        print(f"keypad: button {button} shows {text}", flush=True)
        reply = b"!"
    else:
        reply = b"?" + frame + b"\n"
    os.write(master, reply)
    frame = b""
