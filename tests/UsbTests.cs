/*
 * Builds a fake sysfs device tree in a temporary folder, points Usb at it through an environment
 * variable, and checks the port list Usb.Ports builds from it. The constructor writes the tree and
 * sets the variable, and Dispose clears the variable and deletes the folder, so each test gets its
 * own tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace MiveZa.Tests
{
    // The port map through Usb's own enumeration, on a sysfs-shaped tree written here
    // (MIVEZA_USB_SYSFS points the Windows API stand-in at it).
    public class UsbTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID per instance keeps parallel or repeated runs from sharing a tree.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "miveza-usb-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Takes attributes as name/value pairs and writes each as a file ending in a newline, as
        /// sysfs attribute files do.
        /// </summary>
        void Dev(string name, params string[] attrs)
        {
            Directory.CreateDirectory(Path.Combine(root, name));
            for (int i = 0; i < attrs.Length; i += 2) File.WriteAllText(Path.Combine(root, name, attrs[i]), attrs[i + 1] + "\n");
        }

        public UsbTests()
        {
            Ui.Lang = 1;
            // Root hub usb1 has four ports; port 3 gets no device and port 4 is marked hardwired.
            Dev("usb1", "bDeviceClass", "09", "maxchild", "4", "speed", "5000");
            foreach (int p in new[] { 1, 2, 3 }) Dev("1-0:1.0/usb1-port" + p, "connect_type", "hotplug");
            Dev("1-0:1.0/usb1-port4", "connect_type", "hardwired");
            Dev("1-1", "bDeviceClass", "00", "speed", "480", "product", "Stick", "idVendor", "0951");
            Dev("1-2", "bDeviceClass", "00", "speed", "5000", "product", "Portable SSD");
            Dev("1-4", "bDeviceClass", "ef", "speed", "480", "product", "Camera");
            // A second bus with a hub behind its only port, and a keyboard on the hub's port 2.
            Dev("usb2", "bDeviceClass", "09", "maxchild", "1", "speed", "480");
            // The hub behind usb2's port 1 becomes hub 3 in the expected list.
            Dev("2-1", "bDeviceClass", "09", "maxchild", "2", "speed", "480", "product", "Hub");
            // With no product name, the device is shown by its vendor and product ids.
            Dev("2-1.2", "bDeviceClass", "00", "speed", "12", "idVendor", "046d", "idProduct", "c31c");
            // The variable is set only after the whole tree exists.
            Environment.SetEnvironmentVariable("MIVEZA_USB_SYSFS", root);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("MIVEZA_USB_SYSFS", null);
            Directory.Delete(root, true);
        }

        [Fact]
        public void PortsComeWithTheirDevicesAndSpeeds()
        {
            List<UsbPort> ports = Usb.Ports();
            // Hubs are numbered in the order they are met, so the hub behind usb2 is 3 and its
            // ports come last.
            Assert.Equal(new[] { "1.1", "1.2", "1.3", "1.4", "2.1", "3.1", "3.2" }, ports.Select(p => p.Hub + "." + p.Port));
            Assert.Equal(new[] { "Stick", "Portable SSD", "", "Camera", "Hub", "", "USB 046d:c31c" }, ports.Select(p => p.Device));
            Assert.Equal("USB 2.0 · 480 Mbit/s", Usb.SpeedName(ports[0]));
            Assert.Equal("USB 3 · 5 Gbit/s", Usb.SpeedName(ports[1]));
            // Speeds of 480, 5000 and 12 map to USB 2.0, USB 3 and USB 1.1.
            Assert.Equal("USB 1.1 · 12 Mbit/s", Usb.SpeedName(ports[6]));
            Assert.False(ports[2].Connected);
            // Port 1.4 has a camera attached, but being hardwired it is not user-connectable.
            Assert.False(ports[3].UserConnectable);
            Assert.True(ports[0].UserConnectable && ports[0].Connected);
        }
    }
}
