// FlashLib example: lists the devices found with their flash info, then writes an image file to image 1 of one
// device (by name) and reads that image back to a second file.
using System;
using System.IO;
using ObvaRo.FlashLib;
using ObvaRo.FlashLib.FirmwareService;

static class Program
{
    static int Main(string[] args)
    {
        // Any argument count other than three prints usage and exits with 2, a code kept apart
        // from the 1 used when no device matches.
        if (args.Length != 3)
        {
            Console.Error.WriteLine("Usage: FlashLibExample <deviceName> <imageIn> <imageOut>");
            return 2;
        }
        var deviceService = new DeviceService();
        foreach (var device in deviceService.FindDevices())
        {
            using (var service = FirmwareServiceFactory.CreateFirmwareService(device))
            {
                Console.WriteLine(service.TargetDescription);
                // A failure from GetFlashInfo is caught here, so one device without flash info
                // still gets its line and the listing goes on to the next device.
                try
                {
                    Console.WriteLine(service.GetFlashInfo());
                }
                catch (Exception e)
                {
                    Console.WriteLine($"  No flash info: {e.Message}\n");
                }
            }
        }

        var target = deviceService.FindDeviceByName(args[0]);
        if (target == null)
        {
            Console.Error.WriteLine($"No device named '{args[0]}'.");
            return 1;
        }
        using (var service = FirmwareServiceFactory.CreateFirmwareService(target))
        {
            // The callback's count is printed after "\r", so each update overwrites the same
            // console line, and the WriteLine below ends it.
            using (var input = File.OpenRead(args[1]))
                service.WriteImage(1, input, n => Console.Write($"\rWritten {n} bytes"));
            Console.WriteLine();
            // File.Create empties any existing output file before image 1 is read into it.
            using (var output = File.Create(args[2]))
                service.ReadImage(1, output);
        }
        Console.WriteLine($"Read image 1 of '{args[0]}' back to {args[2]}.");
        return 0;
    }
}
