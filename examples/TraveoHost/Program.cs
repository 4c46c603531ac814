// The start: runs one driver's flow on the device stand-in as a host would, then reads regions back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DataIO.Viper.DriverInterface.Driver;

namespace TraveoHost
{
    /// <summary>
    /// Reads options in pairs to get a driver name, a flow, region input files, read-back targets,
    /// a Put command and optional chip IDs. It then builds a Host and runs the flow, the region
    /// reads and the Put, in that order. Bad arguments print the usage and return 2, any later
    /// exception prints FAILED and returns 1, and success returns 0.
    /// </summary>
    public static class Program
    {
        private const string Usage =
            "usage: TraveoHost --driver AlgoIfnTraveo|AlgoIfnTraveoRenritec|AlgoIfnTraveoTalvenor [--flow FLOW]\n" +
            "       [--region N=FILE]... [--read N=FILE]... [--put CMD] [--family-id ID] [--silicon-id ID]";

        public static int Main(string[] args)
        {
            string driver = null, flow = null, put = null;
            uint? familyId = null, siliconId = null;
            var regions = new SortedDictionary<int, byte[]>();
            var reads = new SortedDictionary<int, string>();
            try
            {
                // Options are taken in pairs, so with an odd count the last one is never read; the
                // check after the loop then rejects the command, as with '--driver X --flow'.
                for (int i = 0; i + 1 < args.Length; i += 2)
                {
                    string value = args[i + 1];
                    switch (args[i])
                    {
                        case "--driver": driver = value; break;
                        case "--flow": flow = value; break;
                        case "--put": put = value; break;
                        case "--family-id": familyId = ParseId(value); break;
                        case "--silicon-id": siliconId = ParseId(value); break;
                        // Input files are read while parsing, so a missing file ends as an
                        // IOException with the usage text; a repeated index keeps the last file
                        // given.
                        case "--region": regions[RegionOf(value)] = File.ReadAllBytes(FileOf(value)); break;
                        case "--read": reads[RegionOf(value)] = FileOf(value); break;
                        default: throw new ArgumentException($"unknown option '{args[i]}'");
                    }
                }
                if (driver == null || args.Length % 2 != 0)
                    throw new ArgumentException("--driver is required and every option takes a value");
            }
            catch (Exception e) when (e is ArgumentException or FormatException or IOException)
            {
                Console.Error.WriteLine($"{e.Message}\n{Usage}");
                return 2;
            }

            try
            {
                var host = new Host(driver, Console.Out, familyId, siliconId);
                if (flow != null)
                    host.RunFlow(Enum.Parse<ExecutionFlowType>(flow), regions);
                if (reads.Count > 0)
                    foreach (var (region, bytes) in host.ReadRegions(reads.Keys))
                    {
                        File.WriteAllBytes(reads[region], bytes);
                        Console.WriteLine($"Read region {region}: {bytes.Length} bytes to {reads[region]}");
                    }
                if (put != null)
                    Console.WriteLine($"Put '{put}': {host.Driver.Put(put)}");
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine($"FAILED: {e.GetType().Name}: {e.Message}");
                return 1;
            }
        }

        /// <summary>
        /// 3=a.bin gives region 3 and file a.bin; a value without '=' makes IndexOf return -1 and
        /// the range throw ArgumentOutOfRangeException, an ArgumentException, so the usage is
        /// shown.
        /// </summary>
        private static int RegionOf(string value) => int.Parse(value[..value.IndexOf('=')]);

        private static string FileOf(string value) => value[(value.IndexOf('=') + 1)..];

        private static uint ParseId(string value) => value.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
            ? uint.Parse(value[2..], NumberStyles.HexNumber)
            : uint.Parse(value);
    }
}
