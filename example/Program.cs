/*
 * Reads a local history and a remote hex record from the command line, then prints the local
 * exchange record, the check verdict and the first compatible part of the history, and lists the
 * USB devices that match the second argument.
 */
using System;
using System.Linq;
using CfdWin;
using CIPV;

namespace Example
{
// dotnet run --project example -- <remote record> <description part> <CURR,DOWN,MATCH> ...
public class Program
{
  public static void Main(string[] args)
  {
    // Each argument from the third on is split at commas, and every field is parsed as UInt16, so
    // a field that is not a number throws.
    Cipv.T_History tHistory = new Cipv.T_History(args.Skip(2)
      .Select(szEntry => new Cipv.T_Cipv(szEntry.Split(',').Select(UInt16.Parse).ToArray())).ToArray());
    Cipv.T_Pair tPair = new Cipv.T_Pair(tHistory);
    tPair.tRemote.FromHexStr(args[0]);

    Console.WriteLine("Local record: {0}", new Cipv.T_Exchg().FromHistory(tHistory).ToHexStr());
    Console.WriteLine("Verdict: {0}", new Cipv().YOURCipvCheck(tPair));
    // A null result becomes an empty array, so the part prints as nothing.
    Cipv.T_Cipv[] atPart = tPair.GetFirstCompatibility(out byte bInCompSteps) ?? new Cipv.T_Cipv[0];
    Console.WriteLine("First compatible part: {0} ({1} incompatible steps)",
      string.Join(" ", atPart.Select(tCipv => tCipv.usCurrVer + "," + tCipv.usDownCompVer + "," + tCipv.usMatchCode)), bInCompSteps);

    UsbDevices.MyDevices myDevices = new UsbDevices.MyDevices();
    foreach (UsbDevices.USBDeviceInfo device in myDevices.FindUsbDevices(args[1]))
      Console.WriteLine("Found: {0}, {1}", device.DeviceID, device.Description);
    // ShowUsbDevices writes its list to the console itself, then waits for Enter.
    myDevices.ShowUsbDevices(szText => { });
  }
}
}
