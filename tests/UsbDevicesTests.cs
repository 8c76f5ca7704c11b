/*
 * Checks the USB device search against a WMI table written as Win32_PnPEntity.tsv into a fresh
 * temporary folder, which the constructor names in WMI_REPOSITORY and Dispose removes; xUnit
 * builds a new instance, and so a new folder, for each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CfdWin;
using Xunit;

namespace Tests
{
// Both tests point WMI_REPOSITORY at a folder of their own, so they stay in one class and never
// run side by side.
public class UsbDevicesTests : IDisposable
{
  private readonly string szRepository = Directory.CreateTempSubdirectory().FullName;

  public UsbDevicesTests()
  {
    // The rows have these roles: the ACPI row is not USB, B2 has an empty and C3 a blank
    // description, and D4 says serial in lower case. The tests expect only A1 from the search, and
    // only A1 and D4 to be shown.
    File.WriteAllLines(Path.Combine(szRepository, "Win32_PnPEntity.tsv"), new[] {
      "DeviceID\tPNPDeviceID\tDescription",
      "USB\\VID_0403&PID_6001\\A1\tUSB\\VID_0403&PID_6001\\A1\tUSB Serial Port (COM5)",
      "ACPI\\PNP0501\\1\tACPI\\PNP0501\\1\tSerial Port",
      "USB\\VID_1234&PID_0001\\B2\tUSB\\VID_1234&PID_0001\\B2\t",
      "USB\\VID_1234&PID_0002\\C3\tUSB\\VID_1234&PID_0002\\C3\t  ",
      "USB\\VID_1234&PID_0003\\D4\tUSB\\VID_1234&PID_0003\\D4\tUSB serial converter",
    });
    Environment.SetEnvironmentVariable("WMI_REPOSITORY", szRepository);
  }

  public void Dispose()
  {
    Environment.SetEnvironmentVariable("WMI_REPOSITORY", null);
    Directory.Delete(szRepository, true);
  }

  [Fact]
  public void FindUsbDevicesGivesTheUsbDevicesWhoseDescriptionHoldsTheText()
  {
    UsbDevices.USBDeviceInfo[] devices = new UsbDevices.MyDevices().FindUsbDevices("Serial");

    Assert.Equal(new[] { "USB\\VID_0403&PID_6001\\A1" }, devices.Select(device => device.DeviceID));
  }

  [Fact]
  public void ShowUsbDevicesHandsEachDescribedUsbDeviceToTheCallback()
  {
    List<string> texts = new List<string>();
    // ShowUsbDevices waits for Enter, so standard input gets one line to read.
    Console.SetIn(new StringReader("\n"));

    new UsbDevices.MyDevices().ShowUsbDevices(texts.Add);

    Assert.Equal(new[] {
      "Device ID: USB\\VID_0403&PID_6001\\A1, PNP Device ID: USB\\VID_0403&PID_6001\\A1, Description: USB Serial Port (COM5)\r\n\r\n",
      "Device ID: USB\\VID_1234&PID_0003\\D4, PNP Device ID: USB\\VID_1234&PID_0003\\D4, Description: USB serial converter\r\n\r\n",
    }, texts);
  }
}
}
