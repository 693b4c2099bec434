/*
 * Checks LzssCodec mostly by round trips: rawSave and comp2 output must decode back exactly
 * through decompressPS, and comp2 must shrink repetitive input. Other tests hand-build streams
 * around rawSave blocks: a trailing 0xFF with junk after it, offset tables in either byte order,
 * and a raw header that decompressSSImage must hand back separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SRWF_BinaryLZSS;
using Xunit;

public class LzssCodecTests
{
    private readonly LzssCodec codec = new LzssCodec();
    private static readonly byte[] BlockA = Encoding.ASCII.GetBytes("first block, twenty+");
    private static readonly byte[] BlockB = Encoding.ASCII.GetBytes("second");

    [Fact]
    public void RawSaveIsReadBackAcrossFlagBytes()
    {
        Assert.Equal(BlockA, codec.decompressPS(codec.rawSave(BlockA).ToArray(), false));
    }

    public static IEnumerable<object[]> Comp2Inputs()
    {
        // Ends in a byte that no match covers.
        yield return new object[] { Encoding.ASCII.GetBytes("hello hello hello world") };
        yield return new object[] { new byte[] { 0x41 } };
        yield return new object[] { new byte[0] };
        // A run long enough for the long form with its extra length byte.
        yield return new object[] { Encoding.ASCII.GetBytes("ab" + new string('x', 40) + "cd") };
        // A repeat more than 256 bytes back: the long form with a far distance.
        byte[] noise = Enumerable.Range(0, 300).Select(i => (byte)(i * 7 + i / 256)).ToArray();
        // The tail repeats bytes 0 to 19 from 300 bytes back. The i / 256 term makes byte 256
        // equal (1792 + 1) mod 256 = 1 instead of 0, so no earlier repeat starts at 256.
        yield return new object[] { noise.Concat(noise.Take(20)).ToArray() };
    }

    [Theory]
    [MemberData(nameof(Comp2Inputs))]
    public void Comp2RoundTripsThroughDecompressPS(byte[] input)
    {
        Assert.Equal(input, codec.decompressPS(codec.comp2(input).ToArray(), false));
    }

    [Fact]
    public void Comp2ShrinksRepetitiveInput()
    {
        // The input is 30 copies of a 9-byte pattern, 270 bytes in all.
        byte[] input = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("abcabcabd", 30)));
        Assert.True(codec.comp2(input).Count < input.Length);
    }

    [Fact]
    public void DecompressPSStopsAtTheEndMarker()
    {
        // The decoder must ignore the 0xFF and the three bytes after it, so the result is BlockA
        // alone.
        byte[] stream = codec.rawSave(BlockA).Concat(new byte[] { 0xFF, 1, 2, 3 }).ToArray();
        Assert.Equal(BlockA, codec.decompressPS(stream, false));
    }

    // A table of three slots, each entry relative to its own slot: block A, block B, then block B
    // again, which the decoder skips.
    private byte[] TwoBlocks(bool bigEndian)
    {
        byte[] a = codec.rawSave(BlockA).ToArray();
        byte[] b = codec.rawSave(BlockB).ToArray();
        // Three 4-byte entries make a 12-byte table, so block A starts at byte 12 and block B
        // follows right after it.
        int[] starts = { 12, 12 + a.Length, 12 + a.Length };
        List<byte> stream = new List<byte>();
        for (int slot = 0; slot < starts.Length; slot++)
        {
            // Slot n sits at byte 4n, so start minus 4n is the distance from the slot itself; for
            // slot 2 that is 12 + a.Length - 8 = 4 + a.Length.
            byte[] entry = BitConverter.GetBytes(starts[slot] - slot * 4);
            // BitConverter uses host order, so the entry is reversed only when host order differs
            // from the order wanted.
            if (bigEndian == BitConverter.IsLittleEndian)
            {
                Array.Reverse(entry);
            }
            stream.AddRange(entry);
        }
        return stream.Concat(a).Concat(b).ToArray();
    }

    [Fact]
    public void DecompressPSDecodesEachBlockOfALittleEndianTableOnce()
    {
        Assert.Equal(BlockA.Concat(BlockB), codec.decompressPS(TwoBlocks(false), true));
    }

    [Fact]
    public void DecompressSSDecodesEachBlockOfABigEndianTableOnce()
    {
        Assert.Equal(BlockA.Concat(BlockB), codec.decompressSS(TwoBlocks(true), true));
    }

    [Fact]
    public void DecompressSSImageSplitsOffTheHeader()
    {
        byte[] header = { 9, 8, 7, 6, 5 };
        byte[] image = codec.decompressSSImage(header.Concat(codec.rawSave(BlockA)).ToArray(), false, header.Length, out byte[] back);
        Assert.Equal(header, back);
        Assert.Equal(BlockA, image);
    }
}
