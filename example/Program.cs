/*
 * The first argument picks one LzssCodec operation to run over the input file's bytes, and the
 * result is written to the output path. The image job also writes its split-off header to OUT plus
 * ".header". Too few arguments or an unknown job print usage and return 1.
 */
using System;
using System.IO;
using SRWF_BinaryLZSS;

// Runs one public call of LzssCodec on a file: reads IN, writes the result to OUT.
string job = args.Length >= 3 ? args[0] : "";
// This is true only when there is a fourth or later argument and the last one is exactly
// "offsets".
bool offsets = args.Length > 3 && args[^1] == "offsets";
LzssCodec codec = new LzssCodec();
byte[] output;
switch (job)
{
    case "comp2":
        output = codec.comp2(File.ReadAllBytes(args[1])).ToArray();
        break;
    case "rawSave":
        output = codec.rawSave(File.ReadAllBytes(args[1])).ToArray();
        break;
    case "decompressPS":
        output = codec.decompressPS(File.ReadAllBytes(args[1]), offsets);
        break;
    case "decompressSS":
        output = codec.decompressSS(File.ReadAllBytes(args[1]), offsets);
        break;
    // With fewer than four arguments, this job falls through to the usage branch.
    case "decompressSSImage" when args.Length >= 4:
        output = codec.decompressSSImage(File.ReadAllBytes(args[1]), offsets, int.Parse(args[3]), out byte[] header);
        File.WriteAllBytes(args[2] + ".header", header);
        break;
    default:
        Console.Error.WriteLine("usage: example comp2|rawSave IN OUT");
        Console.Error.WriteLine("       example decompressPS|decompressSS IN OUT [offsets]");
        Console.Error.WriteLine("       example decompressSSImage IN OUT HEADERLENGTH [offsets]");
        return 1;
}
File.WriteAllBytes(args[2], output);
Console.WriteLine($"{job}: {new FileInfo(args[1]).Length} bytes in, {output.Length} bytes out");
return 0;
