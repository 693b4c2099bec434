/*
 * Converts byte arrays to and from an LZSS-style stream in which flag bytes, read from bit 7 down,
 * are interleaved with literal bytes and back-references. A flag of 1 is a literal. Flags 0 0
 * start a short copy of 2 to 5 bytes: two more flags give the length and one byte gives an offset
 * up to 256 back. Flags 0 1 start a long copy: two big-endian bytes hold a 13-bit offset and a
 * 3-bit length, a third count byte follows when the length bits are zero, and a zero count ends
 * the stream. comp2 finds the longest earlier match at each position, then may trade it for a
 * literal when the next position matches better; rawSave writes every byte as a literal, and both
 * finish with the same end marker. The three decompressors run one decoding loop and differ only
 * in the byte order of an optional block-offset table and in an optional leading header.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace SRWF_BinaryLZSS
{
    /// <summary>
    /// One instance keeps the encoder's write cursor and the decoder's read cursor in its fields,
    /// and each public method resets the ones it uses before it starts, so a call overwrites
    /// whatever state the previous call left behind.
    /// </summary>
    public class LzssCodec
    {
        /// <summary>
        /// Encoder: output position of the flag byte that is currently receiving bits; buffercheck2
        /// sets it each time it opens a new flag byte.
        /// </summary>
        private int index;
        /// <summary>
        /// Encoder: bit number, 7 down to 0, that the next flag is written to; -1 means the current
        /// flag byte is full and the next write must open another.
        /// </summary>
        private int buffer;
        /// <summary>
        /// Decoder: number of flags taken from the current flag byte, 1 to 8; once bufferplus
        /// pushes it above 8, the loop reads a new flag byte.
        /// </summary>
        private byte buffpointer = 0;
        /// <summary>
        /// Decoder: the current flag byte shifted left so that the flag being read always sits at
        /// bit 8 (value 256); each bufferplus shifts the next flag into that place.
        /// </summary>
        private int F_address;

        /// <summary>
        /// Per-position record for comp2. The key packs the byte at a position and the byte after
        /// it into 16 bits, so equal keys mean both bytes are equal. matchlength counts consecutive
        /// matching pairs, so a match covers matchlength + 1 bytes, and matchaddress is the
        /// negative distance back to the earlier copy.
        /// </summary>
        private class binaryHash
        {
            private int hashcode;
            public int matchlength { get; set; }
            public int matchaddress { get; set; }
            public binaryHash(int hashcode)
            {
                this.hashcode = hashcode;
            }
            public int gethash()
            {
                return hashcode;
            }
        }

        /// <summary>
        /// Sets bit c of a flag byte, where 0 is the lowest bit and 7 the highest; OffBit clears
        /// it. The encoders pass their buffer field as c, so flags are written from bit 7 down.
        /// </summary>
        private byte OnBit(byte b, int c)
        {
            b = (byte)(b | (1 << c));
            return b;
        }

        private byte OffBit(byte b, int c)
        {
            // A mask with every bit but c set; for example, c = 3 gives 255 ^ 8 = 247.
            int Z = 255 ^ (1 << c);
            b = (byte)(b & Z);
            return b;
        }

        /// <summary>
        /// True when a back-reference distance is too far for the short form, whose one offset byte
        /// reaches only -256 to -1. For example, -256 gives false and -257 gives true.
        /// </summary>
        public bool over0xFF(int address)
        {
            if (address < -0x100)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Opens a flag byte once the current one is used up: it appends a placeholder of 255 and
        /// points index at it. Every bit starts as 1, so a literal needs no flag write. Callers run
        /// this just before each flag write, which places a new flag byte in the output exactly
        /// where the decoder looks for it, even in the middle of a copy token.
        /// </summary>
        private void buffercheck2(List<byte> outputs)
        {
            if (this.buffer >= 0)
            {
                return;
            }
            this.buffer = 7;
            this.index = outputs.Count;
            outputs.Add(255);
        }

        /// <summary>
        /// Stores the input uncompressed, with every byte as a literal, so each full flag byte
        /// stays 255 and is followed by 8 bytes. For example, 10 bytes give 255, then 8 bytes, then
        /// a second flag byte whose bits 7 and 6 are the last two literals and whose bits 5 and 4
        /// carry the end marker, followed by the 2 bytes.
        /// </summary>
        public List<byte> rawSave(byte[] bytes)
        {
            this.index = 0;
            List<byte> result = new List<byte>();
            // Starting at -1 makes the first buffercheck2 open a flag byte before the first
            // literal.
            this.buffer = -1;
            for (int i = 0; i < bytes.Length; i++)
            {
                this.buffercheck2(result);
                result.Add(bytes[i]);
                this.buffer--;
            }
            // End marker: flag 0 and then flag 1 select the long-copy form, and the three zero
            // bytes give offset 0, length bits 0 and a count of 0, which the decoder takes as the
            // end of the stream or of the current block.
            this.buffercheck2(result);
            result[this.index] = this.OffBit(result[this.index], this.buffer);
            this.buffer--;
            this.buffercheck2(result);
            result[this.index] = this.OnBit(result[this.index], this.buffer);
            this.buffer--;
            result.AddRange(new byte[]
			{
				0,
				0,
				0
			});
            return result;
        }

        /// <summary>
        /// Compresses into the same stream format as decompressPS/SS; an empty input gives only the
        /// end marker. The loops run over bhd, which is one shorter, so a final byte that no match
        /// covers is emitted as a literal after them.
        /// </summary>
        public List<byte> comp2(byte[] bytes)
        {
            this.index = 0;
            // There is one key per adjacent pair, so n input bytes give n - 1 keys; Math.Max keeps
            // the array at length 0 for empty input.
            binaryHash[] bhd = new binaryHash[Math.Max(bytes.Length - 1, 0)];
            List<byte> result = new List<byte>();
            for (int i = 0; i + 1 < bytes.Length; i++)
            {
                // For example, bytes 0x41 and 0x42 give the key 0x4142 = 16706.
                bhd[i] = new binaryHash(((int)bytes[i] << 8) + (int)bytes[i + 1]);
            }
            // Pass 1: for each position, searches back for the longest earlier run of equal pairs
            // and stores its length and distance in bhd[i].
            for (int i = 0; i < bhd.Length; i++)
            {
                int mtch = 0;
                int mlength = 0;
                int maddress = 0;
                // The window reaches 8191 positions back, so distances stay within -8191..-1 and
                // fit the 13-bit offset of the long form.
                int mi = i - 8191;
                if (mi < 0)
                {
                    mi = 0;
                }
                // Searching from the nearest position outward, and replacing the best only on a
                // strictly longer match, keeps the nearest of equally long matches; this favours
                // distances that the short form can hold.
                for (int j = i - 1; j >= mi; j--)
                {
                    // mtch holds the last candidate's length. Once a candidate reaches 255 no
                    // longer match can be stored, because the long form's count byte holds at most
                    // 255.
                    if (mtch >= 255)
                    {
                        break;
                    }
                    // Requiring i + 1 < bhd.Length means no match is ever recorded at the last
                    // key, so pass 2 can read bhd[i + 1] for any position that has a match.
                    if (i + 1 < bhd.Length && bhd[i].gethash() == bhd[j].gethash())
                    {
                        mtch = 1;
                        int mIndex = 1;
                        // Extends the match pair by pair. j + mIndex may run into positions at or
                        // past i, which gives an overlapping copy; the decoder reproduces it by
                        // copying one byte at a time. On exit, i + mtch is at most bhd.Length, so
                        // a match never runs past the last input byte.
                        while (i + mIndex < bhd.Length && bhd[i + mIndex].gethash() == bhd[j + mIndex].gethash())
                        {
                            mtch++;
                            mIndex++;
                            if (mtch >= 255)
                            {
                                break;
                            }
                        }
                        // A distance beyond -256 needs the long form, which stores length - 1 in 3
                        // bits. A length of 1 would store 0 there, and the decoder would read that
                        // as the count-byte form, so far matches must be at least 2 long.
                        if (j - i < -0x100)
                        {
                            if (mtch > mlength && mtch > 1)
                            {
                                mlength = mtch;
                                maddress = j - i;
                            }
                        }
                        else
                        {
                            if (mtch > mlength)
                            {
                                mlength = mtch;
                                maddress = j - i;
                            }
                        }
                    }
                }
                bhd[i].matchlength = mlength;
                bhd[i].matchaddress = maddress;
            }
            // next is always 1: pass 2 compares the match at i with the match at i + 1.
            int next = 1;
            // Starting at -1 makes the first token open a flag byte.
            this.buffer = -1;
            // The first input position not yet emitted once the loop below ends.
            int uncovered = 0;
            // Pass 2: emits a literal or a copy for each position; after a copy, i jumps past
            // every byte the copy covers.
            for (int i = 0; i < bhd.Length; uncovered = ++i)
            {
                // Opens a flag byte if needed before the token's first flag; a literal then simply
                // leaves that bit at its placeholder 1.
                this.buffercheck2(result);
                if (bhd[i].matchlength <= 0 || (bhd[i].matchaddress < -0x100 && bhd[i].matchlength < 1))
                {
                    result.Add(bytes[i]);
                    this.buffer--;
                }
                else
                {
                    // Lazy matching: checks becomes true when emitting a literal here and taking
                    // the match at i + 1 looks cheaper. The rules weigh the cost of each form. The
                    // short form costs 4 flags and 1 byte and fits lengths up to 4 within 256
                    // back. The long form costs 2 flags plus 2 bytes for lengths up to 8, or 3
                    // bytes for longer ones.
                    bool checks = false;
                    int remacher = bhd[i].matchlength;
                    // These reads stay in range because pass 1 records a match only where i + 1 <
                    // bhd.Length.
                    int mdiffer = bhd[i + next].matchlength;
                    bool before = this.over0xFF(bhd[i].matchaddress);
                    bool differ = this.over0xFF(bhd[i + next].matchaddress);
                    if (i + next < bhd.Length)
                    {
                        if (!before && !differ)
                        {
                            if (remacher < mdiffer)
                            {
                                // Case where both matches are near. With remacher 5 and mdiffer
                                // 12, both 5 >= 5 and 12 - 5 = 7 >= 5 hold, so the current match
                                // is dropped when bhd[i + 6], the position just after it, matches
                                // fewer than 12 pairs. With remacher 3 and mdiffer 6 the gap of 3
                                // is under 5, so the current match is kept.
                                if ((remacher >= 5 || mdiffer <= 8 || mdiffer - remacher >= 9) && (mdiffer <= 4 || mdiffer - remacher >= 5) && bhd[i + remacher + next].matchlength < mdiffer)
                                {
                                    checks = true;
                                }
                            }
                        }
                        else
                        {
                            // The current match fits the short form but the next needs the long
                            // form. The shorter current match is dropped when it is over 4 long,
                            // when the next is 3 or more, or when the position just after the
                            // current match has no match at all.
                            if (!before && differ)
                            {
                                if (remacher < mdiffer)
                                {
                                    if (remacher > 4)
                                    {
                                        checks = true;
                                    }
                                    else
                                    {
                                        if (remacher < 5)
                                        {
                                            if (mdiffer >= 3)
                                            {
                                                checks = true;
                                            }
                                            else
                                            {
                                                if (bhd[i + remacher + next].matchlength == 0)
                                                {
                                                    checks = true;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            checks = true;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // The current match is far and the next is near: the current one
                                // is dropped whenever the next is at least as long.
                                if (before && !differ)
                                {
                                    if (remacher <= mdiffer)
                                    {
                                        checks = true;
                                    }
                                }
                                else
                                {
                                    // Both matches are far. With a current match under 5, a next
                                    // match of up to 4 must be at least 2 longer. A next match of
                                    // 5 to 8 must have the same distance as the match just after
                                    // the current one, and a next match over 8 never causes a
                                    // drop. With a current match of 5 or more, only that
                                    // same-distance test decides.
                                    if (before && differ)
                                    {
                                        if (remacher < mdiffer)
                                        {
                                            if (remacher < 5)
                                            {
                                                if (mdiffer <= 8 && (mdiffer <= 4 || bhd[i + next].matchaddress == bhd[i + remacher + next].matchaddress))
                                                {
                                                    if (mdiffer < 5)
                                                    {
                                                        if (mdiffer - remacher >= 2)
                                                        {
                                                            checks = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        checks = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (remacher > 4 && bhd[i + next].matchaddress == bhd[i + remacher + next].matchaddress)
                                                {
                                                    checks = true;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (remacher < mdiffer)
                                        {
                                            checks = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        if (remacher < mdiffer)
                        {
                            checks = true;
                        }
                    }
                    // Zeroing the length turns this position into a literal; bhd[i + 1] keeps its
                    // match for the next iteration.
                    if (checks)
                    {
                        bhd[i].matchlength = 0;
                    }
                    if (bhd[i].matchlength <= 0 || (this.over0xFF(bhd[i].matchlength) && bhd[i].matchlength < 1))
                    {
                        result.Add(bytes[i]);
                        this.buffer--;
                    }
                    else
                    {
                        // The first flag 0 marks a copy; the second flag chooses its form.
                        result[this.index] = this.OffBit(result[this.index], this.buffer);
                        this.buffer--;
                        this.buffercheck2(result);
                        // Short form: flag 0, then length - 1 as two flags with the high bit
                        // first, then one offset byte. For example, length 3 at distance -10
                        // writes flags 1 and 0 and the byte 246. The decoder copies 2 + 2 + 0 = 4
                        // bytes from 246 - 256 = -10 back, which are the 3 + 1 bytes the pairs
                        // cover.
                        if (bhd[i].matchlength <= 4 && bhd[i].matchaddress >= -0x100)
                        {
                            result[this.index] = this.OffBit(result[this.index], this.buffer);
                            this.buffer--;
                            this.buffercheck2(result);
                            if (((bhd[i].matchlength - 1) & 2) == 2)
                            {
                                result[this.index] = this.OnBit(result[this.index], this.buffer);
                                this.buffer--;
                            }
                            else
                            {
                                result[this.index] = this.OffBit(result[this.index], this.buffer);
                                this.buffer--;
                            }
                            this.buffercheck2(result);
                            if (((bhd[i].matchlength - 1) & 1) == 1)
                            {
                                result[this.index] = this.OnBit(result[this.index], this.buffer);
                                this.buffer--;
                            }
                            else
                            {
                                result[this.index] = this.OffBit(result[this.index], this.buffer);
                                this.buffer--;
                            }
                            // Only the low 8 bits are written and the decoder restores the higher
                            // ones, so -256 is written as 0 and read back as -256.
                            result.Add((byte)(bhd[i].matchaddress & 255));
                        }
                        else
                        {
                            // Long form: the low 13 bits of the negative distance fill the top of
                            // a 16-bit value and the length fills the low 3 bits. For example,
                            // distance -300 and length 6 give -300 & 8191 = 7892, which shifts to
                            // 63136, plus 5 is 63141, written as 246 and 165. The decoder gets
                            // 7892 | -8192 = -300 and copies 5 + 2 = 7 bytes.
                            int pair = (bhd[i].matchaddress & 8191) << 3;
                            result[this.index] = this.OnBit(result[this.index], this.buffer);
                            this.buffer--;
                            // Lengths up to 8 store length - 1, which is 1 to 7 here, in the low
                            // bits. Longer ones leave those bits 0 and add a count byte of 9 to
                            // 255; the count is never 0, so it cannot be mistaken for the end
                            // marker.
                            if (bhd[i].matchlength <= 8)
                            {
                                pair += bhd[i].matchlength - 1;
                                result.AddRange(new byte[] { (byte)(pair / 256), (byte)(pair % 256) });
                            }
                            else
                            {
                                result.AddRange(new byte[] { (byte)(pair / 256), (byte)(pair % 256) });
                                result.Add((byte)bhd[i].matchlength);
                            }
                            // May open the next flag byte after the copy's bytes, which is where
                            // the decoder reads it at its next token.
                            this.buffercheck2(result);
                        }
                        // Together with the loop's ++i, this moves past all matchlength + 1 bytes
                        // the copy covers.
                        i += bhd[i].matchlength;
                    }
                }
            }
            if (uncovered < bytes.Length)
            {
                this.buffercheck2(result);
                result.Add(bytes[uncovered]);
                this.buffer--;
            }
            // Writes the same end marker as rawSave, after any trailing literal.
            this.buffercheck2(result);
            result[this.index] = this.OffBit(result[this.index], this.buffer);
            this.buffer--;
            this.buffercheck2(result);
            result[this.index] = this.OnBit(result[this.index], this.buffer);
            this.buffer--;
            result.AddRange(new byte[]
			{
				0,
				0,
				0
			});
            return result;
        }
        /// <summary>
        /// True when a and b share a set bit; with b a single bit, this tests that bit.
        /// </summary>
        private bool retAt(int a, int b)
        {
            int f = a & b;
            if (f > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Tests bit 8 of F_address, the flag currently being read; true means the flag is 1.
        /// </summary>
        private bool fukugou()
        {
            if (this.retAt(this.F_address, 256))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Moves to the next flag: counts it in buffpointer and shifts the next bit of the flag
        /// byte into bit 8.
        /// </summary>
        private void bufferplus()
        {
            this.buffpointer++;
            this.F_address <<= 1;
        }
        /// <summary>
        /// Loads a flag byte shifted so its bit 7 sits at bit 8, and counts one flag as in use. It
        /// returns true for 255, which the main loop treats as eight literals in a row.
        /// </summary>
        private bool newbuffer(byte newF)
        {
            this.buffpointer = 1;
            this.F_address = (int)newF;
            if (this.F_address == 255)
            {
                this.F_address = (int)newF << 1;
                return true;
            }
            this.F_address = (int)newF << 1;
            return false;
        }

        /// <summary>
        /// Decodes the stream, optionally split into blocks listed by a little-endian offset table
        /// at the start of the input. Copies read from the output itself one byte at a time, so a
        /// distance shorter than the length repeats recent bytes; for example, distance -1 with 5
        /// bytes repeats the last byte five times. Input that ends inside a token, or a distance
        /// reaching before the output's start, makes an indexing exception throw.
        /// </summary>
        public byte[] decompressPS(byte[] compBinary, bool haveoffset)
        {
            // 16 is more than the 8 flags a byte holds, so the first pass reads a flag byte at
            // entry.
            this.buffpointer = 16;
            this.F_address = 255;
            int entry = 0;
            List<byte> data = new List<byte>();
            List<int> offsets = new List<int>();
            int offsIndex = 0;
            // Offset table: each 4-byte entry holds a distance counted from that entry's own
            // position, and the table is taken to end where the first block starts. For example,
            // if the entry at 0 holds 8, the first block starts at 8, so the entry at 4 is read as
            // well and the loop stops. A repeated block start is kept once, and the blocks are
            // decoded in table order into one output.
            if (haveoffset)
            {
                int offsetArea;
                int blockStart;
                do
                {
                    offsetArea = offsIndex * 4;
                    // Little-endian: the lowest byte comes first.
                    blockStart = (int)compBinary[offsetArea] + ((int)compBinary[offsetArea + 1] << 8) + ((int)compBinary[offsetArea + 2] << 16) + ((int)compBinary[offsetArea + 3] << 24) + offsetArea;
                    if (!offsets.Contains(blockStart))
                    {
                        offsets.Add(blockStart);
                    }
                    offsIndex++;
                }
                while (4 + offsetArea < offsets[0]);
                offsIndex = 0;
                entry = offsets[offsIndex++];
            }
            byte[] binTemp = compBinary.ToArray<byte>();
            int binLength = binTemp.Length;
            byte bufferMax = 8;
            // Runs until the input is used up, or until an end marker is met with no further block
            // to go to.
            while (entry < binLength)
            {
                this.bufferplus();
                if (this.buffpointer > bufferMax)
                {
                    this.buffpointer = 1;
                    // Fast path for a 255 flag byte read at the start of a token: copies 8
                    // literals, then keeps reading flag bytes until one is not 255. Flag bytes
                    // read in the middle of a token, further down, skip this check and are used
                    // bit by bit, since the encoder can leave a 255 there.
                    while (this.newbuffer(binTemp[entry++]))
                    {
                        do
                        {
                            data.Add(binTemp[entry++]);
                            this.buffpointer += 1;
                        }
                        while (this.buffpointer <= bufferMax);
                        this.buffpointer = 1;
                    }
                }
                if (this.fukugou())
                {
                    data.Add(binTemp[entry++]);
                }
                else
                {
                    this.bufferplus();
                    if (this.buffpointer > bufferMax)
                    {
                        this.newbuffer(binTemp[entry++]);
                    }
                    if (this.fukugou())
                    {
                        // C# evaluates operands left to right, so the first byte read is the high
                        // one.
                        int index = (int)(binTemp[entry++] << 8) + (int)binTemp[entry++];
                        int antref;
                        // The top 13 bits are the distance; OR with -8192 sets every bit above
                        // them, which maps 0..8191 to -8192..-1.
                        antref = data.Count + ((index >> 3) | -8192);
                        int repea = index & 7;
                        // Length bits of 0 select the count-byte form: a count c copies c + 1
                        // bytes, and c = 0 ends the stream or, when there are offsets, moves to
                        // the next block.
                        if (repea == 0)
                        {
                            int remacher = (int)binTemp[entry++];
                            if (remacher == 0)
                            {
                                if (!haveoffset || offsIndex >= offsets.Count)
                                {
                                    break;
                                }
                                entry = offsets[offsIndex++];
                                // 15 makes the next bufferplus go past 8, so the new block starts
                                // by reading its own flag byte.
                                this.buffpointer = 15;
                            }
                            else
                            {
                                remacher += 1;
                                if (remacher != 0)
                                {
                                    while (remacher > 0)
                                    {
                                        remacher--;
                                        data.Add(data[antref++]);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Length bits 1 to 7 copy 3 to 9 bytes.
                            for (repea += 2; repea > 0; repea--)
                            {
                                data.Add(data[antref++]);
                            }
                        }
                    }
                    else
                    {
                        // Short copy: a base of 2, plus 2 and 1 for the next two flags, gives 2 to
                        // 5 bytes.
                        int remacher = 2;
                        this.bufferplus();
                        if (this.buffpointer > bufferMax)
                        {
                            this.newbuffer(binTemp[entry++]);
                        }
                        if (this.fukugou())
                        {
                            remacher += 2;
                        }
                        this.bufferplus();
                        if (this.buffpointer > bufferMax)
                        {
                            this.newbuffer(binTemp[entry++]);
                        }
                        if (this.fukugou())
                        {
                            remacher++;
                        }
                        int rcc;
                        // OR with -256 turns the byte into a distance of -256 to -1; for example,
                        // 246 gives -10.
                        rcc = data.Count + ((int)binTemp[entry++] | -256);
                        while (remacher > 0)
                        {
                            remacher--;
                            data.Add(data[rcc++]);
                        }
                    }
                }
            }
            return data.ToArray();
        }

        /// <summary>
        /// Decodes exactly as decompressPS does; only the offset table is read big-endian.
        /// </summary>
        public byte[] decompressSS(byte[] compBinary, bool haveoffset)
        {
            this.buffpointer = 16;
            this.F_address = 255;
            int entry = 0;
            List<byte> data = new List<byte>();
            List<int> offsets = new List<int>();
            int offsIndex = 0;
            if (haveoffset)
            {
                int offsetArea;
                int blockStart;
                do
                {
                    offsetArea = offsIndex * 4;
                    // Big-endian: the highest byte comes first.
                    blockStart = ((int)compBinary[offsetArea] << 24) + ((int)compBinary[offsetArea + 1] << 16) + ((int)compBinary[offsetArea + 2] << 8) + (int)compBinary[offsetArea + 3] + offsetArea;
                    if (!offsets.Contains(blockStart))
                    {
                        offsets.Add(blockStart);
                    }
                    offsIndex++;
                }
                while (4 + offsetArea < offsets[0]);
                offsIndex = 0;
                entry = offsets[offsIndex++];
            }
            byte[] binTemp = compBinary.ToArray<byte>();
            int binLength = binTemp.Length;
            byte bufferMax = 8;
            while (entry < binLength)
            {
                this.bufferplus();
                if (this.buffpointer > bufferMax)
                {
                    this.buffpointer = 1;
                    while (this.newbuffer(binTemp[entry++]))
                    {
                        do
                        {
                            data.Add(binTemp[entry++]);
                            this.buffpointer += 1;
                        }
                        while (this.buffpointer <= bufferMax);
                        this.buffpointer = 1;
                    }
                }
                if (this.fukugou())
                {
                    data.Add(binTemp[entry++]);
                }
                else
                {
                    this.bufferplus();
                    if (this.buffpointer > bufferMax)
                    {
                        this.newbuffer(binTemp[entry++]);
                    }
                    if (this.fukugou())
                    {
                        int index = (int)(binTemp[entry++] << 8) + (int)binTemp[entry++];
                        int antref;
                        antref = data.Count + ((index >> 3) | -8192);
                        int repea = index & 7;
                        if (repea == 0)
                        {
                            int remacher = (int)binTemp[entry++];
                            if (remacher == 0)
                            {
                                if (!haveoffset || offsIndex >= offsets.Count)
                                {
                                    break;
                                }
                                entry = offsets[offsIndex++];
                                this.buffpointer = 15;
                            }
                            else
                            {
                                remacher += 1;
                                if (remacher != 0)
                                {
                                    while (remacher > 0)
                                    {
                                        remacher--;
                                        data.Add(data[antref++]);
                                    }
                                }
                            }
                        }
                        else
                        {
                            for (repea += 2; repea > 0; repea--)
                            {
                                data.Add(data[antref++]);
                            }
                        }
                    }
                    else
                    {
                        int remacher = 2;
                        this.bufferplus();
                        if (this.buffpointer > bufferMax)
                        {
                            this.newbuffer(binTemp[entry++]);
                        }
                        if (this.fukugou())
                        {
                            remacher += 2;
                        }
                        this.bufferplus();
                        if (this.buffpointer > bufferMax)
                        {
                            this.newbuffer(binTemp[entry++]);
                        }
                        if (this.fukugou())
                        {
                            remacher++;
                        }
                        int rcc;
                        rcc = data.Count + ((int)binTemp[entry++] | -256);
                        while (remacher > 0)
                        {
                            remacher--;
                            data.Add(data[rcc++]);
                        }
                    }
                }
            }
            return data.ToArray();
        }

        /// <summary>
        /// Returns the first offset bytes as the header and decodes from that point on, reading a
        /// big-endian table like decompressSS. When haveoffset is set, the table is read from
        /// position 0 of compBinary, and its first block start replaces offset as the starting
        /// point.
        /// </summary>
        public byte[] decompressSSImage(byte[] compBinary, bool haveoffset, int offset, out byte[] header)
        {
            this.buffpointer = 16;
            this.F_address = 255;
            header = new byte[offset];
            for (int i = 0; i < header.Length; i++)
            {
                header[i] = compBinary[i];
            }
            // Decoding starts right after the header, unless the offset table below sets another
            // start.
            int entry = offset;
            List<byte> data = new List<byte>();
            List<int> offsets = new List<int>();
            int offsIndex = 0;
            if (haveoffset)
            {
                int offsetArea;
                int blockStart;
                do
                {
                    offsetArea = offsIndex * 4;
                    blockStart = ((int)compBinary[offsetArea] << 24) + ((int)compBinary[offsetArea + 1] << 16) + ((int)compBinary[offsetArea + 2] << 8) + (int)compBinary[offsetArea + 3] + offsetArea;
                    if (!offsets.Contains(blockStart))
                    {
                        offsets.Add(blockStart);
                    }
                    offsIndex++;
                }
                while (4 + offsetArea < offsets[0]);
                offsIndex = 0;
                entry = offsets[offsIndex++];
            }
            byte[] binTemp = compBinary.ToArray<byte>();
            int binLength = binTemp.Length;
            byte bufferMax = 8;
            while (entry < binLength)
            {
                this.bufferplus();
                if (this.buffpointer > bufferMax)
                {
                    this.buffpointer = 1;
                    while (this.newbuffer(binTemp[entry++]))
                    {
                        do
                        {
                            data.Add(binTemp[entry++]);
                            this.buffpointer += 1;
                        }
                        while (this.buffpointer <= bufferMax);
                        this.buffpointer = 1;
                    }
                }
                if (this.fukugou())
                {
                    data.Add(binTemp[entry++]);
                }
                else
                {
                    this.bufferplus();
                    if (this.buffpointer > bufferMax)
                    {
                        this.newbuffer(binTemp[entry++]);
                    }
                    if (this.fukugou())
                    {
                        int index = (int)(binTemp[entry++] << 8) + (int)binTemp[entry++];
                        int antref;
                        antref = data.Count + ((index >> 3) | -8192);
                        int repea = index & 7;
                        if (repea == 0)
                        {
                            int remacher = (int)binTemp[entry++];
                            if (remacher == 0)
                            {
                                if (!haveoffset || offsIndex >= offsets.Count)
                                {
                                    break;
                                }
                                entry = offsets[offsIndex++];
                                this.buffpointer = 15;
                            }
                            else
                            {
                                remacher += 1;
                                if (remacher != 0)
                                {
                                    while (remacher > 0)
                                    {
                                        remacher--;
                                        data.Add(data[antref++]);
                                    }
                                }
                            }
                        }
                        else
                        {
                            for (repea += 2; repea > 0; repea--)
                            {
                                data.Add(data[antref++]);
                            }
                        }
                    }
                    else
                    {
                        int remacher = 2;
                        this.bufferplus();
                        if (this.buffpointer > bufferMax)
                        {
                            this.newbuffer(binTemp[entry++]);
                        }
                        if (this.fukugou())
                        {
                            remacher += 2;
                        }
                        this.bufferplus();
                        if (this.buffpointer > bufferMax)
                        {
                            this.newbuffer(binTemp[entry++]);
                        }
                        if (this.fukugou())
                        {
                            remacher++;
                        }
                        int rcc;
                        rcc = data.Count + ((int)binTemp[entry++] | -256);
                        while (remacher > 0)
                        {
                            remacher--;
                            data.Add(data[rcc++]);
                        }
                    }
                }
            }
            return data.ToArray();
        }
    }
}
