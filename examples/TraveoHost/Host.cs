// The host's part of running a driver, and no more: create the driver by class name, connect it to the
// device stand-in, run the queue a flow builds step by step, stream region data in slices, read regions back.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Hashing;
using System.Linq;
using AlgoPhy;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;

namespace TraveoHost
{
    /// <summary>
    /// Creates a driver of the AlgoIfnTraveo family by class name, attaches a VhdlMB3_V03Api device
    /// sized from it, runs Init and Validate and prints the driver and its regions. RunFlow has the
    /// driver build an operation queue for a flow and the supplied region indexes. Steps that carry
    /// their own operation run directly. Region steps pad each region's bytes, cut them into
    /// DMA-sized slices and feed them to the region's program, verify or blank-check operations.
    /// ReadRegions pulls whole regions back through their read operations. Both paths share Driver
    /// and Device, run power-up first and run power-down in a finally block.
    /// </summary>
    public class Host
    {
        // Chip revision of each driver's part: the silicon ID check reads it and the description table keys on it.
        private static readonly Dictionary<string, (uint Major, uint Minor)> Revisions = new()
        {
            ["AlgoIfnTraveo"] = (2, 2), ["AlgoIfnTraveoRenritec"] = (1, 1), ["AlgoIfnTraveoTalvenor"] = (1, 2)
        };

        private readonly TextWriter _out;

        public Host(string driverName, TextWriter output, uint? familyId = null, uint? siliconId = null)
        {
            _out = output;
            // The type is looked up in the AlgoIfnTraveo namespace of the assembly holding the
            // base driver class; an unknown name gives null, and a class without a Revisions entry
            // is refused as well, so a new driver needs both a class and a table entry.
            Type type = typeof(AlgoIfnTraveo.AlgoIfnTraveo).Assembly.GetType("AlgoIfnTraveo." + driverName);
            if (type == null || !Revisions.ContainsKey(driverName))
                throw new ArgumentException($"unknown driver '{driverName}'");
            Driver = (AlgoIfnTraveo.AlgoIfnTraveo)Activator.CreateInstance(type);
            // IDs passed in override the driver's own, so the device can report a chip other than
            // the one the driver expects; the revision comes from the table and the sector counts
            // from the driver, so sector sizes follow the driver's layout.
            Device = new VhdlMB3_V03Api
            {
                FamilyId = familyId ?? Driver.FamilyId,
                SiliconId = siliconId ?? Driver.SiliconId,
                RevisionMajor = Revisions[driverName].Major,
                RevisionMinor = Revisions[driverName].Minor,
                MainFlashLargeSectorCount = Driver.MainFlashLargeSectorCount,
                WorkFlashLargeSectorCount = Driver.WorkFlashLargeSectorCount
            };
            Driver.FpgaApi = Device;
            Driver.DutId = 1;
            Driver.Init();
            // The validation result and errors are only printed; a false result does not stop
            // later flows or reads.
            var errors = new Collection<DriverValidationError>();
            bool valid = Driver.Validate(ref errors);

            _out.WriteLine($"Driver {driverName}: {Driver.Name} - {Driver.DriverFeature}");
            _out.WriteLine($"Part {Driver.DeviceMenuName}, package {Driver.DevicePackage}, adapters {string.Join(",", Driver.AdapterIds)}, " +
                           $"part names {string.Join(",", Driver.PartNames)}, DriverId 0x{Driver.DriverId:X}");
            for (int i = 0; i < Driver.MemoryRegions.Count; i++)
            {
                var region = Driver.MemoryRegions[i];
                _out.WriteLine($"Region {i}: {region.Name.Trim()} at 0x{region.MemoryMapOffset:X8}, {region.NumUserPages} rows of 0x{region.RowSize:X}");
            }
            _out.WriteLine($"Validate: {valid}");
        }

        public AlgoIfnTraveo.AlgoIfnTraveo Driver { get; }
        public VhdlMB3_V03Api Device { get; }

        /// <summary>Runs the queue of a flow on the regions given, between power up and power down.</summary>
        public void RunFlow(ExecutionFlowType flow, IDictionary<int, byte[]> regionData)
        {
            // Enabled regions are the supplied keys in ascending order, so keys {3, 0} give [0,
            // 3]; an empty dictionary gives an empty array.
            int[] enabled = regionData.Keys.OrderBy(i => i).ToArray();
            Queue<DriverOperation> queue = ((IDriverOperationQueue)Driver).ConstructOperationQueue(flow, enabled);
            // Power-up sits outside the try block, so if it throws, PowerDown is not called; once
            // it succeeds, PowerDown runs whatever a step does.
            PowerUp();
            try
            {
                foreach (DriverOperation step in queue)
                {
                    _out.WriteLine($"Step {step.Type}" + (step.Operation != null ? $": {step.Operation.Name}" : "") +
                                   (step.EnabledRegions != null ? $" [{string.Join(",", step.EnabledRegions)}]" : ""));
                    // A step either carries its own operation or lists region indexes; each listed
                    // index must be a key of regionData, or the lookup throws
                    // KeyNotFoundException.
                    if (step.Operation != null)
                        step.Operation.Run();
                    else
                        foreach (int i in step.EnabledRegions)
                            RunRegionStep(step.Type, Driver.MemoryRegions[i], regionData[i]);
                }
            }
            finally
            {
                PowerDown();
            }
            _out.WriteLine($"Device info: {Driver.CollectDeviceInfo()}");
        }

        private void RunRegionStep(DriverOperationType type, MemoryRegionV4 region, byte[] data)
        {
            switch (type)
            {
                case DriverOperationType.RegionPreOperations:
                    // Blank-check operations get no user data: each consumes a buffer as long as
                    // the padded data, filled by repeating its RepeatData, so 5 data bytes with
                    // SliceSize 4 and RepeatData {0xFF, 0x00} give FF 00 FF 00 FF 00 FF 00.
                    foreach (IRepeatDataV3 blankCheck in region.BlankCheckOperation)
                        Consume(blankCheck, region, Enumerable.Range(0, Padded(data, blankCheck, region).Length)
                            .Select(i => blankCheck.RepeatData[i % blankCheck.RepeatData.Length]).ToArray());
                    break;
                case DriverOperationType.RegionOperations:
                    Consume((IConsumeDataV3)region.Operations[0], region, data);
                    Consume((IConsumeDataV3)region.Operations[2], region, data);
                    break;
                case DriverOperationType.Program:
                case DriverOperationType.Programming:
                    Consume((IConsumeDataV3)region.Operations[0], region, data);
                    break;
                case DriverOperationType.Verify:
                    Consume((IConsumeDataV3)region.Operations[2], region, data);
                    break;
                case DriverOperationType.RegionChecksumCalculation:
                    // The checksum is taken on the host over the data as supplied, before padding,
                    // with no driver call.
                    _out.WriteLine($"  {region.Name.Trim()}: CRC-32 0x{Crc32.HashToUInt32(data):X8}");
                    break;
                default:
                    _out.WriteLine($"  {region.Name.Trim()}: host-side data step, no driver operation");
                    break;
            }
        }

        /// <summary>Slices at absolute address / slice size, each multi-slice at most MaxDmaTransferSize long.</summary>
        private void Consume(IConsumeDataV3 operation, MemoryRegionV4 region, byte[] data)
        {
            byte[] padded = Padded(data, operation, region);
            int maxDma = int.Parse(region.RegionFeature["MaxDmaTransferSize"]);
            // Slice indexes are absolute here: 0x2400 padded bytes with MaxDmaTransferSize 0x1000
            // give slices at offsets 0, 0x1000 and 0x2000, the last 0x400 long, each indexed by
            // (MemoryMapOffset + offset) / SliceSize with integer division.
            operation.BeginRange(region, region.MemoryMapOffset / operation.SliceSize);
            for (int offset = 0; offset < padded.Length; offset += maxDma)
            {
                var slice = new MultiSlice((region.MemoryMapOffset + offset) / operation.SliceSize, padded[offset..Math.Min(padded.Length, offset + maxDma)]);
                // The bytes go to the device before BeginWrite because the device's write and
                // verify commands consume whatever was last handed to StartWriteDmaTransfer.
                Device.StartWriteDmaTransfer(slice.Data, slice.Data.Length);
                operation.BeginWrite(slice);
                operation.EndWrite(slice);
            }
            operation.EndRange(null);
        }

        /// <summary>
        /// Rounds the length up to a multiple of SliceSize and fills the tail with the region's
        /// blank value: 10 bytes with SliceSize 8 give 16, bytes 10 to 15 blank; empty data gives
        /// an empty array, and SliceSize 0 throws DivideByZeroException.
        /// </summary>
        private static byte[] Padded(byte[] data, IConsumeDataV3 operation, MemoryRegionV4 region)
        {
            byte[] padded = new byte[(data.Length + operation.SliceSize - 1) / operation.SliceSize * operation.SliceSize];
            Array.Fill(padded, region.BlankValue);
            data.CopyTo(padded, 0);
            return padded;
        }

        /// <summary>Checks the silicon ID, then reads the whole of each region given.</summary>
        public Dictionary<int, byte[]> ReadRegions(IEnumerable<int> regions)
        {
            var result = new Dictionary<int, byte[]>();
            PowerUp();
            try
            {
                // Runs the first entry of PreRegionOperationsSet2 before any region is read; an
                // empty list throws ArgumentOutOfRangeException.
                Driver.PreRegionOperationsSet2[0].Run();
                foreach (int i in regions)
                {
                    MemoryRegionV4 region = Driver.MemoryRegions[i];
                    var read = (IProduceDataV3)region.Operations[1];
                    var slicer = (ISliceOperationV3)read;
                    byte[] bytes = new byte[region.NumUserPages * region.RowSize];
                    int maxDma = int.Parse(region.RegionFeature["MaxDmaTransferSize"]);
                    // Unlike Consume, slice indexes start at 0 relative to the region, so 0x1000
                    // bytes with MaxDmaTransferSize 0x800 are read as slices indexed 0 and 0x800 /
                    // SliceSize.
                    slicer.BeginRange(region, 0);
                    for (int offset = 0; offset < bytes.Length; offset += maxDma)
                    {
                        var slice = new MultiSlice(offset / slicer.SliceSize, new byte[Math.Min(maxDma, bytes.Length - offset)]);
                        read.Read(slice);
                        slice.Data.CopyTo(bytes, offset);
                    }
                    slicer.EndRange();
                    result[i] = bytes;
                }
            }
            finally
            {
                PowerDown();
            }
            return result;
        }

        private void PowerUp()
        {
            Driver.PowerUp.Run();
            _out.WriteLine($"Power up: Vcc {Device.VccVolts} V, Vio {Device.VioVolts} V, MB reset {Device.MbInReset}");
        }

        private void PowerDown()
        {
            Driver.PowerDown.Run();
            _out.WriteLine($"Power down: Vcc {Device.VccVolts} V, Vio {Device.VioVolts} V, pins " +
                           string.Join(",", Device.Pins.Select(pin => $"{pin.Key}={(pin.Value ? 1 : 0)}")));
        }

        private class MultiSlice : IMultiSlice
        {
            public MultiSlice(long sliceOffset, byte[] data)
            {
                SliceOffset = sliceOffset;
                Data = data;
            }

            public long SliceOffset { get; }
            public long Length => Data.Length;
            public byte[] Data { get; }
        }
    }
}
