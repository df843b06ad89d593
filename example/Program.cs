/*
 * Connects to a reader over USB when the only argument is "usb", or otherwise over TCP to an
 * address and port. It then sends two commands with logging on, prints each reply as hex and the
 * whole log, and closes whichever link was opened.
 */
using System;
using Lib_MP_Communication;

namespace Example
{
    class Program
    {
        // Example.exe <ip> <port>   or   Example.exe usb
        static int Main(string[] args)
        {
            cls_MP_SDK objReader = new cls_MP_SDK("COM1");
            bool bUSB = args.Length == 1 && args[0] == "usb";
            // With neither a single "usb" argument nor exactly two arguments, the &&
            // short-circuits to false, so no connection is tried and the program exits with 1.
            bool bConnect = bUSB ? objReader.ConnectToDeviceByUSB() : args.Length == 2 && objReader.ConnectToDevice(args[0], Convert.ToInt32(args[1]));

            if (!bConnect)
            {
                Console.WriteLine("Could not connect to the reader.");
                return 1;
            }

            objReader.RecordCommunicationLog = true;
            // The handler reads RxData when the event fires, so it prints the reply that raised
            // it.
            objReader.DataReceive += (sender, e) => Console.WriteLine("Reply: " + objReader.ByteArrayToHexString(objReader.RxData));

            objReader.General_GetFirmwareVersion();
            objReader.ISO14443A_GetUID();
            Console.WriteLine(objReader.CommunicationLogs);

            // The disconnect call has to match the kind of link that was opened.
            if (bUSB)
                objReader.DisconnectToDeviceByUSB();
            else
                objReader.Disconnect();
            return 0;
        }
    }
}
