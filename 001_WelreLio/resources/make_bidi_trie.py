#!/usr/bin/env python3
"""Builds BidiClasses.trie: each code point's bidi class (the Directionality value) in
bits 31-24, in the format Topten.RichTextKit.UnicodeTrie.Save writes and UnicodeTrie(Stream) reads:
three big-endian int32 (highStart, errorValue, data length in bytes), then the little-endian int32
array, raw-deflated twice. Bits 23-16 hold the line-break class as the LineBreakClass enum of
__x_xxx___x______xx__x__.cs numbers it (255 for the classes it lacks). Source: Debian unicode-data
(DerivedBidiClass.txt, LineBreak.txt). Usage: python3 make_bidi_trie.py [/usr/share/unicode] [BidiClasses.trie]"""
import re, struct, sys, zlib

CLASSES = 'L R AL EN ES ET AN CS NSM BN B S WS ON LRE LRO RLE RLO PDF LRI RLI FSI PDI'.split()
LONG = {'Left_To_Right': 'L', 'Right_To_Left': 'R', 'Arabic_Letter': 'AL', 'European_Terminator': 'ET',
        'Boundary_Neutral': 'BN', 'Other_Neutral': 'ON'}
LB = 'OP CL CP QU GL NS EX SY IS PR PO NU AL HL ID IN BA BB B2 ZW CM WJ H2'.split()
src = sys.argv[1] if len(sys.argv) > 1 else '/usr/share/unicode'
out = sys.argv[2] if len(sys.argv) > 2 else 'BidiClasses.trie'

values = [0] * 0x110000
def load(path, classes, shift):
    def put(rng, cls):
        a, _, b = rng.strip().partition('..')
        v = (classes.index(cls) if cls in classes else 255) << shift
        for cp in range(int(a, 16), int(b or a, 16) + 1):
            values[cp] = values[cp] & ~(255 << shift) | v
    lines = open(path, encoding='utf-8').read().splitlines()
    for m in (re.match(r'# @missing: (\S+); (\w+)', l) for l in lines):
        if m:
            put(m.group(1), LONG.get(m.group(2), m.group(2)))  # whole-range default first, then block defaults
    for l in lines:
        if l and not l.startswith('#'):
            rng, cls = l.split('#')[0].split(';')
            put(rng, cls.strip())

load(src + '/extracted/DerivedBidiClass.txt', CLASSES, 24)
load(src + '/LineBreak.txt', LB, 16)

# Index and data share one int array: [0,0x800) BMP index, [0x800,0x820) lead surrogates,
# [0x820,0xA40) supplementary index-1, then 64-entry index-2 blocks, then 32-value data blocks.
blocks, block_at = [], {}
def data_block(start):
    key = tuple(values[start:start + 32])
    if key not in block_at:
        block_at[key] = len(blocks)
        blocks.append(key)
    return block_at[key]

bmp = [data_block(cp) for cp in range(0, 0x10000, 32)]
lead = [data_block(cp) for cp in range(0xD800, 0xDC00, 32)]
idx2, idx2_at, idx1 = [], {}, []
for hi in range(0, 0x110000, 0x800):
    key = tuple(data_block(cp) for cp in range(hi, hi + 0x800, 32))
    if key not in idx2_at:
        idx2_at[key] = len(idx2)
        idx2.append(key)
    idx1.append(idx2_at[key])

idx2_base = 0xA40
data_base = idx2_base + 64 * len(idx2)                  # a multiple of 4, so blocks start at multiples of 4
shifted = lambda b: (data_base + 32 * b) >> 2
ints = [shifted(b) for b in bmp] + [shifted(b) for b in lead]
ints += [idx2_base + 64 * i for i in idx1]
for key in idx2:
    ints += [shifted(b) for b in key]
for key in blocks:
    ints += list(key)

def deflate(data):
    c = zlib.compressobj(9, zlib.DEFLATED, -15)
    return c.compress(data) + c.flush()

raw = struct.pack('<%di' % len(ints), *[v if v < 2**31 else v - 2**32 for v in ints])
with open(out, 'wb') as f:
    f.write(struct.pack('>iIi', 0x110000, 0, len(ints) * 4) + deflate(deflate(raw)))
print(f'{out}: {len(ints)} ints, {len(blocks)} data blocks')
