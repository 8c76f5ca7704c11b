using System;
using System.Collections.Generic;
using System.Management; // + Assembly:System.Management

namespace CfdWin
{
// How to discover a USB device and get its com port and other details
public class UsbDevices
{
  #region Usb Info stuff

  public class MyDevices
  {
    public delegate void OutTxt(string szText);  // out: a string to the outside

    /// <summary>Compose substr into list for USBDeviceInfo</summary>
    public USBDeviceInfo[] FindUsbDevices(string DescrPart)
    {
      List<USBDeviceInfo> devices = GetUSBDevices();
      List<USBDeviceInfo> devlist = new List<USBDeviceInfo>();

      foreach (USBDeviceInfo device in devices) {
        // Entries with a null or invalid Description are skipped before the search.
        // IndexOf(string) is case-sensitive and culture-sensitive, so "serial" does not match
        // "Serial".
        if (CB.Valid(device.Description)
          && device.Description.IndexOf(DescrPart) >= 0)
          devlist.Add(device);
      }
      // Returns an empty array, never null, when nothing matches.
      return devlist.ToArray();
    }


    /// <summary>A list of currently inserted USB devices - or nothing</summary>
    public void ShowUsbDevices(OutTxt pfndoutTxt)
    {
      bool hit = false;
      // Each call runs a fresh WMI query, so the list shows the devices inserted at this moment.
      List<USBDeviceInfo> devices = UsbDevices.GetUSBDevices();
      String outStr;

      foreach (USBDeviceInfo device in devices) {
        if (CB.Valid(device.Description)) {
          outStr = string.Format("Device ID: {0}, PNP Device ID: {1}, Description: {2}", device.DeviceID, device.PnpDeviceID, device.Description);
          Console.WriteLine("{0}", outStr);
          // Each entry is handed out followed by a blank line, so the receiver can append the
          // pieces as they come.
          pfndoutTxt(outStr + "\r\n\r\n");

          hit = true;
        }
      }
      // The call blocks on console input only when at least one device was listed.
      if (hit) {
        Console.Read(); // pause
      }
    }
  }
  #endregion


  #region method using System.Management

  ///<summary>All USB devices; callers list only those with a Description</summary>
  private static List<USBDeviceInfo> GetUSBDevices()
  {
    List<USBDeviceInfo> devices = new List<USBDeviceInfo>();

    ManagementObjectCollection collection;
    // The WQL filter keeps only entities whose DeviceID starts with "USB". LIKE with % is a prefix
    // match here.
    using (var searcher = new ManagementObjectSearcher(@"SELECT * FROM Win32_PnPEntity where DeviceID Like ""USB%"""))
      collection = searcher.Get();

    // GetPropertyValue returns object, and the casts to string take a null property as null.
    foreach (ManagementBaseObject device in collection)
      devices.Add(new USBDeviceInfo((string)device.GetPropertyValue("DeviceID"),
                                    (string)device.GetPropertyValue("PNPDeviceID"),
                                    (string)device.GetPropertyValue("Description")));

    // The collection is disposed only after every needed value has been copied into USBDeviceInfo.
    collection.Dispose();
    return devices;
  }


  /// <summary>
  /// A plain read-only record of three WMI strings. None of them is checked for null here.
  /// </summary>
  public class USBDeviceInfo
  {
    public USBDeviceInfo(string deviceID, string pnpDeviceID, string description)
    {
      DeviceID = deviceID;
      PnpDeviceID = pnpDeviceID;                       //"USB VID_0403&PID_6001"....
      Description = description;
    }                                                  //"USB Serial Port ...."

    public string DeviceID { get; private set; }
    public string PnpDeviceID { get; private set; }
    public string Description { get; private set; }
  }

  #endregion
}
}
