// Example: what a caller of the library does, against the host named on the command line.
using System;
using System.Collections.Generic;
using MediaServerChannelController;
using MediaServerChannelControllerGlobals;

class Program
{
    static int Main(string[] args)
    {
        // With no argument the host is "localhost"; any arguments after the first are ignored.
        string host = args.Length > 0 ? args[0] : "localhost";
        NetK2ChannelController controller = new NetK2ChannelController("example", "suite");
        // If the connection fails, the host is printed and the program exits with code 1 before
        // any other call. Otherwise it returns 0, whatever the later calls report.
        if (!controller.OpenConnection(host))
        {
            Console.WriteLine("OpenConnection({0}) failed", host);
            return 1;
        }
        Console.WriteLine("OpenConnection({0}) succeeded", host);

        List<string> bins, clips;
        // string.Join throws on a null list, so this line needs GetAllBins to assign bins even
        // when it reports failure. The same holds for clips on the next line.
        Console.WriteLine("GetAllBins -> {0}: {1}", controller.GetAllBins(out bins), string.Join(", ", bins));
        Console.WriteLine("GetAllClips(default) -> {0}: {1}", controller.GetAllClips(out clips, "default"), string.Join(", ", clips));
        // The clip calls run only if the "default" bin listed a clip, and then only on the first
        // one.
        if (clips.Count > 0)
        {
            string clip = clips[0];
            SClipAttributes attributes;
            // Arguments are evaluated left to right, so GetClipAttributes fills attributes before
            // its fields are read.
            Console.WriteLine("GetClipAttributes({0}) -> {1}: {2} frames, {3} to {4}, {5}, {6}, {7} video and {8} audio tracks",
                clip, controller.GetClipAttributes(clip, out attributes), attributes.nDuration, attributes.tcStart, attributes.tcEnd,
                attributes.eCompression, attributes.eFormat, attributes.uVideoTracks, attributes.uAudioTracks);

            string status;
            TC timecode;
            // Every channel call uses channel 1. The clip is loaded first so that the status, name
            // and timecode that follow describe it.
            Console.WriteLine("Load(1, {0}) -> {1}", clip, controller.Load(1, clip));
            Console.WriteLine("GetStatus(1) -> {0}: {1}", controller.GetStatus(1, out status), status);
            Console.WriteLine("GetCurrentLoadedClipName(1) -> {0}", controller.GetCurrentLoadedClipName(1));
            Console.WriteLine("GetTCCurrentTimecode(1) -> {0}: {1}", controller.GetTCCurrentTimecode(1, out timecode), timecode);
        }
        // These calls run whether or not a clip was loaded.
        Console.WriteLine("GetVideoInputFormat(1) -> {0}", controller.GetVideoInputFormat(1));
        Console.WriteLine("Eject(1) -> {0}", controller.Eject(1));
        Console.WriteLine("CloseConnection -> {0}", controller.CloseConnection());
        return 0;
    }
}
